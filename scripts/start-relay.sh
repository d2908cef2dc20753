#!/usr/bin/env bash
# Starts the relay program (015 RelaySinPantallas: the socket service in front of 018 SylaRix and 001 talnero)
# with the payment-host stand-in (stubs/PaymentHost, 127.0.0.1:30001 as AppConfig says).
# The relay runs from its own folder (it reads and writes AppConfig.xml, ConfigCVL.xml there), on $DISPLAY or
# under xvfb-run (its self-update runs CreateFileVersions, a WinForms program). Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
RUN=${RELAY_DIR:-/tmp/jalsanix-relay}
ART="$RUN/art"
dotnet build 015_CaltaZoDataLayer/CaltaZo.Data.Layer.csproj --artifacts-path "$ART" -v q -nologo
dotnet build stubs/PaymentHost/PaymentHost.csproj --artifacts-path "$ART" -v q -nologo
export MONO_IOMAP=all LANG=es_MX.UTF-8
mono "$ART/bin/PaymentHost/debug/PaymentHost.exe" > "$RUN/paymenthost.log" 2>&1 &
HOST=$!
trap 'kill $HOST 2>/dev/null || true' EXIT
cd "$ART/bin/CaltaZo.Data.Layer/debug"
if [ -n "${DISPLAY:-}" ]; then
  mono RelaySinPantallas.exe
else
  xvfb-run -a mono RelaySinPantallas.exe
fi
