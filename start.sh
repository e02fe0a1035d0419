#!/bin/bash
# Starts WFM: builds the solution, starts the database (MariaDB, schema and seed from db/), the
# directory (slapd, from ldap/) and the web application (fastcgi-mono-server4 behind nginx on
# 127.0.0.1), then prints the address. `./start.sh stop` stops them all.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/run
HTTP_PORT=${WFM_HTTP_PORT:-8080}
FCGI_PORT=${WFM_FCGI_PORT:-9100}
DB_PORT=3307
LDAP_PORT=3890

stop() {
  [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
  [ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
  rm -f "$RUN/fastcgi.pid"
  [ -x db/mariadb.sh ] && db/mariadb.sh stop "$RUN/mariadb" || true
  [ -x ldap/slapd.sh ] && ldap/slapd.sh stop "$RUN/ldap" || true
}
if [ "$1" = "stop" ]; then stop; exit 0; fi
stop
mkdir -p "$RUN/logs" "$RUN/mail"

dotnet build WFM.sln -nologo -v q
[ -x db/mariadb.sh ] && db/mariadb.sh start "$RUN/mariadb" $DB_PORT
[ -x ldap/slapd.sh ] && ldap/slapd.sh start "$RUN/ldap" $LDAP_PORT
sh fileshare/make-share.sh "$RUN/fileshare" >/dev/null

MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/WFMWeb/" \
  /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=False >"$RUN/logs/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"

cat >"$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/logs/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/logs/nginx-access.log;
  client_body_temp_path $RUN/nginx-body;
  fastcgi_temp_path $RUN/nginx-fastcgi;
  proxy_temp_path $RUN/nginx-proxy;
  uwsgi_temp_path $RUN/nginx-uwsgi;
  scgi_temp_path $RUN/nginx-scgi;
  client_max_body_size 200m;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    root $ROOT/WFMWeb;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf"

for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$HTTP_PORT/" || true)
  [ "$code" = "200" ] && break
  sleep 2
done
echo "WFM is served at http://127.0.0.1:$HTTP_PORT/ (HTTP $code; logs in run/logs; stop with ./start.sh stop)"
