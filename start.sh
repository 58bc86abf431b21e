#!/usr/bin/env bash
# Builds and starts KeyShield in the tray. With no DISPLAY it first starts Xvfb and trayer (a
# standalone system tray) and says which display to look at.
set -euo pipefail
cd "$(dirname "$0")"
./install.sh
if [ -z "${DISPLAY:-}" ]; then
  n=50
  while [ -e "/tmp/.X11-unix/X$n" ] || [ -e "/tmp/.X$n-lock" ]; do n=$((n + 1)); done
  Xvfb ":$n" -screen 0 1280x800x24 >/dev/null 2>&1 &
  export DISPLAY=":$n"
  sleep 1
  trayer --edge bottom --align right --widthtype request --height 32 >/dev/null 2>&1 &
  echo "KeyShield runs on DISPLAY=:$n (no display was set); its icon is in the tray at the bottom right."
fi
exec mono src/bin/Debug/net48/KeyShield.exe
