#!/usr/bin/env bash
# Starts PostgreSQL, the SQL Server stand-in, the FastCGI server and nginx on 127.0.0.1:8080,
# and prints the sign-in address. Process ids go to .run/*.pid.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
mkdir -p .run
pg_ctlcluster 15 main start 2>/dev/null || true

nohup dotnet .run/sqlserver/SqlServer.dll > .run/sqlserver.log 2>&1 &
echo $! > .run/sqlserver.pid
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/app:"$root/src/" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
echo $! > .run/fastcgi.pid

cat > .run/nginx.conf <<CONF
user root;
daemon off;
pid $root/.run/nginx.pid;
error_log $root/.run/nginx-error.log;
events {}
http {
    access_log off;
    client_max_body_size 50m;
    client_body_temp_path $root/.run/body;
    server {
        listen 127.0.0.1:8080;
        location /app/ {
            fastcgi_split_path_info ^(.+?\.(?:aspx|asmx|ashx|axd))(/.*)$;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME $root/src\$fastcgi_script_name;
            fastcgi_param PATH_INFO \$fastcgi_path_info;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nohup nginx -c "$root/.run/nginx.conf" > .run/nginx.log 2>&1 &
echo $! > .run/nginx.master

for i in $(seq 1 120); do
    curl -sf -o /dev/null -m 120 http://127.0.0.1:8080/app/SignIn.aspx && break
    sleep 1
done
echo "Sign in at http://127.0.0.1:8080/app/SignIn.aspx"
