#!/usr/bin/env bash
# Starts the program on a fresh database (scripts/start.sh), runs the tests, stops what it started.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
trap '"$ROOT/scripts/stop.sh"' EXIT
"$ROOT/scripts/start.sh"
MYSQL_SOCKET="$ROOT/.run/mysql.sock" REPORT_DIR="$ROOT/src/REPORT" dotnet test "$ROOT/tests/PM.Tests.csproj" -nologo
