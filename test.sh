#!/usr/bin/env bash
# Installs what is missing, builds, and runs every test under mono in a virtual display, with HOME
# in a fresh temp folder so no user's settings or lock log are touched.
set -euo pipefail
cd "$(dirname "$0")"
./install.sh
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
HOME="$home" XDG_CONFIG_HOME= timeout 900 xvfb-run -a mono "$runner" tests/KeyShield.Tests/bin/Debug/net48/KeyShield.Tests.dll -noshadow
