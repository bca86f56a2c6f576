#!/usr/bin/env bash
# Runs a command with DISPLAY set to an Xvfb server of its own, which it stops afterwards.
# Xvfb picks a display number it can listen on itself (-displayfd): xvfb-run -a only looks
# for lock files in /tmp, and after ten taken numbers runs the command with no server.
set -euo pipefail

log="$(mktemp)"
exec 3< <(exec Xvfb -displayfd 3 -nolisten tcp -screen 0 1280x1024x24 3>&1 >"$log" 2>&1)
xvfb_pid=$!
trap 'kill "$xvfb_pid" 2>/dev/null || true; rm -f "$log"' EXIT
if ! read -r display <&3; then
	cat "$log" >&2
	echo "with-xvfb.sh: Xvfb failed to start" >&2
	exit 1
fi
DISPLAY=":$display" "$@"
