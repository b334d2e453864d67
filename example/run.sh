#!/usr/bin/env bash
# Lays the built product out as SharePoint deploys it (bin, /_vti_bin/jalneraNav, /_layouts/15/jalneraNav,
# /_controltemplates/15/jalneraNav, under every web of the farm) and serves it with mono-fastcgi-server4
# behind nginx on http://127.0.0.1:8480/. Needs `dotnet build jalnera.slnx` first.
# Usage: example/run.sh [folder]   (default example/site); stop with: kill $(cat <folder>/pids)
# FARM and PORT choose another farm file and port (default example/farm.xml on 8480; fastcgi on PORT+1000).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
site=$(mkdir -p "${1:-$here/site}" && cd "${1:-$here/site}" && pwd)
src=$top/002_selveLixWeb/src
farm=${FARM:-$here/farm.xml}
port=${PORT:-8480}

[ -f "$site/pids" ] && kill $(cat "$site/pids") 2>/dev/null || true
rm -rf "${site:?}"/* && mkdir -p "$site/bin" "$site/_vti_bin/jalneraNav" "$site/_layouts/15/jalneraNav" "$site/_controltemplates/15/jalneraNav" "$site/logs"
cp "$top"/002_selveLixWeb/bin/Debug/*.dll "$here"/ExampleSiteEnumerator/bin/Debug/ExampleSiteEnumerator.dll "$site/bin/"
cp -r "$src"/ISAPI/jalneraNav/. "$site/_vti_bin/jalneraNav/"
cp -r "$src"/TEMPLATE/LAYOUTS/jalneraNav/. "$site/_layouts/15/jalneraNav/"
cp -r "$src"/TEMPLATE/CONTROLTEMPLATES/jalneraNav/. "$site/_controltemplates/15/jalneraNav/"
cp "$here/web.config" "$here/default.aspx" "$site/"
cp "$farm" "$site/farm.xml"
mkdir -p "$site/_layouts/15/images" "$site/_layouts/15/jalneraNav/css/ui-lightness" "$site/_layouts/15/jalneraNav/themes"
cp -r "$src"/TEMPLATE/IMAGES/. "$site/_layouts/15/images/"
# the client libraries from npm, at the urls the web part names
npm=$top/002_selveLixWeb/node_modules
cp "$npm/jquery/dist/jquery.min.js" "$site/_layouts/15/jalneraNav/jquery-1.7.1.min.js"
cp "$npm/jquery-ui/dist/jquery-ui.min.js" "$site/_layouts/15/jalneraNav/jquery-ui-1.8.10.custom.min.js"
cp "$npm/jquery-ui/dist/themes/ui-lightness/jquery-ui.min.css" "$site/_layouts/15/jalneraNav/css/ui-lightness/jquery-ui-1.8.17.custom.css"
cp -r "$npm/jquery-ui/dist/themes/ui-lightness/images" "$site/_layouts/15/jalneraNav/css/ui-lightness/"
cp "$npm/jstree/dist/jstree.min.js" "$site/_layouts/15/jalneraNav/jquery.jstree.js"
cp -r "$npm/jstree/dist/themes/default" "$site/_layouts/15/jalneraNav/themes/"

# SharePoint serves its system folders and a page below every web: link them there
python3 - "$site" "$farm" <<'PY'
import os, sys, xml.etree.ElementTree as ET
site, farm = sys.argv[1], sys.argv[2]
def webs(e, path):
    for w in e.findall('Web'):
        p = path if w is e.find('Web') and e.tag == 'Site' else path.rstrip('/') + '/' + w.get('Url', '')
        yield p
        yield from webs(w, p)
for s in ET.parse(farm).getroot().iter('Site'):
    for p in webs(s, s.get('Url')):
        if p.strip('/') == '': continue
        d = os.path.join(site, p.strip('/'))
        os.makedirs(d, exist_ok=True)
        for f in ('_vti_bin', '_layouts', '_controltemplates', 'default.aspx'):
            os.symlink(os.path.join(site, f), os.path.join(d, f))
PY

cat > "$site/nginx.conf" <<NGINX
worker_processes 1;
pid $site/nginx.pid;
error_log $site/logs/nginx-error.log;
events { worker_connections 64; }
http {
  include /etc/nginx/mime.types;
  access_log $site/logs/nginx-access.log;
  client_body_temp_path $site/logs; fastcgi_temp_path $site/logs; proxy_temp_path $site/logs; uwsgi_temp_path $site/logs; scgi_temp_path $site/logs;
  server {
    listen 127.0.0.1:$port;
    server_name 127.0.0.1 localhost;
    absolute_redirect off;
    root $site;
    # SharePoint's own images and style sheets are not part of this product: the host has blank ones
    location ~* ^(/.*)?/_layouts/15/images/ { try_files \$uri /_layouts/15/images/jalneraNav/loader7.gif; }
    location ~* ^(/.*)?/_layouts/15/1033/styles/ { default_type text/css; return 200 ""; }
    location ~* \.(js|css|png|gif|jpg)\$ { try_files \$uri =404; }
    location / {
      # a web's folder without its slash: redirected here, as Mono's own redirect loses the port
      if (-d \$request_filename) { rewrite [^/]\$ \$uri/ permanent; }
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SERVER_NAME \$host;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$((port + 1000));
    }
  }
}
NGINX

cd "$site"
SHAREPOINT_FARM_FILE="$site/farm.xml" fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1000)) > "$site/logs/fastcgi.log" 2>&1 &
echo $! > "$site/pids"
nginx -c "$site/nginx.conf"
sleep 1
cat "$site/nginx.pid" >> "$site/pids"
echo "http://127.0.0.1:$port/"
