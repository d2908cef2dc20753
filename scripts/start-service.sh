#!/usr/bin/env bash
# Starts the payments service (005) with what it needs on this machine:
#   PostgreSQL on 127.0.0.1:5432 (back end of stubs/SqlServer, the SQL Server stand-in),
#   stubs/PdvDatabase (the point-of-sale database BdPdv the SQL notifier job reads),
#   stubs/UpdateServer on http://127.0.0.1:30002 (update API of GET /api/v1/maintenance/update),
#   stubs/ClipApi (Clip pin-pad API) when it is in the tree,
#   then the service itself on http://0.0.0.0:5222 (Ctrl+C stops it and the stand-ins started here).
# Extra arguments go to the service (e.g. --Dashboard=false). Data (logs, installers) goes to
# $JALSANIX_DATA (default /tmp/jalsanix-payments). The service runs with its shipped settings; EVO_ENABLE_MOCK=true|false,
# when given, sets EvoPayments:EnableMock, which only decides whether an Evo sale that asks for "isMock" is answered by
# the provider's mock (otherwise it is refused); every other Evo sale goes to the relay configured for the POS.
set -euo pipefail
cd "$(dirname "$0")/.."
ART=${ART:-/tmp/art-service-run}
DATA=${JALSANIX_DATA:-/tmp/jalsanix-payments}
mkdir -p "$DATA/Logs" "$DATA/updates"

bash scripts/pg-start.sh
bash stubs/PdvDatabase/create-bdpdv.sh

dotnet build 005_JalsanixPaymentsService/Jalsanix.Payments.Service.csproj --artifacts-path "$ART" -nologo -v q
dotnet build stubs/UpdateServer/UpdateServer.csproj -f net10.0 --artifacts-path "$ART" -nologo -v q
HAS_CLIP=0
if [ -f stubs/ClipApi/ClipApi.csproj ]; then
  dotnet build stubs/ClipApi/ClipApi.csproj --artifacts-path "$ART" -nologo -v q && HAS_CLIP=1
fi

PIDS=()
cleanup() { for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done; }
trap cleanup EXIT

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! port_open 30002; then
  dotnet "$ART/bin/UpdateServer/debug_net10.0/UpdateServer.dll" --urls http://127.0.0.1:30002/ --UpdateRoot "$DATA/updates" > "$DATA/Logs/updateserver.out" 2>&1 &
  PIDS+=($!)
fi
if [ "$HAS_CLIP" = 1 ]; then
  CLIP_DLL=$(ls "$ART"/bin/ClipApi/debug*/ClipApi.dll | head -1)
  dotnet "$CLIP_DLL" > "$DATA/Logs/clipapi.out" 2>&1 &
  PIDS+=($!)
fi

export RootDataPath="$DATA/"
export DbPath="$DATA/db"
if [ -n "${EVO_ENABLE_MOCK:-}" ]; then export EvoPayments__EnableMock=$EVO_ENABLE_MOCK; fi
# The content root is the program's folder (wwwroot beside it), as when it runs as a Windows service.
dotnet "$ART/bin/Jalsanix.Payments.Service/debug/Jalsanix.Payments.Service.dll" \
  --contentRoot="$ART/bin/Jalsanix.Payments.Service/debug" --SeqEnabled=false --DataPath="$DATA/" --HealtChecksUrl=http://127.0.0.1:5222/health "$@"
