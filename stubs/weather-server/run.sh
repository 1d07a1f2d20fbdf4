#!/usr/bin/env bash
# Runs CMD against the stand-in weather services: starts server.py, points HTTPS_PROXY and
# SSL_CERT_FILE (its throwaway CA alone) at it, runs CMD, then stops it.
# Usage: stubs/weather-server/run.sh CMD [ARG...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
python3 "$here/server.py" "$dir" &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$dir"' EXIT
for _ in $(seq 100); do
	[ -f "$dir/port" ] && break
	kill -0 $server 2>/dev/null || { echo "weather stand-in failed to start" >&2; exit 1; }
	sleep 0.1
done
[ -f "$dir/port" ] || { echo "weather stand-in did not start" >&2; exit 1; }
export HTTPS_PROXY="http://127.0.0.1:$(cat "$dir/port")" SSL_CERT_FILE="$dir/ca.pem" NO_PROXY="localhost,127.0.0.1"
"$@"
