#!/usr/bin/env bash
# Builds everything and runs the tests under Xvfb, with the serialhost.so stand-in preloaded.
set -e
cd "$(dirname "$0")/.."
dotnet build IT_READER.sln -nologo -v q
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/serialhost.so stubs/serialhost.c -ldl
xvfb-run -a env LD_PRELOAD="$PWD/stubs/bin/serialhost.so" dotnet test IT_READER.sln --no-build
