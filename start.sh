#!/bin/sh
# Starts FensaRix as a user would on Windows: builds what is missing, then runs it from the
# folder of FensaRix.exe through the TOOLBOX stand-in, with the stand-in Windows folder as
# SystemRoot and the stand-in libraries on the library path; arguments are passed on.
# Under Xvfb when there is no DISPLAY.
set -e
root=$(cd "$(dirname "$0")" && pwd)
[ -f "$root/bin/FensaRix.exe" ] || dotnet build "$root/src/FensaRix.csproj" -nologo -v q
[ -f "$root/bin/libSAFESIM.so" ] || "$root/stubs/build.sh" "$root/bin"
cd "$root/bin"
export MONO_IOMAP=all SystemRoot="$root/stubs/windows" LD_LIBRARY_PATH="$root/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" LD_PRELOAD="$root/bin/libkernel32.so"
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a mono Toolbox.exe "$@"
fi
exec mono Toolbox.exe "$@"
