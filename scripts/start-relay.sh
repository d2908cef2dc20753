#!/usr/bin/env bash
# Starts the relay program (015 RelaySinPantallas: the socket service in front of 018 SylaRix and 001 talnero)
# with the payment-host stand-in (stubs/PaymentHost, 127.0.0.1:30001 as AppConfig says) and the card-terminal
# stand-in (stubs/PinpadTerminal: serial line on a pseudo-terminal linked at $RUN/pinpad-tty, PCL on 1080/1081).
# The relay runs from its own folder (it reads and writes AppConfig.xml, ConfigCVL.xml there), which each start
# gives the shipped AppConfig.xml with puertoCom at the terminal's line; it runs with the pseudo-terminal shim
# preloaded, on $DISPLAY or under xvfb-run (its self-update runs CreateFileVersions, a WinForms program).
# Ctrl+C stops all three.
set -euo pipefail
cd "$(dirname "$0")/.."
REPO=$PWD
RUN=${RELAY_DIR:-/tmp/jalsanix-relay}
ART="$RUN/art"
TTY="$RUN/pinpad-tty"
bash stubs/PinpadTerminal/native/build.sh "$RUN/native"
dotnet build 015_CaltaZoDataLayer/CaltaZo.Data.Layer.csproj --artifacts-path "$ART" -v q -nologo
dotnet build stubs/PaymentHost/PaymentHost.csproj --artifacts-path "$ART" -v q -nologo
dotnet build stubs/PinpadTerminal/PinpadTerminal.csproj --artifacts-path "$ART" -v q -nologo
export MONO_IOMAP=all LANG=es_MX.UTF-8
SHIM="$RUN/native/libptyioctl.so"
mono "$ART/bin/PaymentHost/debug/PaymentHost.exe" > "$RUN/paymenthost.log" 2>&1 &
HOST=$!
# The terminal runs until its standard input closes: a pipe this script holds open.
rm -f "$RUN/terminal.in" && mkfifo "$RUN/terminal.in"
LD_PRELOAD="$SHIM" mono "$ART/bin/PinpadTerminal/debug/PinpadTerminal.exe" --link "$TTY" < "$RUN/terminal.in" > "$RUN/terminal.log" 2>&1 &
TERMINAL=$!
exec 4> "$RUN/terminal.in"
trap 'exec 4>&-; kill $HOST $TERMINAL 2>/dev/null || true' EXIT
for _ in $(seq 100); do [ -L "$TTY" ] && break; sleep 0.1; done
cd "$ART/bin/CaltaZo.Data.Layer/debug"
rm -f AppConfigEncryp.xml
sed "s|<puertoCom>.*</puertoCom>|<puertoCom>$TTY</puertoCom>|" "$REPO/015_CaltaZoDataLayer/config/AppConfig.xml" > AppConfig.xml
if [ -n "${DISPLAY:-}" ]; then
  LD_PRELOAD="$SHIM" mono RelaySinPantallas.exe
else
  xvfb-run -a env LD_PRELOAD="$SHIM" mono RelaySinPantallas.exe
fi
