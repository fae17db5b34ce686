#!/usr/bin/env python3
"""
Stand-in for the SharePoint web folder that the SharePoint destination (007, SharePointAction.dll)
uploads to. It is a small HTTP server on 127.0.0.1 that keeps the web folder as a folder on disk:
  HEAD  <path>  200 with Content-Length for an existing file, 404 otherwise
  GET   <path>  200 (with the file's bytes) for an existing file or folder, 404 otherwise
  POST  <path>  makes the folder (and its parents), 201; 405 when it already exists
  PUT   <path>  writes the request body to the file, 201; 409 when its folder is missing
  DELETE <path> removes the file, 204
With --user and --password every request needs HTTP Basic authentication (a 401 with a Basic
challenge otherwise, which HttpWebRequest answers with its NetworkCredential; a credential with a
Domain is sent as DOMAIN\\user).

Start: python3 stubs/sharepoint_server.py --port 8090 --root /tmp/sharepoint --user scan --password secret
The destination's TargetUri is then http://127.0.0.1:8090/<folder>/ .
"""
import argparse
import base64
import os
import shutil
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    root = "."
    credentials = None

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.command, fmt % args))

    def local_path(self):
        """Maps the URL path into the root folder; None when it would leave it."""
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        full = os.path.realpath(os.path.join(self.root, path.lstrip("/")))
        if full != self.root and not full.startswith(self.root + os.sep):
            return None
        return full

    def drain(self):
        length = int(self.headers.get("Content-Length") or 0)
        data = b""
        while len(data) < length:
            chunk = self.rfile.read(length - len(data))
            if not chunk:
                break
            data += chunk
        return data

    def answer(self, status, body=b"", length=None, extra=None):
        self.send_response(status)
        for name, value in (extra or {}).items():
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body) if length is None else length))
        self.end_headers()
        if body and self.command != "HEAD":
            self.wfile.write(body)

    def authorized(self):
        if self.credentials is None:
            return True
        header = self.headers.get("Authorization") or ""
        if header.startswith("Basic "):
            try:
                if base64.b64decode(header[6:]).decode("utf-8") == self.credentials:
                    return True
            except ValueError:
                pass
        return False

    def handle_expect_100(self):
        # Refuse before the body is sent when the request carries no valid credentials, and say that
        # the connection closes, so that the client sends its authenticated retry on a new one.
        if not self.authorized():
            self.answer(401, extra={"WWW-Authenticate": 'Basic realm="sharepoint"', "Connection": "close"})
            self.close_connection = True
            return False
        return super().handle_expect_100()

    def handle_one(self, action):
        body = self.drain() if self.command in ("PUT", "POST") else b""
        if not self.authorized():
            self.answer(401, extra={"WWW-Authenticate": 'Basic realm="sharepoint"'})
            return
        path = self.local_path()
        if path is None:
            self.answer(403)
            return
        action(path, body)

    def do_HEAD(self):
        def head(path, body):
            if os.path.isfile(path):
                self.answer(200, length=os.path.getsize(path))
            else:
                self.answer(404)
        self.handle_one(head)

    def do_GET(self):
        def get(path, body):
            if os.path.isfile(path):
                with open(path, "rb") as f:
                    self.answer(200, f.read())
            elif os.path.isdir(path):
                self.answer(200)
            else:
                self.answer(404)
        self.handle_one(get)

    def do_POST(self):
        def post(path, body):
            if os.path.exists(path):
                self.answer(405)
                return
            os.makedirs(path)
            self.answer(201)
        self.handle_one(post)

    def do_PUT(self):
        def put(path, body):
            if not os.path.isdir(os.path.dirname(path)):
                self.answer(409)
                return
            with open(path, "wb") as f:
                f.write(body)
            self.answer(201)
        self.handle_one(put)

    def do_DELETE(self):
        def delete(path, body):
            if os.path.isfile(path):
                os.remove(path)
            elif os.path.isdir(path) and path != self.root:
                shutil.rmtree(path)
            else:
                self.answer(404)
                return
            self.answer(204)
        self.handle_one(delete)


def main():
    parser = argparse.ArgumentParser(description="SharePoint web folder stand-in")
    parser.add_argument("--port", type=int, default=8090)
    parser.add_argument("--root", required=True, help="folder that holds the web folder's files")
    parser.add_argument("--user", help="user name required by Basic authentication")
    parser.add_argument("--password", default="", help="password required by Basic authentication")
    args = parser.parse_args()
    os.makedirs(args.root, exist_ok=True)
    Handler.root = os.path.realpath(args.root)
    Handler.credentials = None if args.user is None else args.user + ":" + args.password
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
