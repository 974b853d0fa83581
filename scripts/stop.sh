#!/usr/bin/env bash
# Stops what scripts/start.sh started (PostgreSQL stays up).
cd "$(dirname "$0")/../run" 2>/dev/null || exit 0
for f in nginx.pid fastcgi.pid tds.pid; do
    [ -f "$f" ] && kill -- -"$(cat "$f")" 2>/dev/null
    rm -f "$f"
done
exit 0
