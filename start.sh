#!/usr/bin/env bash
# Starts the game on the stand-in engine, with the stand-in game server on a free loopback port:
#   ./start.sh [input-script] [--width W --height H] [--url "?query"]
# With no script file the input script is read from stdin.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.slnx -v q -nologo >&2
run=$(mktemp -d)
data=${STANDIN_DATA:-.data}; mkdir -p "$data" # the server's log is kept beside the player settings
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port 0 --resources src/Resources >"$run/server.out" 2>"$data/server.log" </dev/null &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$run"' EXIT
for _ in $(seq 100); do grep -q listening "$run/server.out" && break; sleep 0.1; done
base=$(sed -n 's/^listening on //p' "$run/server.out" | head -1)
export STANDIN_HOSTS="www.gameservice.example=$base;www.eventapi.example=$base"
dotnet host/bin/Debug/net10.0/Host.dll "$@"
