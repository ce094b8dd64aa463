#!/usr/bin/env bash
# Starts the page on this machine: installs what it needs, builds, starts MariaDB with the schema,
# the SQL Server stand-in, mono-fastcgi-server4 and nginx. The ids of what it started go to run/pids.
set -e
cd "$(dirname "$0")"
packages="mono-fastcgi-server4 mono-devel nginx-light mariadb-server"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $packages; }
dotnet build src
dotnet build stubs/SqlServer
mkdir -p run
: > run/pids
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
    cat /run/mysqld/mysqld.pid >> run/pids
fi
mariadb < src/Antenatalcourse.sql
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 \
    "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=EMR" > run/sqlserver.log 2>&1 &
echo $! >> run/pids
fastcgi-mono-server4 /applications=/:"$PWD",/AntenatalPrintView:"$PWD" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! >> run/pids
nginx -p "$PWD/run" -c "$PWD/nginx.conf" -g 'daemon off;' &
echo $! >> run/pids
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/stubs/Login.aspx && break; sleep 1; done
echo "The page answers at http://127.0.0.1:8080/src/Antenatalcourse.aspx (sign in first at /stubs/Login.aspx?USER_CD=...)"
