#!/usr/bin/env bash
# Builds everything and runs the self-executing xunit test exe under Wine (message-mode named
# pipes exist only on Windows).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build EAAddinFramework.slnx -c Release
WINEDEBUG=-all wine tests/bin/Release/net10.0/Tests.exe "$@"
