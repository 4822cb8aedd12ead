#!/bin/sh
# Builds everything (FensaRix.exe, the stand-ins in stubs/, the tests) and runs the tests under
# Xvfb, with the environment the start command gives the program.
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/tests/FensaRix.Tests/FensaRix.Tests.csproj" -nologo -v q
"$root/stubs/build.sh" "$root/bin"
out="$root/tests/FensaRix.Tests/bin/Debug/net48"
cp "$root/bin/libkernel32.so" "$root/bin/libSAFESIM.so" "$root/bin/calpick.exe" "$out/"
export MONO_IOMAP=all SystemRoot="$root/stubs/windows" LD_LIBRARY_PATH="$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
LD_PRELOAD="$out/libkernel32.so" xvfb-run -a dotnet test "$root/tests/FensaRix.Tests/FensaRix.Tests.csproj" --no-build -nologo "$@"
