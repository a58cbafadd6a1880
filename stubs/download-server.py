#!/usr/bin/env python3
"""Stand-in for the products' https download server, which cannot be reached here.
Usage: python3 stubs/download-server.py DIR PORT [nolength]
Binds 127.0.0.1 only and answers as an HTTP proxy: a CONNECT opens TLS with DIR/cert.pem and DIR/key.pem
(make-packages.sh makes them), and a GET inside it gets DIR/<URL path> with its Content-Length (none with nolength),
404 where there is no such file or the GET did not come over TLS.
So http_proxy=http://127.0.0.1:PORT points the forms' fixed https download address at it."""
import http.server
import os
import posixpath
import shutil
import ssl
import sys
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
	def do_CONNECT(self):
		self.send_response(200)
		self.end_headers()
		self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
		self.rfile = self.connection.makefile('rb')
		self.wfile = self.connection.makefile('wb')
		self.close_connection = False

	def do_GET(self):
		path = posixpath.normpath(urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)).lstrip('/')
		file = os.path.join(self.server.root, path)
		if not isinstance(self.connection, ssl.SSLSocket) or not os.path.isfile(file):
			self.send_error(404)
			return
		with open(file, 'rb') as source:
			self.send_response(200)
			self.send_header('Content-Type', 'application/zip')
			if not self.server.nolength:
				self.send_header('Content-Length', str(os.fstat(source.fileno()).st_size))
			self.end_headers()
			shutil.copyfileobj(source, self.wfile)


if __name__ == '__main__':
	server = http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2])), Handler)
	server.root = os.path.abspath(sys.argv[1])
	server.nolength = sys.argv[3:] == ['nolength']
	server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
	server.tls.load_cert_chain(os.path.join(server.root, 'cert.pem'), os.path.join(server.root, 'key.pem'))
	print(f'serving {server.root} on 127.0.0.1:{sys.argv[2]}', flush=True)
	server.serve_forever()
