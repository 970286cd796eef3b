#!/usr/bin/env bash
# Builds the program, the meter stand-in and the tests, and runs every test under Mono.
# Needs the .NET SDK, mono-devel, socat and gcc.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyioctl.so stubs/ptyioctl.c -ldl
# Mono opens the socat ptys only with the modem-line shim; MONO_IOMAP maps the code's backslashes.
export MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/bin/ptyioctl.so"
dotnet test Elrevio.slnx "$@"
