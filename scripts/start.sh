#!/usr/bin/env bash
# Installs what is missing, builds, starts MariaDB (127.0.0.1:3307) and the host (nginx on
# 127.0.0.1:8080 in front of fastcgi-mono-server4), loads schema and seed into a new database
# and prints the URL. Pids and data go to .run/; scripts/stop.sh ends what this started.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run
export DEBIAN_FRONTEND=noninteractive MONO_IOMAP=all

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx)
command -v mariadbd >/dev/null || need+=(mariadb-server)
command -v curl >/dev/null || need+=(curl)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -q
	apt-get install -y -q "${need[@]}"
fi

"$ROOT/scripts/stop.sh"
mkdir -p "$RUN/www" "$ROOT/src/REPORT"
dotnet build "$ROOT/src/quaroLix.PM.csproj" -nologo -v q

# MariaDB with its own data folder, on a fresh database.
MYSQLD_OPTS=(--no-defaults --user=root --datadir="$RUN/mysql" --lower-case-table-names=1)
if [ ! -d "$RUN/mysql/mysql" ]; then
	mariadb-install-db "${MYSQLD_OPTS[@]}" --auth-root-authentication-method=normal --skip-test-db >"$RUN/mysql-install.log"
fi
mariadbd "${MYSQLD_OPTS[@]}" --port=3307 --bind-address=127.0.0.1 --socket="$RUN/mysql.sock" \
	--pid-file="$RUN/mysql.pid" --sql-mode='' --character-set-server=utf8mb4 --log-error="$RUN/mysql.log" &
for i in $(seq 60); do [ -S "$RUN/mysql.sock" ] && break; sleep 1; done
SQL=(mariadb --no-defaults -uroot -S "$RUN/mysql.sock")
"${SQL[@]}" -e "DROP DATABASE IF EXISTS MES; CREATE DATABASE MES CHARACTER SET utf8mb4;
	CREATE USER IF NOT EXISTS 'mes'@'127.0.0.1' IDENTIFIED BY 'mes'; GRANT ALL ON MES.* TO 'mes'@'127.0.0.1';"
"${SQL[@]}" MES <"$ROOT/db/schema.sql"
"${SQL[@]}" MES <"$ROOT/db/seed.sql"

# The application at the virtual path /PM, served from src/.
ln -sfn "$ROOT/src" "$RUN/www/PM"
(cd "$ROOT/src" && exec fastcgi-mono-server4 /applications=/PM:"$ROOT/src" /socket=tcp:127.0.0.1:9000 \
	>"$RUN/fastcgi.log" 2>&1) &
echo $! >"$RUN/fastcgi.pid"
cat >"$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
	access_log $RUN/nginx-access.log;
	client_body_temp_path $RUN/nginx-body;
	fastcgi_temp_path $RUN/nginx-fastcgi;
	server {
		listen 127.0.0.1:8080;
		root $RUN/www;
		location = /PM { return 301 /PM/Default.aspx; }
		location /PM/ {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_index Default.aspx;
			fastcgi_pass 127.0.0.1:9000;
		}
	}
}
CONF
nginx -c "$RUN/nginx.conf"

for i in $(seq 120); do
	curl -s -o /dev/null -f http://127.0.0.1:8080/PM/Default.aspx && break
	sleep 1
done
curl -s -o /dev/null -f http://127.0.0.1:8080/PM/Default.aspx
echo "http://127.0.0.1:8080/PM/Default.aspx"
