#!/bin/sh
# Starts a private MariaDB server on loopback for the database tests and the example, and prints
# the connection string the code reads from OBVENO_DB (see README).
#   eval "$(sh tests/db.sh start)"   -> exports OBVENO_DB
#   sh tests/db.sh stop
# DB_DIR (default /tmp/obveno-mariadb) holds the data directory, socket and pid; DB_PORT defaults to 3307.
set -e
PATH=$PATH:/usr/sbin:/usr/bin
D=${DB_DIR:-/tmp/obveno-mariadb}
P=${DB_PORT:-3307}
CS="Server=127.0.0.1;Port=$P;Database=obveno;User ID=obveno;Password=obveno;AllowUserVariables=true"
case "${1:-start}" in
start)
  if ! [ -S "$D/sock" ] || ! mariadb-admin --socket="$D/sock" -uroot ping >/dev/null 2>&1; then
    rm -rf "$D"; mkdir -p "$D"
    mariadb-install-db --user=root --datadir="$D/data" --auth-root-authentication-method=normal >"$D/install.log" 2>&1
    mariadbd --user=root --datadir="$D/data" --socket="$D/sock" --port="$P" --bind-address=127.0.0.1 \
      --pid-file="$D/pid" --skip-log-bin --log-error="$D/error.log" >/dev/null 2>&1 &
    i=0; until mariadb-admin --socket="$D/sock" -uroot ping >/dev/null 2>&1; do
      i=$((i+1)); [ $i -gt 60 ] && { cat "$D/error.log" >&2; exit 1; }; sleep 0.5; done
  fi
  mariadb --socket="$D/sock" -uroot -e "CREATE DATABASE IF NOT EXISTS obveno; CREATE USER IF NOT EXISTS 'obveno'@'127.0.0.1' IDENTIFIED BY 'obveno'; GRANT ALL ON *.* TO 'obveno'@'127.0.0.1';"
  echo "export OBVENO_DB='$CS'"
  ;;
stop)
  if [ -f "$D/pid" ]; then
    pid=$(cat "$D/pid"); kill "$pid" 2>/dev/null || true
    i=0; while kill -0 "$pid" 2>/dev/null && [ $i -lt 60 ]; do i=$((i+1)); sleep 0.5; done
  fi
  ;;
esac
