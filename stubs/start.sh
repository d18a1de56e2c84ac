#!/bin/sh
# Starts the stand-in proxy-list site (stubs/proxysite.py) on 127.0.0.1, then the built program
# from the folder run/, whose interface/interface.ini lists the stand-in's xici and kuaidaili
# pages and whose ip/ takes the exports; the site stops when the program closes.
# Usage: stubs/start.sh [PORT]   (after a build; run it under a display, e.g. xvfb-run -a)
cd "$(dirname "$0")/.." || exit 1
PORT=${1:-8765}
python3 stubs/proxysite.py "$PORT" &
SITE=$!
trap 'kill $SITE' EXIT
mkdir -p run/interface run/ip
printf 'http://127.0.0.1:%s/xici/nn/\nhttp://127.0.0.1:%s/kuaidaili/free/inha/\n' "$PORT" "$PORT" > run/interface/interface.ini
cd run && mono ../src/IPExtract/bin/Debug/net48/IPExtract.exe
