#!/usr/bin/env bash
# Builds everything and runs the self-executing xunit test exe under Wine (message-mode named
# pipes exist only on Windows).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build EAAddinFramework.slnx -c Release
status=0
WINEDEBUG=-all wine tests/bin/Release/net10.0/Tests.exe "$@" || status=$?
# Ends any add-in process that a failed test left behind, so that none holds this output open.
wineserver -k || true
exit $status
