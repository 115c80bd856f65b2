#!/usr/bin/env bash
# Starts IT_READER against the stand-ins: a pty pair made by socat, /dev/ttyUSB0 for the program
# and /dev/ttyUSB1 for TransducerSim, which plays the reader and transducer described by the file
# (stubs/transducer.txt by default), and serialhost.so preloaded into mono.
# Usage: stubs/start.sh [description file] [--rs485]; with no display: xvfb-run -a stubs/start.sh
set -e
file=$(dirname "$0")/transducer.txt
rs485=
for arg in "$@"; do
    case "$arg" in
        --rs485) rs485=--rs485 ;;
        *) file=$arg ;;
    esac
done
file=$(realpath "$file")
cd "$(dirname "$0")/.."
dotnet build IT_READER.sln -nologo -v q
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/serialhost.so stubs/serialhost.c -ldl
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link=/dev/ttyUSB1 &
socat=$!
trap 'kill $sim $socat 2>/dev/null' EXIT
while [ ! -e /dev/ttyUSB0 ] || [ ! -e /dev/ttyUSB1 ]; do sleep 0.1; done
export LD_PRELOAD=$PWD/stubs/bin/serialhost.so
mono stubs/TransducerSim/bin/Debug/net48/TransducerSim.exe /dev/ttyUSB1 "$file" $rs485 &
sim=$!
mono src/IT_READER/bin/Debug/net48/IT_READER.exe
