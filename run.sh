#!/usr/bin/env bash
# Builds FieldUpdater and serves its sample site on the SharePoint and Oracle stand-ins (see README.md).
#   bash run.sh start   serves it on http://127.0.0.1:8080/ until stopped
#   bash run.sh test    serves a copy on http://127.0.0.1:8089/ and runs all the tests against it
set -eu
cd "$(dirname "$0")"
root=$PWD

# serve PORT DIR: lays the site out in DIR (outside the tracked files) and serves it on PORT.
serve() {
    local port=$1 site=$2
    rm -rf "$site"
    mkdir -p "$site/App_Data"
    cp stubs/site/*.aspx stubs/site/web.config "$site/"
    cp stubs/site/site.xml "$site/App_Data/"
    sqlite3 "$site/App_Data/oracle.db" < stubs/oracle.sql
    ln -s "$root/src/SharePointRoot/Template/Layouts" "$site/_layouts"
    ln -s "$root/src/SharePointRoot/Template/ControlTemplates" "$site/_controltemplates"
    ln -s "$root/.build/bin" "$site/bin"
    sed -e "s|@PORT@|$port|" -e "s|@FASTCGI_PORT@|$((port + 1000))|" -e "s|@SITE@|$site|" stubs/nginx.conf > "$site/nginx.conf"
    export FIELDUPDATER_SITE=$site/App_Data/site.xml
    fastcgi-mono-server4 --applications=/:"$site" --socket=tcp --address=127.0.0.1 --port=$((port + 1000)) > "$site/mono.log" 2>&1 &
    echo $! > "$site/mono.pid"
    nginx -p "$site" -c "$site/nginx.conf"
    for i in $(seq 60); do
        curl -sf -o /dev/null "http://127.0.0.1:$port/_layouts/GetListData.aspx" && return 0
        sleep 1
    done
    echo "the site did not start: see $site/mono.log" >&2
    return 1
}

stop() {
    nginx -p "$1" -c "$1/nginx.conf" -s stop 2> /dev/null || true
    kill "$(cat "$1/mono.pid")" 2> /dev/null || true
}

dotnet build src -o .build/bin -v q -nologo
case "${1:-}" in
start)
    site=${TMPDIR:-/tmp}/fieldupdater-site
    trap 'stop "$site"' EXIT
    serve 8080 "$site"
    echo "Manage field associations: http://127.0.0.1:8080/_layouts/ManageFieldAssociations.aspx?List={c2a7e9d4-1b3f-4e6a-8d5c-9f0b1a2c3d02}"
    echo "New order:                 http://127.0.0.1:8080/ListForm.aspx?List={c2a7e9d4-1b3f-4e6a-8d5c-9f0b1a2c3d02}"
    echo "Edit order 1:              http://127.0.0.1:8080/ListForm.aspx?List={c2a7e9d4-1b3f-4e6a-8d5c-9f0b1a2c3d02}&ID=1"
    echo "Oracle connection string:  Data Source=$site/App_Data/oracle.db"
    echo "Press Ctrl+C to stop."
    wait
    ;;
test)
    dotnet build tests -o .build/tests -v q -nologo
    [ -d node_modules/playwright-core ] || npm install --no-audit --no-fund
    site=${TMPDIR:-/tmp}/fieldupdater-test-site
    trap 'stop "$site"' EXIT
    serve 8089 "$site"
    export FIELDUPDATER_URL=http://127.0.0.1:8089
    status=0
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
        .build/tests/FieldUpdater.Tests.dll -noshadow | tee "$site/xunit.log" || status=1
    node --test tests/ | tee "$site/node.log" || status=1
    xunit_failed=$(grep -oP 'Failed: \K\d+' "$site/xunit.log")
    passed=$(( $(grep -oP 'Total: \K\d+' "$site/xunit.log") - xunit_failed + $(grep -oP '^# pass \K\d+' "$site/node.log") ))
    failed=$(( xunit_failed + $(grep -oP '^# fail \K\d+' "$site/node.log") ))
    echo "$passed passed, $failed failed"
    exit $status
    ;;
*)
    echo "usage: bash run.sh start|test" >&2
    exit 2
    ;;
esac
