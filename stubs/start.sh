#!/usr/bin/env bash
# Starts the built programs with what they need from stubs/ (see README.md):
#   stubs/start.sh autoupdate      runs AutoUpdateApplication once, as the service would
#   stubs/start.sh service         starts AutoUpdateService under mono-service, with ProgramFiles at
#                                  stubs/example/ProgramFiles, where AutoUpdateApplication is installed;
#                                  stop it with: kill $(cat stubs/example/service.lock)
#   stubs/start.sh console [-exit] starts GalvonixConsole (under Xvfb when there is no DISPLAY), or
#                                  with -exit ends every running console
# AutoUpdateApplication reads the example update of stubs/example, served by the stand-in
# UpdateServer on localhost:8000 (started in the background when it is not up; what it receives is
# written to stubs/example/server.log; stop it with: kill $(cat stubs/example/server.pid)).
# All read the registry folder stubs/example/registry.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
example=$root/stubs/example
export MONO_IOMAP=all MONO_REGISTRY_PATH=$example/registry
mode=${1:-}
shift

if [ "$mode" = console ]; then
  cd "$root/ZenlaDex.Galvonix.GalvonixConsole/bin/Debug" || exit 1
  # Other processes see a program run as "mono X.exe" under the runtime's name, so the console runs
  # on a copy of the runtime named after it, as on Windows: its single-instance check and -exit
  # then find the running consoles by name.
  [ -x GalvonixConsole ] || cp "$(readlink -f "$(command -v mono)")" GalvonixConsole
  if [ -n "${DISPLAY:-}" ] || [ "${1:-}" = -exit ]; then
    ./GalvonixConsole GalvonixConsole.exe "$@"
  else
    xvfb-run -a ./GalvonixConsole GalvonixConsole.exe "$@"
  fi
  echo "GalvonixConsole exited with $?"
  exit 0
fi

if ! (exec 3<>/dev/tcp/localhost/8000) 2>/dev/null; then
  mono "$root/stubs/UpdateServer/bin/Debug/UpdateServer.exe" "$example/update" 8000 > "$example/server.log" 2>&1 &
  echo $! > "$example/server.pid"
  sleep 1
fi
built=$root/ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication/bin/Debug
if [ "$mode" = service ]; then
  app=$example/ProgramFiles/Quatenex/GALVONIXClient/AutoUpdateApplication
  mkdir -p "$app" && cp "$built"/*.exe "$built"/*.dll "$built"/*.config "$app"/
  # The inform action shows its message on the service's own X display (Xvfb).
  ProgramFiles=$example/ProgramFiles xvfb-run -a mono-service --no-daemon -l:"$example/service.lock" -d:"$app" \
    "$root/ZenlaDex.Galvonix.AutoUpdate.AutoUpdateService/bin/Debug/AutoUpdateService.exe" > "$example/service.log" 2>&1 &
  echo "AutoUpdateService started; it runs $app/AutoUpdateApplication.exe every 20 s."
  echo "Stop it with: kill \$(cat $example/service.lock)"
elif [ "$mode" = autoupdate ]; then
  cd "$built" || exit 1
  xvfb-run -a mono AutoUpdateApplication.exe
  echo "AutoUpdateApplication exited with $?"
else
  echo "usage: $0 autoupdate | service | console [-exit]"
  exit 2
fi
