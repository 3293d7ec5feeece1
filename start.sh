#!/bin/bash
# Starts the program as an install does: the scanner-service stand-in (when it isn't up), a display
# (when there is none), then the launcher in the install folder, which starts HMScanner.exe -popupwindow.
# Type the player's commands (README) on standard input.
cd "$(dirname "$0")"
[ -f out/HMScanner.exe ] || dotnet build tests >&2 || exit 1
PORT=8765
if ! (echo > /dev/tcp/127.0.0.1/$PORT) 2>/dev/null; then
    mono out/server/Server.exe > out/server/server.log 2>&1 &
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.2; done
fi
if [ -z "$DISPLAY" ]; then
    Xvfb :77 -screen 0 1280x800x24 >/dev/null 2>&1 &
    export DISPLAY=:77
fi
export MONO_IOMAP=all http_proxy=http://127.0.0.1:$PORT no_proxy=
cd out
./player HMScanner112.exe
# The launcher returns at once; the program runs until it quits.
while pgrep -f "$PWD.HMScanner.exe" >/dev/null; do sleep 0.2; done
