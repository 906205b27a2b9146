#!/usr/bin/env bash
# The one command: builds every project of the solution and runs all tests under Mono.
# Needs: the .NET SDK, mono-complete, libgdiplus, mariadb-server (see README).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Trading.slnx -nologo -v minimal
# A private MariaDB on loopback for the database tests (started and stopped here).
eval "$(sh tests/db.sh start)"
trap 'sh tests/db.sh stop' EXIT
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
mono "$runner" tests/bin/Debug/Tests.dll -noshadow -parallel none -xml tests/bin/Debug/results.xml
rc=$?
set -e
python3 - tests/bin/Debug/results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $rc
