#!/usr/bin/env bash
# Builds the whole solution and runs every test project under Mono with xunit.runner.console.
# Ends with one line: "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build EIServer.sln -c Debug -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
# Mono has no WPF: the drivers' WPF signatures resolve against tests/WpfSignatures (type names only).
for d in tests/*.Tests/bin/Debug/net48; do cp tests/WpfSignatures/bin/Debug/net48/PresentationFramework.dll "$d/"; done
runner="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)"
passed=0; failed=0
for dll in tests/*.Tests/bin/Debug/net48/*.Tests.dll; do
  out="$(timeout -k 10 300 mono "$runner" "$dll" -noshadow -noappdomain -parallel none 2>&1)"; echo "$out"
  line="$(echo "$out" | grep -E '^\s*=== TEST EXECUTION SUMMARY ===' -A5 | grep -E 'Total: [0-9]+' | head -1)"
  if [ -z "$line" ]; then failed=$((failed+1)); continue; fi
  total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
  errs=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
  fails=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
  skips=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
  passed=$((passed+total-fails-skips)); failed=$((failed+fails+errs))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
