#!/usr/bin/env bash
# Starts EZTerm in its output folder on a pseudo-terminal linked there as COM1, with the board
# stand-in (stubs/board.py) on the far side of the line; the board ends when EZTerm closes.
# Arguments go to EZTerm.exe (an ini file name). Build first: dotnet build src
stubs=$(cd "$(dirname "$0")" && pwd)
cd "$stubs/../src/bin/Debug/net48" || exit 1
socat PTY,link=COM1,raw,echo=0 EXEC:"python3 $stubs/board.py" &
board=$!
while [ ! -e COM1 ]; do sleep 0.1; done
mono EZTerm.exe "$@"
kill "$board"
