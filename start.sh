#!/usr/bin/env bash
# Builds, starts the stand-in update server on a folder (default stubs/GameServer/www), runs the
# example against it, then stops the server. Arguments: [server folder] [persistentDataPath]
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.slnx --nologo -v quiet -clp:NoSummary
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "${1:-stubs/GameServer/www}" &
server=$!
trap 'kill $server' EXIT
dotnet example/bin/Debug/net10.0/Example.dll ${2:+"$2"}
