#!/usr/bin/env bash
# Starts the game server stand-in and the game (example/) pointed at each other.
# Usage: ./play.sh [SCENE]   (commands are read from standard input; see README.md)
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-3000}"
[ -d stubs/server/node_modules ] || (cd stubs/server && npm ci --no-audit --no-fund >/dev/null)
PORT="$PORT" node stubs/server/server.js & server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
FUNGAME_API_URL="http://127.0.0.1:$PORT" FUNGAME_UPDATE_URL="http://127.0.0.1:$PORT/main/game.exe" \
  dotnet run --project example -- "$@"
