"""Stand-in for the update server: serves the files of a folder over HTTP on 127.0.0.1,
also to requests sent through it as a proxy (an absolute URL in the request line).
Usage: python3 update_server.py PORT FOLDER"""
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


handler = functools.partial(Handler, directory=sys.argv[2])
http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), handler).serve_forever()
