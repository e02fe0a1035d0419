#!/bin/bash
# Throwaway MariaDB standing in for WFM's SQL Server database.
#   db/mariadb.sh start DATADIR PORT   fresh data folder, server on 127.0.0.1:PORT, database wfm with schema and seed
#   db/mariadb.sh stop DATADIR
set -e
here="$(cd "$(dirname "$0")" && pwd)"
cmd="$1"; dir="$2"; port="${3:-3306}"
[ -n "$dir" ] || { echo "usage: $0 start DATADIR PORT | stop DATADIR" >&2; exit 2; }
case "$cmd" in
start)
  if [ -f "$dir/mariadb.pid" ] && kill -0 "$(cat "$dir/mariadb.pid")" 2>/dev/null; then "$0" stop "$dir"; fi
  rm -rf "$dir"; mkdir -p "$dir/tmp"; dir="$(cd "$dir" && pwd)"
  mysql_install_db --no-defaults --user=root --datadir="$dir/data" --tmpdir="$dir/tmp" --lower-case-table-names=1 --auth-root-authentication-method=normal >"$dir/install.log" 2>&1 \
    || { cat "$dir/install.log" >&2; exit 1; }
  mariadbd --no-defaults --user=root --datadir="$dir/data" --tmpdir="$dir/tmp" --socket="$dir/mariadb.sock" --pid-file="$dir/mariadb.pid" \
    --bind-address=127.0.0.1 --port="$port" --lower-case-table-names=1 --character-set-server=utf8mb4 \
    --collation-server=utf8mb4_general_ci --sql-mode=NO_ENGINE_SUBSTITUTION,NO_BACKSLASH_ESCAPES --log-error="$dir/error.log" --skip-log-bin --innodb-buffer-pool-size=64M \
    --max-connections=500 >/dev/null 2>&1 &
  for i in $(seq 1 100); do
    mariadb --no-defaults -uroot --socket="$dir/mariadb.sock" -e "SELECT 1" >/dev/null 2>&1 && break
    sleep 0.2
    [ "$i" = 100 ] && { cat "$dir/error.log" >&2; exit 1; }
  done
  sql() { mariadb --no-defaults -uroot --socket="$dir/mariadb.sock" "$@"; }
  sql -e "CREATE DATABASE IF NOT EXISTS wfm CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci"
  for f in "$here/schema.sql" $(ls "$here"/schema-*.sql 2>/dev/null) "$here/seed.sql" $(ls "$here"/seed-*.sql 2>/dev/null); do
    [ -f "$f" ] || continue
    sql wfm < "$f" || { echo "loading $f failed" >&2; exit 1; }
  done
  echo "MariaDB on 127.0.0.1:$port (database wfm, user root, no password)"
  ;;
stop)
  if [ -f "$dir/mariadb.pid" ]; then
    pid="$(cat "$dir/mariadb.pid")"; kill "$pid" 2>/dev/null || true
    for i in $(seq 1 100); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  fi
  ;;
*) echo "usage: $0 start DATADIR PORT | stop DATADIR" >&2; exit 2 ;;
esac
