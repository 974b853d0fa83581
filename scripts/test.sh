#!/usr/bin/env bash
# Builds and starts what the tests need on a fresh test database, runs all tests, stops what it started.
cd "$(dirname "$0")/.."
export ICSDB_NAME=icsdb_test ICSDB_FRESH=1
scripts/start.sh || { scripts/stop.sh; exit 1; }
dotnet test tests/WebApiDCS.Tests -nologo
rc=$?
scripts/stop.sh
exit $rc
