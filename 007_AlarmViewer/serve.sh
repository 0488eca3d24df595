#!/bin/sh
# Starts the alarm viewer (this folder is the site; build it first) under Debian's mono-fastcgi-server4 behind
# nginx-light on 127.0.0.1, installing both where missing. "serve.sh stop" stops both.
# Settings: PORT (default 8088) for the site, FASTCGI_PORT (default 9088) between nginx and the server,
# ALARMVIEWER_RUN (default /tmp/alarmviewer) for their configuration, pids and logs.
set -e
site=$(cd "$(dirname "$0")" && pwd)
run=${ALARMVIEWER_RUN:-/tmp/alarmviewer}
port=${PORT:-8088}
fcgi=${FASTCGI_PORT:-9088}

if [ "$1" = stop ]; then
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    rm -f "$run/nginx.pid" "$run/fastcgi.pid"
    exit 0
fi

if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
    apt-get install -y mono-fastcgi-server4 nginx-light
fi

mkdir -p "$run"
cat > "$run/nginx.conf" <<EOF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log $run/nginx-access.log;
    client_max_body_size 4m;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            root $site;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $site\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
EOF

fastcgi-mono-server4 --applications=/:"$site" --socket=tcp:127.0.0.1:$fcgi --logfile="$run/fastcgi.log" --loglevels=Standard > "$run/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
echo "Alarm viewer: http://127.0.0.1:$port/ (stop: $0 stop)"
