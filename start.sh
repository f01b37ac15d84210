#!/usr/bin/env bash
# Starts the game on the stand-in engine: ./start.sh [input-script] [--width W --height H --url "?query"]
# With no script file the input script is read from stdin.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build host/Host.csproj -v q -nologo >&2
exec dotnet host/bin/Debug/net10.0/Host.dll "$@"
