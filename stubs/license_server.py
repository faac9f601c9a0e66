#!/usr/bin/env python3
"""Stand-in for the licence server that a DraneVo licence key names, which can't be had here.

It answers GET /api/billing/license/validate?key=...&user=... for every key with a refusal:
"valid": false and code 99 (ServerValidationInvalid). It never validates a key. Other paths: 404.

Start: python3 stubs/license_server.py PORT
A key whose first part is http://localhost:PORT reaches it.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if urlparse(self.path).path != "/api/billing/license/validate":
            self.send_error(404)
            return
        body = json.dumps({"result": {"valid": False, "code": 99}}).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
