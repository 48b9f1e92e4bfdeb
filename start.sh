#!/bin/bash
# Builds X.FCKeditor and serves src/FCKeditorLite on http://127.0.0.1:PORT/ (default 8080):
# fastcgi-mono-server4 runs the site behind nginx. Ctrl-C or a signal stops both.
set -e
port=${1:-8080}
root=$(cd "$(dirname "$0")" && pwd)
site=$root/src/FCKeditorLite
dotnet build "$root/src/X.FCKeditor/X.FCKeditor.csproj" -nologo -v q
mkdir -p "$site/FCK_UserFiles/File" "$site/FCK_UserFiles/Image" "$site/FCK_UserFiles/Flash"
# the config scripts that the control writes carry its signed file manager settings: written anew each start
find "$site" -name '*.aspx.*.js' -delete
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
user $(id -un);
pid $run/nginx.pid;
events {}
http {
	include /etc/nginx/mime.types;
	access_log off;
	# Mono sends text/html without the charset that ASP.NET on IIS adds
	charset utf-8;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	server {
		listen 127.0.0.1:$port;
		root $site;
		location /FCKeditor/editor/ {
			alias $root/stubs/;
			rewrite fckeditor.original.html\$ /FCKeditor/editor/fckeditor.html;
		}
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_index Default.aspx;
			fastcgi_pass unix:$run/mono.sock;
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=unix /filename="$run/mono.sock" &
mono=$!
nginx -p "$run" -c "$run/nginx.conf" -e stderr -g 'daemon off;' &
web=$!
trap 'kill $mono $web 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
echo "X.FCKeditor: http://127.0.0.1:$port/Default.aspx"
wait -n
