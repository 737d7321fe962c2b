#!/usr/bin/env python3
"""Stand-in for the download server downloads.example. Reached through http_proxy, it answers
any request, the proxy form included, with the file of the same name from the folder it is given.
Usage: server.py PORT FOLDER"""
import functools, http.server, os, sys, urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return os.path.join(self.directory, os.path.basename(urllib.parse.urlsplit(path).path))


http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])),
                                functools.partial(Handler, directory=sys.argv[2])).serve_forever()
