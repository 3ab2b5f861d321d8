#!/bin/bash
# Starts Dovecot for the IMAP tests on 127.0.0.1:$IMAP_PORT (default 14300) with fresh, empty mailboxes.
# Usage: tests/dovecot/start.sh [run-dir]   (stop: kill $(cat <run-dir>/run/master.pid))
set -e
here=$(cd "$(dirname "$0")" && pwd)
export RUN_DIR=${1:-/tmp/brametra-dovecot} IMAP_PORT=${IMAP_PORT:-14300}
if [ -f "$RUN_DIR/run/master.pid" ]; then
  kill "$(cat "$RUN_DIR/run/master.pid")" 2>/dev/null || true
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$IMAP_PORT) 2>/dev/null || break; sleep 0.2; done
fi
rm -rf "$RUN_DIR" && mkdir -p "$RUN_DIR/run" "$RUN_DIR/state" "$RUN_DIR/mail"
sed "s#\$RUN_DIR#$RUN_DIR#g; s#\$IMAP_PORT#$IMAP_PORT#g" "$here/dovecot.conf" > "$RUN_DIR/dovecot.conf"
cp "$here/passwd" "$RUN_DIR/passwd"
chown dovecot:dovecot "$RUN_DIR/mail"
/usr/sbin/dovecot -c "$RUN_DIR/dovecot.conf"
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$IMAP_PORT) 2>/dev/null && exit 0; sleep 0.2; done
echo "dovecot did not start; see $RUN_DIR/dovecot.log" >&2; exit 1
