#!/usr/bin/env bash
# Stops what scripts/start.sh started, by the pids it wrote to .run/.
RUN=$(cd "$(dirname "$0")/.." && pwd)/.run
for name in nginx fastcgi mysql; do
	pid=$(cat "$RUN/$name.pid" 2>/dev/null) || continue
	kill "$pid" 2>/dev/null && for i in $(seq 30); do kill -0 "$pid" 2>/dev/null || break; sleep 1; done
	rm -f "$RUN/$name.pid"
done
exit 0
