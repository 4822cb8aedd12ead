#!/bin/sh
# Builds the stand-ins into bin/ beside FensaRix.exe: libkernel32.so (kernel32), libSAFESIM.so
# (RP1210 driver + SafeTrak module, default state in stubs/module), Toolbox.exe (TOOLBOX
# launcher) and calpick.exe (calpick tool).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../bin}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libkernel32.so" "$here/kernel32/kernel32.c" -ldl
gcc -shared -fPIC -O2 -Wall -DDEFAULT_STATE="\"$here/module\"" -o "$out/libSAFESIM.so" "$here/rp1210/safesim.c" -lpthread
mcs -nologo -out:"$out/Toolbox.exe" "$here/toolbox/Toolbox.cs"
mcs -nologo -r:System.Drawing.dll -out:"$out/calpick.exe" "$here/calpick/calpick.cs"
