#!/usr/bin/env python3
"""Stand-in for the studio's web server: serves src/ballsorber_settings.json on 127.0.0.1.
The game reaches it as an HTTP proxy: http_proxy=http://127.0.0.1:PORT.
Usage: python3 stubs/settings_server.py [PORT]   (default 8080)"""
import http.server, pathlib, sys

SETTINGS = pathlib.Path(__file__).resolve().parent.parent / "src" / "ballsorber_settings.json"


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        # Through a proxy the path is the whole URL: http://studio.example/ballsorber_settings.json
        if self.path.split("?")[0].endswith("/" + SETTINGS.name):
            body = SETTINGS.read_bytes()
            self.send_response(200)
            self.send_header("Content-Type", "application/json")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)
        else:
            self.send_error(404)


port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
