#!/usr/bin/env bash
# Stand-in for the launcher, the host program that starts this one and commands it. It starts the
# start (example/) with the settings the program reads from its command line (the data folder
# src/SolviraData, the language), then writes on the program's standard input, one a line, the
# commands that Solvira.PatientManager.Communication reads: parameter values as JSON, play, pause,
# play; the session then ends on its SESSION_DURATION.
# Usage: stubs/Launcher/launch.sh [language: en (default) or fr] [SESSION_DURATION in s: 10]
set -e
root="$(cd "$(dirname "$0")/../.." && pwd)"
dotnet build "$root/example" -v q -nologo > /dev/null
link="$(mktemp -u)"
mkfifo "$link"
dotnet run --no-build --project "$root/example" -- \
    --localSettings "{\"paths\":{\"solviraData\":\"$root/src/SolviraData\"}}" \
    --commonSettings "{\"localization\":{\"language\":\"${1:-en}\"}}" < "$link" &
exec 3> "$link"
rm "$link"
echo "{\"SESSION_DURATION\": ${2:-10}}" >&3
echo play >&3
sleep 4
echo pause >&3
sleep 2
echo play >&3
wait $!
