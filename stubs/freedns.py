#!/usr/bin/env python3
# Stand-in for the FreeDNS API, which can't be had here.
# Usage: freedns.py PORT USER:PASSWORD:HOST[,HOST...] ...
import hashlib
import http.server
import sys
import urllib.parse

accounts = {}
for account in sys.argv[2:]:
    user, password, hosts = account.split(":", 2)
    accounts[hashlib.sha1((user + "|" + password).encode()).hexdigest()] = hosts.split(",")


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        query = urllib.parse.parse_qs(urllib.parse.urlparse(self.path).query)
        hosts = accounts.get(query.get("sha", [""])[0].lower())
        items = "".join("<item><host>" + host + "</host></item>" for host in hosts or [])
        self.send_response(200)
        self.end_headers()
        self.wfile.write(("<xml>" + items + "</xml>" if hosts else "ERROR: Could not authenticate.").encode())


server = http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
print(server.server_port, flush=True)
server.serve_forever()
