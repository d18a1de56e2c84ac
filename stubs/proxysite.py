#!/usr/bin/env python3
# Stand-in for the two proxy-list sites that FrmMain parses (a xici page and a kuaidaili page),
# which can't be reached from here. It serves the proxies of a data file (ip, port, location,
# anonymity, type, verify time; one proxy a line) on 127.0.0.1 as HTML in each site's layout,
# built anew on each request. Usage: proxysite.py PORT [DATAFILE]
import csv, html, os, sys
from http.server import HTTPServer, BaseHTTPRequestHandler

DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "proxies.csv")


def cells(values):
    return "".join("<td>%s</td>" % html.escape(v) for v in values)


def xici(rows):
    # ip td[3], port td[4], location td[5] (padded), anonymity td[6], type td[7], verify time td[10]
    out = ['<table id="ip_list"><tr><th></th><th>国家</th><th>IP地址</th><th>端口</th><th>位置</th>'
           '<th>是否匿名</th><th>类型</th><th>速度</th><th>连接时间</th><th>验证时间</th></tr>']
    for i, (ip, port, location, anonymity, kind, verified) in enumerate(rows):
        out.append('<tr class="%s">%s</tr>' % ("odd" if i % 2 == 0 else "",
                   cells(["", "Cn", ip, port, " %s " % location, anonymity, kind, "1秒", "1秒", verified])))
    return "".join(out) + "</table>"


def kuaidaili(rows):
    # ip td[1], port td[2], anonymity td[3], type td[4], location td[6], verify time td[8]
    out = ["<table><thead><tr><th>IP</th><th>PORT</th><th>匿名度</th><th>类型</th><th>get/post支持</th>"
           "<th>位置</th><th>响应速度</th><th>最后验证时间</th></tr></thead><tbody>"]
    for ip, port, location, anonymity, kind, verified in rows:
        out.append("<tr>%s</tr>" % cells([ip, port, anonymity, kind, "GET, POST", location, "1秒", verified]))
    return "".join(out) + "</tbody></table>"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        with open(DATA, encoding="utf-8") as f:
            rows = [r for r in csv.reader(f) if r]
        if "xici" in self.path:
            body = xici(rows)
        elif "kuaidaili" in self.path:
            body = kuaidaili(rows)
        else:
            self.send_error(404)
            return
        data = ("<html><head><meta charset=\"utf-8\"></head><body>%s</body></html>" % body).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
