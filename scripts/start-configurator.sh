#!/usr/bin/env bash
# Starts the Evo configurator (003, WinForms net48) under Mono: on $DISPLAY when one is set, otherwise on a
# virtual X server (xvfb-run). PostgreSQL (the SQL Server stand-in's back end) is started first.
# Settings (environment, each may be given to override): RootDataPath, LocalConfigPath (the EvoCfg.dat of this
# workstation), Api__Url (update server; the stand-in stubs/UpdateServer listens on http://127.0.0.1:30002).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/SqlServer/start-postgres.sh
DATA=${CONFIGURATOR_DATA:-/tmp/jalsanix-configurator}
export MONO_IOMAP=all
export RootDataPath=${RootDataPath:-$DATA/WebApi_Payments_Service/}
export LocalConfigPath=${LocalConfigPath:-$DATA/Pdv/EvoCfg.dat}
export Api__Url=${Api__Url:-http://127.0.0.1:30002}
# First start: this workstation's config points at the local database server, as if typed into "Instancia BDPdv".
if [ ! -f "$LocalConfigPath" ]; then
  mkdir -p "$(dirname "$LocalConfigPath")"
  echo '{ "Pos": "01", "Employee": "1071", "TestEnv": 1, "ServerSql": "127.0.0.1", "InitPort": 30171, "VtasPort": 30173 }' > "$LocalConfigPath"
fi
dotnet build 003_JalsanixPaymentsConfiguratorEvo/Jalsanix.Payments.Configurator.Evo.csproj --artifacts-path "$DATA/art" -v q -nologo
EXE="$DATA/art/bin/Jalsanix.Payments.Configurator.Evo/debug/Jalsanix.Payments.Configurator.Evo.exe"
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$EXE"
else
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$EXE"
fi
