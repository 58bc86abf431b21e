#!/usr/bin/env bash
# Installs the Debian packages KeyShield and its tests need (only those missing), then builds.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-devel libmono-system-windows-forms4.0-cil libmono-system-xml-linq4.0-cil xvfb xauth trayer
  fonts-nanum gcc libx11-dev libxtst-dev espeak-ng xdotool"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build tests/KeyShield.Tests -nologo -v q -clp:ErrorsOnly
