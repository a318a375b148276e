#!/bin/sh
# Starts the example: builds, lays out the site, starts the Find service stand-in, fastcgi-mono-server4 and nginx on the
# loopback ports that site/web.config names, and prints the site's URL. example/stop.sh stops them.
set -e
EXAMPLE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$EXAMPLE")
SITE=$EXAMPLE/site
RUN=$EXAMPLE/run
setting() { sed -n "s/.*key=\"$1\" value=\"\([0-9]*\)\".*/\1/p" "$SITE/web.config"; }
FIND_PORT=$(sed -n 's/.*serviceUrl="http:\/\/127.0.0.1:\([0-9]*\)\/".*/\1/p' "$SITE/web.config")
HTTP_PORT=$(setting example:httpPort)
FASTCGI_PORT=$(setting example:fastcgiPort)
if [ -e "$RUN/find.pid" ]; then echo "already running; stop it with $EXAMPLE/stop.sh" >&2; exit 1; fi

(cd "$ROOT" && dotnet build)
mkdir -p "$SITE/bin" "$SITE/EPiServerFind" "$RUN/temp"
cp -r "$ROOT"/src/bin/Debug/net48/* "$SITE/bin/"
cp "$ROOT/src/Web/EPiServerFindAdmin.aspx" "$ROOT"/src/Web/EPiServerFind/*.as[ph]x "$SITE/EPiServerFind/"
rm -f "$SITE"/App_Data/example.sqlite*

cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
daemon off;
events {}
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/temp/body;
    fastcgi_temp_path $RUN/temp/fastcgi;
    proxy_temp_path $RUN/temp/proxy;
    uwsgi_temp_path $RUN/temp/uwsgi;
    scgi_temp_path $RUN/temp/scgi;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $SITE;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF

mono "$ROOT/stubs/FindService/bin/Debug/net48/FindService.exe" "$FIND_PORT" > "$RUN/find.log" 2>&1 &
echo $! > "$RUN/find.pid"
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN" -c "$RUN/nginx.conf" -e "$RUN/nginx-error.log" > "$RUN/nginx.log" 2>&1 &
sleep 1
echo "Site: http://127.0.0.1:$HTTP_PORT/EPiServerFind/EPiServerFindAdmin.aspx"
echo "      http://127.0.0.1:$HTTP_PORT/EPiServerFind/CrawlExternalSite.aspx"
echo "Find service stand-in: http://127.0.0.1:$FIND_PORT/"
