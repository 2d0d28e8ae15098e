#!/usr/bin/env bash
# Runs the built programs against the example update of stubs/example, served by the stand-in
# UpdateServer on localhost:8000 (started in the background when it is not up; what it receives is
# written to stubs/example/server.log). The registry folder stubs/example/registry holds UpdateUri
# and RestartAfterInSeconds.
#   stubs/autoupdate.sh          runs AutoUpdateApplication once, as the service would
#   stubs/autoupdate.sh service  starts AutoUpdateService under mono-service, with ProgramFiles at
#                                stubs/example/ProgramFiles, where AutoUpdateApplication is installed;
#                                stop it with: kill $(cat stubs/example/service.lock)
# Stop the server with: kill $(cat stubs/example/server.pid)
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
example=$root/stubs/example
export MONO_IOMAP=all MONO_REGISTRY_PATH=$example/registry
if ! (exec 3<>/dev/tcp/localhost/8000) 2>/dev/null; then
  mono "$root/stubs/UpdateServer/bin/Debug/UpdateServer.exe" "$example/update" 8000 > "$example/server.log" 2>&1 &
  echo $! > "$example/server.pid"
  sleep 1
fi
built=$root/002_ZenlaDexGalvonixAutoUpdateAutoUp/bin/Debug
if [ "${1:-}" = service ]; then
  app=$example/ProgramFiles/Quatenex/GALVONIXClient/AutoUpdateApplication
  mkdir -p "$app" && cp "$built"/*.exe "$built"/*.dll "$built"/*.config "$app"/
  # The inform action shows its message on the service's own X display (Xvfb).
  ProgramFiles=$example/ProgramFiles xvfb-run -a mono-service --no-daemon -l:"$example/service.lock" -d:"$app" \
    "$root/003_ZenlaDexGalvonixAutoUpdateAutoUp/bin/Debug/AutoUpdateService.exe" > "$example/service.log" 2>&1 &
  echo "AutoUpdateService started; it runs $app/AutoUpdateApplication.exe every 20 s."
  echo "Stop it with: kill \$(cat $example/service.lock)"
  exit 0
fi
cd "$built" || exit 1
xvfb-run -a mono AutoUpdateApplication.exe
echo "AutoUpdateApplication exited with $?"
