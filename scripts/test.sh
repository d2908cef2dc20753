#!/usr/bin/env bash
# Builds every project of Enterprise.sln and runs every test (PostgreSQL is started first for the data-layer tests).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/SqlServer/start-postgres.sh
export MONO_IOMAP=all
# Native card-terminal stand-ins; the LD_PRELOAD shim lets Mono's SerialPort open a pseudo-terminal.
bash stubs/PinpadTerminal/native/build.sh
log=$(mktemp)
LD_PRELOAD=$PWD/stubs/PinpadTerminal/native/bin/libptyioctl.so dotnet test Enterprise.sln 2>&1 | tee "$log"
# One closing line for both test projects.
awk '/^(Passed|Failed)!/ { for (i = 1; i <= NF; i++) { if ($i == "Passed:") p += $(i+1); if ($i == "Failed:") f += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' "$log"
