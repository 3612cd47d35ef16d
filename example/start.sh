#!/usr/bin/env bash
# The start: builds, starts the backend's stand-in (stubs/Server) on this machine, then the example,
# which plays the phone. Options go to the example (--tablet). The server stops when the example quits.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -nologo -v:q
dotnet build stubs/Server/Server.csproj -nologo -v:q
dotnet stubs/Server/bin/Debug/net10.0/ValdaRen.Server.dll --urls http://127.0.0.1:5080 > "${TMPDIR:-/tmp}/valdaren-server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.3; done
dotnet example/bin/Debug/net10.0/ValdaRen.Example.dll "$@"
