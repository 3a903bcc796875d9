#!/usr/bin/env bash
# Serves one site's src/ on 127.0.0.1:PORT under Mono's ASP.NET: fastcgi-mono-server4 behind nginx.
# Usage: ./run.sh SITE PORT   e.g. ./run.sh 004_SimpleUploadBar 8084   (build first: dotnet build)
# Runs in the foreground; Ctrl-C or SIGTERM stops both servers.
set -e
PATH=$PATH:/usr/sbin
site=${1:?usage: ./run.sh SITE PORT}
port=${2:?usage: ./run.sh SITE PORT}
root=$(cd "$(dirname "$0")/$site/src" && pwd)
fcgi_port=$((port + 1000))
conf=$(mktemp -d)
chmod 755 "$conf"
mkdir -m 777 "$conf/body" "$conf/fastcgi"
cat > "$conf/nginx.conf" <<CONF
daemon off;
pid $conf/nginx.pid;
error_log $conf/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $conf/body;
  fastcgi_temp_path $conf/fastcgi;
  proxy_temp_path $conf/body;
  uwsgi_temp_path $conf/body;
  scgi_temp_path $conf/body;
  client_max_body_size 1g;
  server {
    listen 127.0.0.1:$port;
    root $root;
    index default.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fcgi_port;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fcgi_port &
mono_pid=$!
nginx -c "$conf/nginx.conf" &
nginx_pid=$!
stop() { kill $nginx_pid $mono_pid 2>/dev/null; wait; rm -rf "$conf"; exit 0; }
trap stop INT TERM
echo "$site on http://127.0.0.1:$port/"
wait
