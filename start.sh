#!/usr/bin/env bash
# Builds the site and serves src/ on http://127.0.0.1:8080/: the notice service stand-in on
# 127.0.0.1:8081, fastcgi-mono-server4 on 127.0.0.1:9000 and nginx in front. Ctrl-C stops all three.
set -e
cd "$(dirname "$0")"
dotnet build src
dotnet build stubs/NoticeService
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono stubs/NoticeService/bin/Debug/net48/NoticeService.exe 8081 &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
wait
