#!/usr/bin/env python3
"""Stand-in of the internet, as a web proxy on 127.0.0.1: "/generate_204" answers 204 and any
other address a short page naming it. HTTPS (CONNECT) is answered here too, with a certificate for
the host signed by the stand-in CA in the state folder. With --auth user:password the proxy asks
for those credentials (407) before it answers.
Usage: proxy.py PORT STATE_FOLDER [--auth user:password]"""
import base64
import http.server
import os
import socketserver
import ssl
import subprocess
import sys
import threading

PORT, STATE = int(sys.argv[1]), sys.argv[2]
AUTH = sys.argv[4] if len(sys.argv) > 4 and sys.argv[3] == "--auth" else None
lock = threading.Lock()


def certificate(host):
    """The host's certificate and key, made and signed by the stand-in CA on first use."""
    cert, key = os.path.join(STATE, host + ".pem"), os.path.join(STATE, host + ".key")
    with lock:
        if not os.path.exists(cert):
            ca = os.path.join(STATE, "ca")
            subprocess.run(["openssl", "req", "-new", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", cert + ".csr", "-subj", "/CN=" + host], check=True, capture_output=True)
            with open(cert + ".ext", "w") as ext:
                ext.write("subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n" % host)
            subprocess.run(["openssl", "x509", "-req", "-in", cert + ".csr", "-CA", ca + ".pem", "-CAkey", ca + ".key", "-CAcreateserial", "-days", "30", "-sha256", "-extfile", cert + ".ext", "-out", cert], check=True, capture_output=True)
    return cert, key


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def authorized(self):
        if AUTH is None or self.headers.get("Proxy-Authorization", "") == "Basic " + base64.b64encode(AUTH.encode()).decode():
            return True
        self.send_response(407)
        self.send_header("Proxy-Authenticate", 'Basic realm="stand-in"')
        self.send_header("Content-Length", "0")
        self.end_headers()
        return False

    def do_GET(self):
        if not getattr(self, "tunnelled", False) and not self.authorized():
            return
        if self.path.split("?")[0].endswith("/generate_204"):
            self.send_response(204)
            self.send_header("Content-Length", "0")
            self.end_headers()
            return
        body = ("Stand-in internet: %s\n" % self.path).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_CONNECT(self):
        if not self.authorized():
            return
        cert, key = certificate(self.path.split(":")[0])
        self.send_response(200, "Connection established")
        self.end_headers()
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
        tunnel = context.wrap_socket(self.connection, server_side=True)
        Tunnel(tunnel, self.client_address, self.server)
        self.close_connection = True

    def log_message(self, format, *args):
        with open(os.path.join(STATE, "proxy.log"), "a") as log:
            log.write("%s %s\n" % (self.headers.get("Proxy-Authorization", "-") if self.headers else "-", format % args))


class Tunnel(Handler):
    tunnelled = True


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True


Server(("127.0.0.1", PORT), Handler).serve_forever()
