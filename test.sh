#!/usr/bin/env bash
# The test command: builds, serves the site with start.sh in the background, and runs the tests against it.
set -eu
cd "$(dirname "$0")"
dotnet build tests/EasyAmazonEC2.Tests
./start.sh &
trap 'kill $!' EXIT
# start.sh may first have to install the host
until curl -sf http://127.0.0.1:8080/Default.aspx > /dev/null; do
  kill -0 $!
  sleep 1
done
dotnet test --no-build tests/EasyAmazonEC2.Tests
