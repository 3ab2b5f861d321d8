#!/bin/bash
# Builds and runs every test: checks Mono and Dovecot (installs them when run as root and missing),
# starts Dovecot on 127.0.0.1 for the IMAP tests, runs `dotnet test` on Mono, stops Dovecot.
set -u
cd "$(dirname "$0")/.."
need=""
command -v mono >/dev/null || need="$need mono-complete"
[ -x /usr/sbin/dovecot ] || need="$need dovecot-imapd"
command -v gcc >/dev/null || need="$need gcc"
if [ -n "$need" ]; then
  [ "$(id -u)" = 0 ] || { echo "missing:$need (install them as root)" >&2; exit 1; }
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null || exit 1
fi
export MONO_IOMAP=all IMAP_PORT=${IMAP_PORT:-14300} DOVECOT_DIR=${DOVECOT_DIR:-/tmp/brametra-dovecot}
tests/dovecot/start.sh "$DOVECOT_DIR" || exit 1
trap 'kill $(cat "$DOVECOT_DIR/run/master.pid") 2>/dev/null' EXIT
dotnet test Brametra.sln "$@"
