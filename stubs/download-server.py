#!/usr/bin/env python3
"""Stand-in for the products' download server, which cannot be reached here.
Usage: python3 stubs/download-server.py DIR PORT
Binds 127.0.0.1 only and serves DIR/<URL path> with its Content-Length, 404 where there is no such file.
It answers a direct request and one sent to it as an HTTP proxy (the request line holds the whole URL),
so http_proxy=http://127.0.0.1:PORT points the forms' fixed download address at it."""
import http.server
import os
import posixpath
import shutil
import sys
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
	def do_GET(self):
		path = posixpath.normpath(urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)).lstrip('/')
		file = os.path.join(self.server.root, path)
		if not os.path.isfile(file):
			self.send_error(404)
			return
		with open(file, 'rb') as source:
			self.send_response(200)
			self.send_header('Content-Type', 'application/zip')
			self.send_header('Content-Length', str(os.fstat(source.fileno()).st_size))
			self.end_headers()
			shutil.copyfileobj(source, self.wfile)


if __name__ == '__main__':
	server = http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2])), Handler)
	server.root = os.path.abspath(sys.argv[1])
	print(f'serving {server.root} on 127.0.0.1:{sys.argv[2]}', flush=True)
	server.serve_forever()
