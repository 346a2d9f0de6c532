#!/usr/bin/env bash
# Starts the world manager with its database, the login server stand-in and one zone stand-in.
# Lines appended to run/login.in and run/zone.in are typed into the stand-ins; what they receive
# is in run/login.log and run/zone.log. Ctrl+C stops everything.
set -euo pipefail
cd "$(dirname "$0")"

bash sql/setup.sh
dotnet build WorldManagerServer.slnx -v q -nologo
mkdir -p run
: > run/login.in
: > run/zone.in
stubs="dotnet stubs/bin/Debug/net10.0/Stubs.dll"
tail -f run/login.in | $stubs login 9010 > run/login.log 2>&1 &
sleep 1
dotnet src/bin/Debug/net10.0/WorldManagerServer.dll &
server=$!
trap 'kill 0' EXIT
sleep 3
tail -f run/zone.in | $stubs zone 127.0.0.1 9110 0 127.0.0.1 9120 > run/zone.log 2>&1 &
wait $server
