#!/usr/bin/env bash
# Starts the game: builds and runs the game's server stand-in (stubs/GameServer) on a free loopback port in the
# background, then the host (examples/Host) against it, with this script's standard input passed to the host.
# The server is stopped when the host ends. The device folder is UNITY_PERSISTENT_DATA_PATH (default ./persistent).
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"

echo "[start] building" >&2
for PROJECT in stubs/GameServer/GameServer.csproj examples/Host/Host.csproj; do
    if ! OUTPUT="$(dotnet build "$ROOT/$PROJECT" -nologo -v q 2>&1)"; then
        echo "$OUTPUT" >&2
        exit 1
    fi
done

PORT="$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1]); s.close()' 2>/dev/null || echo 8642)"
export GAME_SERVER_URL="http://127.0.0.1:$PORT/"

dotnet "$ROOT/stubs/GameServer/bin/Debug/net10.0/GameServer.dll" "$PORT" > >(sed -u 's/^/[Server] /') 2>&1 &
SERVER_PID=$!
trap 'kill "$SERVER_PID" 2>/dev/null || true; wait "$SERVER_PID" 2>/dev/null || true' EXIT

for _ in $(seq 1 100); do
    if ! kill -0 "$SERVER_PID" 2>/dev/null; then
        echo "[start] the server stand-in did not start" >&2
        exit 1
    fi
    if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
        break
    fi
    sleep 0.1
done

dotnet "$ROOT/examples/Host/bin/Debug/net10.0/Host.dll"
