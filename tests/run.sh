#!/usr/bin/env bash
# Builds everything, then runs each test class in a process of its own: a fresh phone (HOME, database,
# settings) and a fresh stubs/Server for each, as the app keeps its state on disk and in statics.
# The results (one .trx a class) go to TestResults/.
set -uo pipefail
cd "$(dirname "$0")/.."
results=TestResults
rm -rf "$results"
dotnet build ValdaRen.sln -nologo -v:q || exit 1
status=0
for class in $(grep -ho 'public class [A-Za-z]*Tests\b' tests/ValdaRen.Tests/*.cs | awk '{print $3}' | sort); do
    dotnet test tests/ValdaRen.Tests/ValdaRen.Tests.csproj --no-build --filter "FullyQualifiedName~ValdaRen.Tests.$class." \
        --logger "trx;LogFileName=$class.trx" --results-directory "$results" || status=1
done
exit $status
