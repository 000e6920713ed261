#!/bin/bash
# Starts the program: the SQL Server stand-in (database created from db/ the first time),
# the SMTP server, the FastCGI server and nginx, then prints the login page's address.
# DATA=<folder> picks the data folder (default ./data); "./run.sh stop" stops them all.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
DATA=$(mkdir -p "${DATA:-data}" && cd "${DATA:-data}" && pwd)
stop() {
  for p in "$DATA"/*.pid; do [ -f "$p" ] || continue; pid=$(cat "$p"); rm -f "$p"
    kill "$pid" 2>/dev/null && for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
  done; return 0
}
if [ "$1" = stop ]; then stop; exit 0; fi
stop
dotnet build -v q -nologo stubs/sqlserver -o "$ROOT/stubs/sqlserver/bin/out" >/dev/null
dotnet build -v q -nologo src >/dev/null
mkdir -p "$DATA/www" "$DATA/tmp" src/upfile src/BAK
ln -sfn "$ROOT/src" "$DATA/www/app"
started() { for i in $(seq 1 60); do (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; exit 1; }
nohup dotnet stubs/sqlserver/bin/out/sqlserver.dll 14330 "$DATA/selraria.db" db/schema.sql db/procedures.sql db/seed.sql >"$DATA/sqlserver.log" 2>&1 &
echo $! >"$DATA/sqlserver.pid"
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$DATA/mailbox" >"$DATA/smtp.log" 2>&1 &
echo $! >"$DATA/smtp.pid"
TMPDIR="$DATA/tmp" MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/app:"$ROOT/src" /socket=tcp:127.0.0.1:9000 >"$DATA/fastcgi.log" 2>&1 &
echo $! >"$DATA/fastcgi.pid"
sed -e "s|@DATA@|$DATA|g" nginx.conf >"$DATA/nginx.conf"
started 14330; started 25; started 9000
nginx -c "$DATA/nginx.conf"
started 8080
echo "http://127.0.0.1:8080/app/default.aspx"
