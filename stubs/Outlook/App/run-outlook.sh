#!/bin/sh
# Stand-in for starting Outlook: runs OUTLOOK.exe (built into <root>/bin) under a copy of the Mono runtime
# named OUTLOOK, so that other processes find it with Process.GetProcessesByName("OUTLOOK") (Mono names a
# process after its executable file, which for "mono OUTLOOK.exe" is mono-sgen).
# Usage: OUTLOOK_MAILBOX=/path/mailbox.xml stubs/Outlook/App/run-outlook.sh   (under X or xvfb-run -a)
BIN="$(cd "$(dirname "$0")/../../../bin" && pwd)"
[ -x "$BIN/OUTLOOK" ] || cp "$(readlink -f "$(command -v mono)")" "$BIN/OUTLOOK"
exec "$BIN/OUTLOOK" "$BIN/OUTLOOK.exe" "$@"
