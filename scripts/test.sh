#!/usr/bin/env bash
# Builds every project of Enterprise.sln and runs every test (PostgreSQL is started first for the data-layer tests).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/SqlServer/start-postgres.sh
export MONO_IOMAP=all
dotnet test Enterprise.sln
