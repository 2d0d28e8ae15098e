#!/usr/bin/env bash
# Runs the built AutoUpdateApplication once, as the service would, against the example update of
# stubs/example, served by the stand-in UpdateServer on localhost:8000 (started in the background
# by the first run; what it receives is written to stubs/example/server.log).
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
if ! (exec 3<>/dev/tcp/localhost/8000) 2>/dev/null; then
  mono "$root/stubs/UpdateServer/bin/Debug/UpdateServer.exe" "$root/stubs/example/update" 8000 \
    > "$root/stubs/example/server.log" 2>&1 &
  sleep 1
fi
cd "$root/002_ZenlaDexGalvonixAutoUpdateAutoUp/bin/Debug" || exit 1
MONO_IOMAP=all MONO_REGISTRY_PATH="$root/stubs/example/registry" xvfb-run -a mono AutoUpdateApplication.exe
echo "AutoUpdateApplication exited with $?"
