#!/usr/bin/env bash
# Installs what is missing, builds, and serves http://127.0.0.1:8080/Default.aspx until stopped.
set -eu
cd "$(dirname "$0")"
if ! dpkg -s mono-devel mono-fastcgi-server4 nginx-light > /dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light
fi
dotnet build src/EasyAmazonEC2
fastcgi-mono-server4 /applications=/:"$PWD/src/EasyAmazonEC2" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf -e stderr &
trap 'kill $(jobs -p) 2> /dev/null' EXIT
trap exit INT TERM
wait
