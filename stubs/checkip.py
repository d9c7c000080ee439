#!/usr/bin/env python3
# Stand-in for http://checkip.dyndns.org/ (not reachable here), which GetPublicIP reads through the
# setting Data:CheckIP:Url. Answers every GET as dyndns does: "Current IP Address: <caller's address>".
# Usage: python3 stubs/checkip.py [port]   (default 5001, on 127.0.0.1)
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class CheckIp(BaseHTTPRequestHandler):
    def do_GET(self):
        body = ("<html><head><title>Current IP Check</title></head><body>Current IP Address: %s</body></html>"
                % self.client_address[0]).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5001), CheckIp).serve_forever()
