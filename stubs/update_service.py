"""Stand-in for the Power Cast update service, which can't be had here.

Serves the files of a folder on 127.0.0.1 by the path of the requested URL, so that a client
whose http_proxy points here gets FOLDER/powercastservice/version.txt for
http://updates.example:3330/powercastservice/version.txt. CONNECT (HTTPS) is refused.

Usage: python3 stubs/update_service.py FOLDER [PORT]   (PORT defaults to 3330)
"""
import os
import sys
from functools import partial
from http.server import HTTPServer, SimpleHTTPRequestHandler
from urllib.parse import urlsplit


class Handler(SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urlsplit(path).path)


if __name__ == "__main__":
    folder = sys.argv[1]
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 3330
    server = HTTPServer(("127.0.0.1", port), partial(Handler, directory=os.path.abspath(folder)))
    print(f"Serving {folder} on 127.0.0.1:{port}", flush=True)
    server.serve_forever()
