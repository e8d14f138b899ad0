#!/usr/bin/env bash
# Starts the game: builds it with the DXC stand-in, starts the hall-of-fame stand-in on
# 127.0.0.1:8012 and points the game's web requests at it. Needs an X display (DISPLAY).
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/src/Tribes.csproj" -v quiet -nologo
python3 "$here/stubs/halloffame.py" 8012 &
server=$!
trap 'kill $server' EXIT
cd "$here/src/bin/Debug/net48"
http_proxy=http://127.0.0.1:8012 mono Tribes.exe "$@"
