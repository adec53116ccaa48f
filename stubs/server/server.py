#!/usr/bin/env python3
"""Stand-in for the program's outside servers (time, resources, licence, mail), on 127.0.0.1.

Start: python3 stubs/server/server.py [--port 8765] [--files stubs/server/files] [--mail stubs/server/mail]
(the folders are made at start; SIGTERM or Ctrl+C stops it). URLs, with base http://127.0.0.1:<port>:
  GET|HEAD /time                   time server: 200; every answer carries the standard Date header
  GET|HEAD /resources/<name>       resource server: the file <files>/<name>, 404 when there is none
  <any method> /licence/...        licence server: every licence, key and token request refused, 403 + JSON error
  POST /mail/send                  mail service: a Microsoft Graph sendMail body; also POST /mail/users/<id>/sendMail
                                   and /mail/me/sendMail (Graph SDK with base URL http://127.0.0.1:<port>/mail).
                                   Stored as <mail>/<time>-<id>/message.json plus each attachment decoded; 202.
Anything else: 404.
"""
import argparse, base64, json, os, re, signal, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
MAIL_PATH = re.compile(r"^/mail/(send|users/[^/]+/sendMail|me/sendMail)$", re.IGNORECASE)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status, body=b"", ctype="application/json", headers=()):
        self.send_response(status)  # adds the Date header
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def read_body(self):
        if "chunked" in self.headers.get("Transfer-Encoding", "").lower():
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                if size == 0:
                    while self.rfile.readline() not in (b"\r\n", b"\n", b""):
                        pass
                    return data
                data += self.rfile.read(size + 2)[:size]
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def handle_any(self):
        body = self.read_body()
        path = unquote(urlsplit(self.path).path)
        if path.startswith("/licence/") or path == "/licence":
            error = {"error": "access_denied", "error_description": "The licence server refuses every request."}
            return self.answer(403, json.dumps(error).encode())
        if path == "/time" and self.command in ("GET", "HEAD"):
            return self.answer(200, self.date_time_string().encode(), "text/plain")
        if path.startswith("/resources/") and self.command in ("GET", "HEAD"):
            return self.resource(path[len("/resources/"):])
        if MAIL_PATH.match(path) and self.command == "POST":
            return self.mail(body)
        self.answer(404, b'{"error": "not_found"}')

    def resource(self, name):
        root = os.path.realpath(self.server.files)
        file = os.path.realpath(os.path.join(root, name))
        if not file.startswith(root + os.sep) or not os.path.isfile(file):
            return self.answer(404, b'{"error": "not_found"}')
        with open(file, "rb") as f:
            self.answer(200, f.read(), "application/octet-stream")

    def mail(self, body):
        try:
            request = json.loads(body)
            # Graph action parameters are case-insensitive; the Graph SDK writes "Message".
            message = next(v for k, v in request.items() if k.lower() == "message")
            attachments = message.get("attachments") or []
            files = [(os.path.basename(a["name"]) or "attachment", base64.b64decode(a["contentBytes"])) for a in attachments]
        except (ValueError, KeyError, TypeError, AttributeError, StopIteration) as e:
            return self.answer(400, json.dumps({"error": "bad_request", "error_description": str(e)}).encode())
        folder = os.path.join(self.server.mail, time.strftime("%Y%m%d-%H%M%S-") + uuid.uuid4().hex[:8])
        os.makedirs(folder)
        with open(os.path.join(folder, "message.json"), "w", encoding="utf-8") as f:
            json.dump(request, f, indent=2)
        for name, data in files:
            with open(os.path.join(folder, name), "wb") as f:
                f.write(data)
        self.answer(202)

    do_GET = do_HEAD = do_POST = do_PUT = do_PATCH = do_DELETE = do_OPTIONS = handle_any


def main():
    parser = argparse.ArgumentParser(description="Stand-in time, resource, licence and mail server")
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--files", default=os.path.join(HERE, "files"))
    parser.add_argument("--mail", default=os.path.join(HERE, "mail"))
    args = parser.parse_args()
    os.makedirs(args.files, exist_ok=True)
    os.makedirs(args.mail, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.files, server.mail = args.files, args.mail
    signal.signal(signal.SIGTERM, signal.default_int_handler)  # stop like Ctrl+C
    print(f"stand-in server on http://127.0.0.1:{args.port} (files {args.files}, mail {args.mail})", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    server.server_close()


if __name__ == "__main__":
    main()
