#!/bin/bash
# Starts the site on 127.0.0.1:8080; "bash site.sh test" then runs the tests.
set -e
cd "$(dirname "$0")"
APP=$PWD/src/Sys/Ecr_Sale_app
command -v fastcgi-mono-server4 nginx mariadbd >/dev/null ||
  (apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-fastcgi-server4 nginx-light mariadb-server)
service mariadb start >/dev/null
mysql < src/dbo.sql
cp stubs/MainPage.aspx $APP/
dotnet build -c Release -v q --nologo
pkill -f fastcgi-mono-server4 || true
nohup fastcgi-mono-server4 /applications=/:$APP /socket=tcp:127.0.0.1:9000 >/tmp/fastcgi-mono.log 2>&1 &
echo "events {} http { server { listen 127.0.0.1:8080; root $APP; location / { include /etc/nginx/fastcgi_params;
  fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_pass 127.0.0.1:9000; } } }" >/tmp/ecr-nginx.conf
nginx -s stop 2>/dev/null || true
sleep 1
nginx -c /tmp/ecr-nginx.conf 2>/tmp/nginx.log
until curl -s -o /dev/null http://127.0.0.1:8080/MainPage.aspx; do sleep 1; done
echo "Open http://127.0.0.1:8080/MainPage.aspx?Sel=ECR_PosInvoQuery"
if [ "$1" = test ]; then python3 -m pytest -q tests; fi
