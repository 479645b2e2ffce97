#!/usr/bin/env bash
# Stops the stand-in server that start.sh left running.
pidfile="$(cd "$(dirname "$0")" && pwd)/.run/server.pid"
if [ -f "$pidfile" ]; then
  kill "$(cat "$pidfile")" 2>/dev/null || true
  rm -f "$pidfile"
fi
