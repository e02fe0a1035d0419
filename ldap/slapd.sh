#!/bin/sh
# Active Directory's stand-in: OpenLDAP's slapd on 127.0.0.1 with a small AD-shaped directory
# (ad.schema: the part of AD's schema the code reads), loaded from directory.ldif.
#   ldap/slapd.sh start DATADIR PORT   - fresh data folder, slapadd the ldif, start slapd on ldap://127.0.0.1:PORT
#   ldap/slapd.sh stop DATADIR
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
CMD=$1; DIR=$2; PORT=${3:-3389}
[ -n "$DIR" ] || { echo "usage: $0 start|stop DATADIR [PORT]" >&2; exit 2; }
case "$CMD" in
start)
  mkdir -p "$DIR/db"; DIR=$(cd "$DIR" && pwd); rm -rf "$DIR/db"/*
  S=/etc/ldap/schema
  cat > "$DIR/slapd.conf" <<CONF
include $S/core.schema
include $S/cosine.schema
include $S/inetorgperson.schema
include $HERE/ad.schema
# as AD: a bind without a password (Mono binds anonymously for an empty one) is no sign-in, searches need a bound user
require authc
pidfile $DIR/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "DC=wfm,DC=local"
rootdn "cn=admin,dc=wfm,dc=local"
rootpw admin
directory $DIR/db
maxsize 10485760
access to attrs=userPassword by self read by anonymous auth by * none
access to * by * read
CONF
  slapadd -q -f "$DIR/slapd.conf" -l "$HERE/directory.ldif"
  /usr/sbin/slapd -f "$DIR/slapd.conf" -h "ldap://127.0.0.1:$PORT/"
  for i in $(seq 1 50); do
    ldapsearch -x -H "ldap://127.0.0.1:$PORT" -D "cn=admin,dc=wfm,dc=local" -w admin -b "DC=wfm,DC=local" -s base >/dev/null 2>&1 && { echo "slapd on ldap://127.0.0.1:$PORT"; exit 0; }
    sleep 0.2
  done
  echo "slapd did not start" >&2; exit 1 ;;
stop)
  [ -f "$DIR/slapd.pid" ] && kill "$(cat "$DIR/slapd.pid")" 2>/dev/null || true ;;
*) echo "usage: $0 start|stop DATADIR [PORT]" >&2; exit 2 ;;
esac
