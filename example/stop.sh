#!/bin/sh
# Stops what example/run.sh started, by the pids it wrote.
RUN=$(cd "$(dirname "$0")" && pwd)/run
for name in nginx fastcgi find; do
    if [ -e "$RUN/$name.pid" ]; then
        kill "$(cat "$RUN/$name.pid")" 2>/dev/null && echo "stopped $name"
        rm -f "$RUN/$name.pid"
    fi
done
