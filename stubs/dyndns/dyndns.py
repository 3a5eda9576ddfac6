#!/usr/bin/env python3
# Stand-in for the maker's dynamic DNS and external-address service on machines without it: a small
# HTTP server on 127.0.0.1 (and ::1, same port). A GET whose path ends in /update, with hostname= and
# myip= and HTTP basic authentication, points that domain at the address when the account is the one
# the server was started with (else 401 badauth); any other GET answers the caller's address.
# Every request is logged as one line (file given with --log, else stdout) so tests can check it.
# Usage: dyndns.py --login NAME --password SECRET [--port N] [--log FILE]; prints "port N" when ready.
import argparse
import base64
import socket
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class Server6(ThreadingHTTPServer):
    address_family = socket.AF_INET6


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--login", required=True)
    parser.add_argument("--password", required=True)
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--log")
    args = parser.parse_args()

    log = open(args.log, "a", buffering=1) if args.log else sys.stdout
    lock = threading.Lock()
    domains = {}

    def write(line):
        with lock:
            log.write(line + "\n")
            log.flush()

    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            url = urlsplit(self.path)
            caller = self.client_address[0]
            if url.path.rstrip("/").endswith("/update"):
                query = parse_qs(url.query)
                hostname = query.get("hostname", [""])[0]
                ip = query.get("myip", [caller])[0]
                user, _, password = base64.b64decode(
                    self.headers.get("Authorization", "Basic ")[6:]).decode("utf-8").partition(":")
                with lock:
                    if (user, password) != (args.login, args.password):
                        status, body = 401, "badauth"
                    elif domains.get(hostname) == ip:
                        status, body = 200, "nochg " + ip
                    else:
                        domains[hostname] = ip
                        status, body = 200, "good " + ip
                write("update user=%s hostname=%s myip=%s %s" % (user, hostname, ip, body.split()[0]))
            else:
                status, body = 200, caller
                write("ip " + caller)
            data = body.encode("utf-8")
            self.send_response(status)
            self.send_header("Content-Type", "text/plain")
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def log_message(self, format, *args):
            pass

    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    port = server.server_address[1]
    try:
        server6 = Server6(("::1", port), Handler)
        threading.Thread(target=server6.serve_forever, daemon=True).start()
    except OSError:
        pass  # no IPv6 loopback on this machine
    print("port %d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
