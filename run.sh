#!/bin/sh
# Запуск веб-интерфейса: fastcgi-mono-server4 и nginx на 127.0.0.1.
#   ./run.sh [порт]   запуск (порт по умолчанию 8080); настройки, журналы и pid-файлы — в .run/
#   ./run.sh stop     остановка
set -e
root=$(cd "$(dirname "$0")" && pwd)
run="$root/.run"

stop() {
	for name in nginx fastcgi; do
		if [ -f "$run/$name.pid" ]; then
			kill "$(cat "$run/$name.pid")" 2>/dev/null || true
			rm -f "$run/$name.pid"
		fi
	done
}

if [ "$1" = "stop" ]; then
	stop
	exit 0
fi

port=${1:-8080}
stop
mkdir -p "$run/tmp"
rm -f "$run/fastcgi.sock"

setsid fastcgi-mono-server4 /applications=/:"$root/site" /socket=unix:"$run/fastcgi.sock" \
	/logfile="$run/fastcgi.log" </dev/null >>"$run/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
user $(id -un) $(id -gn);
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
	include /etc/nginx/mime.types;
	access_log $run/nginx-access.log;
	client_body_temp_path $run/tmp/body;
	fastcgi_temp_path $run/tmp/fastcgi;
	proxy_temp_path $run/tmp/proxy;
	client_max_body_size 20m;
	server {
		listen 127.0.0.1:$port;
		root $root/site;
		location ~* ^/(Images|Include)/ { }
		location / {
			index Default.aspx;
			fastcgi_pass unix:$run/fastcgi.sock;
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_read_timeout 300;
		}
	}
}
CONF
nginx -e "$run/nginx-error.log" -c "$run/nginx.conf" -p "$run"

# первый запрос компилирует страницы: ждем, пока сайт ответит
i=0
while [ $i -lt 60 ]; do
	case $(curl -s -o /dev/null -w '%{http_code}' --max-time 120 "http://127.0.0.1:$port/Default.aspx") in
		000|502) sleep 1; i=$((i + 1)) ;;
		*) break ;;
	esac
done
echo "http://127.0.0.1:$port/"
