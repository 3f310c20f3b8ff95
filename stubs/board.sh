#!/bin/sh
# Stand-in for the EVM board: a raw pseudo terminal, linked as a TUSB3410 adapter under SERIAL_BY_ID,
# that sends every byte back as the board loops packets back. Runs the given command, then ends.
export SERIAL_BY_ID="${SERIAL_BY_ID:-/tmp/evm-serial-by-id}"
link="$SERIAL_BY_ID/usb-Texas_Instruments_TUSB3410-if00"
mkdir -p "$SERIAL_BY_ID"
socat pty,raw,echo=0,link="$link" pipe &
board=$!
until [ -e "$link" ] || ! kill -0 $board 2>/dev/null; do sleep 0.1; done
"$@"
status=$?
kill $board 2>/dev/null
exit $status
