#!/usr/bin/env bash
# Builds everything in All.sln, then runs every test project of the solution (a project whose
# name ends in Tests) under Mono with NUnit's console runner, windows under Xvfb.
# Ends with the line "N passed, N failed"; exits non-zero when the build or a test fails.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
rm -f TestResult.xml
if ! timeout 1800 dotnet build All.sln -c Release -nologo -v q -clp:ErrorsOnly; then
  echo "0 passed, 0 failed (build failed)"
  exit 1
fi
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/nunit.consolerunner/3.16.3/tools/nunit3-console.exe"
dlls=()
for proj in $(dotnet sln All.sln list | grep -E 'Tests\.csproj$'); do
  name=$(basename "$proj" .csproj)
  dlls+=("$(dirname "$proj")/bin/Release/net48/$name.dll")
done
# Each test is named before it runs; a run that outlasts 40 minutes is stopped. The tests get a
# home folder of their own: Mono's file dialog opens where the home's settings last left it, and
# a folder since deleted stops it on a message box.
home=$(mktemp -d)
HOME="$home" timeout -k 30 2400 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" "${dlls[@]}" --agents=1 --noheader --labels=Before --result=TestResult.xml
status=$?
rm -rf "$home"
python3 - <<'PY'
import xml.etree.ElementTree as ET
try:
    run = ET.parse('TestResult.xml').getroot()
    print(f"{run.get('passed')} passed, {run.get('failed')} failed")
except Exception:
    print("0 passed, 0 failed (no test results)")
PY
exit $status
