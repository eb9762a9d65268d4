#!/usr/bin/env python3
"""Stand-in for the reCAPTCHA verification service (siteverify) that the forum's post form calls.

Serves GET and POST on the path of the RecaptchaVerifyUrl environment variable, with the parameters secret and response
(query string or form body), and answers as the service does: {"success": true} when the secret is the site's
configured one (appSetting RecaptchaPrivateKey in the site's web.config) and a response token is present, else
{"success": false, "error-codes": [...]}.
"""
import json
import os
import xml.etree.ElementTree as ElementTree
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

WEB_CONFIG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", "002_ObmeMex", "src", "web.config")


def configured_secret():
    for add in ElementTree.parse(WEB_CONFIG).getroot().iter("add"):
        if add.get("key") == "RecaptchaPrivateKey":
            return add.get("value")
    return None


def verify(params):
    secret = params.get("secret", [""])[0]
    token = params.get("response", [""])[0]
    errors = []
    if not secret:
        errors.append("missing-input-secret")
    elif secret != configured_secret():
        errors.append("invalid-input-secret")
    if not token:
        errors.append("missing-input-response")
    return {"success": True} if not errors else {"success": False, "error-codes": errors}


class Handler(BaseHTTPRequestHandler):
    def answer(self, params):
        url = urlparse(self.path)
        if url.path != urlparse(os.environ["RecaptchaVerifyUrl"]).path:
            self.send_error(404)
            return
        data = json.dumps(verify(params)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.answer(parse_qs(urlparse(self.path).query))

    def do_POST(self):
        params = parse_qs(urlparse(self.path).query)
        params.update(parse_qs(self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()))
        self.answer(params)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = urlparse(os.environ["RecaptchaVerifyUrl"]).port
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
