#!/bin/bash
# Builds the native stand-ins into stubs/PinpadTerminal/native/bin (or the folder given):
# libPCLService.so, libPclUtilities.so (loaded by 016 through DllImport) and libptyioctl.so
# (LD_PRELOAD shim for SerialPort on a pty).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wl,-soname,libPCLService.so -o "$out/libPCLService.so" "$here/PCLService.c"
gcc -shared -fPIC -O2 -Wl,-soname,libPclUtilities.so -o "$out/libPclUtilities.so" "$here/PclUtilities.c"
gcc -shared -fPIC -O2 -o "$out/libptyioctl.so" "$here/ptyioctl.c" -ldl
