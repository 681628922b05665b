#!/usr/bin/env bash
# Builds netLog and starts it with its stand-ins: PostgreSQL and the chrony time server on this
# machine (dienste.sh), the simulated measurement bus in bin/Plugins/ (bus file
# bin/Plugins/SimulierterBus.txt, or the file named by SIMULIERTERBUS_DATEI). Without a desktop
# (no DISPLAY) the program runs under xvfb-run.
set -euo pipefail
cd "$(dirname "$0")"
./dienste.sh
dotnet build netLog.slnx
cd bin
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    exec mono netLog.exe
else
    exec xvfb-run -a mono netLog.exe
fi
