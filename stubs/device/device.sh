#!/usr/bin/env bash
# Stand-in for the torque device (a serial device that can't be had here): a pseudo-terminal at
# PORT whose other end, each time it reads the start command '<' CR, sends every line of
# READINGS_FILE ended by CR LF. Needs Debian's socat. Usage: device.sh PORT READINGS_FILE
if [ "$1" = --answer ]; then
    while IFS= read -r -d '<' _; do
        IFS= read -r -n1 c && [ "$c" = $'\r' ] && sed 's/\r*$/\r/' "$2"
    done
    exit
fi
exec socat pty,raw,echo=0,link="$1" EXEC:"bash $0 --answer $2"
