#!/usr/bin/env python3
"""Stand-in for the upgrade server, which is not part of this project.

GET /checkversion checks the token (MD5 of the query before "token=" plus "salt=" and the salt
that ObteRix's Program.cs uses), compares currentVersion with the version of its own package and
answers the JSON that RHttpResponse reads: Code 0 with DownloadUrl and Size when the package is
newer, another Code with a Message otherwise. GET /<package file name> serves the package.
Each request is logged on stderr.

    python3 stubs/upgrade_server.py PACKAGE.zip VERSION [PORT]   (PORT defaults to 55555)
"""
import hashlib
import http.server
import json
import os
import sys
import urllib.parse

SALT = "SALT_PLACEHOLDER"


def version(text):
    return tuple(int(part) for part in text.split("."))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path, _, query = self.path.partition("?")
        name = os.path.basename(package)
        if path == "/" + name:
            with open(package, "rb") as f:
                self.answer(f.read(), "application/zip")
            return
        if path != "/checkversion":
            self.send_error(404)
            return
        signed, _, token = urllib.parse.unquote(query).rpartition("token=")
        params = dict(urllib.parse.parse_qsl(signed))
        expected = hashlib.md5((signed + "salt=" + SALT).encode("utf-8")).hexdigest()
        try:
            newer = version(params.get("currentVersion", "")) < version(package_version)
        except ValueError:
            newer = None
        if token.lower() != expected:
            reply = {"Code": 2, "Message": "token error"}
        elif newer is None:
            reply = {"Code": 3, "Message": "bad currentVersion"}
        elif newer:
            host, port = self.server.server_address
            reply = {"Code": 0, "Message": "new version " + package_version,
                     "DownloadUrl": "http://%s:%d/%s" % (host, port, name), "Size": os.path.getsize(package)}
        else:
            reply = {"Code": 1, "Message": "already the newest version"}
        self.answer(json.dumps(reply).encode("utf-8"), "application/json")

    def answer(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    package, package_version = os.path.abspath(sys.argv[1]), sys.argv[2]
    server = http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[3]) if len(sys.argv) > 3 else 55555), Handler)
    print("listening on 127.0.0.1:%d" % server.server_address[1], file=sys.stderr, flush=True)
    server.serve_forever()
