#!/usr/bin/env bash
# Builds, starts the site, runs the tests, prints "N passed, N failed" last, and stops what it started.
set -uo pipefail
cd "$(dirname "$0")"
mkdir -p .run
pg_was_up=0; pg_lsclusters -h 2>/dev/null | grep -q online && pg_was_up=1
stop() {
    for f in .run/nginx.master .run/fastcgi.pid .run/sqlserver.pid; do
        [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null; rm -f "$f"
    done
    if [ "$pg_was_up" = 0 ] && [ -f /var/lib/postgresql/15/main/postmaster.pid ]; then
        kill "$(head -1 /var/lib/postgresql/15/main/postmaster.pid)" 2>/dev/null
    fi
}
trap stop EXIT
if ! ./build.sh || ! ./start.sh; then echo "0 passed, 1 failed"; exit 1; fi
dotnet test tests --nologo > .run/test.log 2>&1
rc=$?
grep -E -A3 "^\s+Failed |Error Message" .run/test.log | head -200
summary=$(grep -oE "Failed: +[0-9]+, Passed: +[0-9]+" .run/test.log | tail -1)
failed=$(echo "$summary" | grep -oE "Failed: +[0-9]+" | grep -oE "[0-9]+")
passed=$(echo "$summary" | grep -oE "Passed: +[0-9]+" | grep -oE "[0-9]+")
if [ -z "$summary" ]; then tail -30 .run/test.log; passed=0; failed=1; fi
echo "${passed} passed, ${failed} failed"
[ "$rc" = 0 ] && [ "${failed}" = 0 ]
