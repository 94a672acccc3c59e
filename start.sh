#!/usr/bin/env bash
# Builds the back end and starts it on 127.0.0.1: the SQL Server stand-in (port from the INI's
# baglanti), fastcgi-mono-server4 with the web app in src/, and nginx in front. Runs until stopped.
# Settings: HTTP_PORT (8080), FCGI_PORT (9000), DATA_DIR (data/: databases, logs, nginx files).
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
HTTP_PORT=${HTTP_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
DATA_DIR=$(mkdir -p "${DATA_DIR:-$ROOT/data}" && cd "${DATA_DIR:-$ROOT/data}" && pwd)
INI=$ROOT/src/App_Data/vallavex.ini
SQL_PORT=$(grep -o '127.0.0.1,[0-9]*' "$INI" | cut -d, -f2)
FIRMA=$(grep -o '^vallavex_firmalar=[^,]*' "$INI" | cut -d= -f2)

dotnet build -nologo -v q "$ROOT/src/ellefen.csproj"
dotnet build -nologo -v q "$ROOT/stubs/sqlserver/sqlserver.csproj"
printf '%s' "$INI" > "$ROOT/src/bin/raviyol.txt"

trap 'kill $(jobs -p) 2>/dev/null' EXIT INT TERM
dotnet "$ROOT/stubs/sqlserver/bin/Debug/net10.0/sqlserver.dll" --port "$SQL_PORT" --data "$DATA_DIR" \
    --schema "sistem=$ROOT/src/App_Data/sistem.sql" --schema "$FIRMA=$ROOT/src/App_Data/firma.sql" \
    > "$DATA_DIR/sqlserver.log" 2>&1 &
MONO_IOMAP=all LD_LIBRARY_PATH="$ROOT/src/bin" fastcgi-mono-server4 /applications=/:"$ROOT/src" \
    /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$DATA_DIR/fastcgi.log" 2>&1 &
mkdir -p "$DATA_DIR/nginx"
cat > "$DATA_DIR/nginx/nginx.conf" <<CONF
user root;
worker_processes 1;
pid $DATA_DIR/nginx/nginx.pid;
error_log $DATA_DIR/nginx/error.log;
events { worker_connections 64; }
http {
    access_log $DATA_DIR/nginx/access.log;
    client_body_temp_path $DATA_DIR/nginx;
    fastcgi_temp_path $DATA_DIR/nginx;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$DATA_DIR/nginx/nginx.conf" -g 'daemon off;' &
echo "serving on http://127.0.0.1:$HTTP_PORT"
wait
