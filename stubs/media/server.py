#!/usr/bin/env python3
"""Stand-in for the media server behind the site's SOAP client (002_ObmeMex/src/VPMedia/Reference.cs).

Serves on the port of the VpMediaServiceUrl environment variable:
- POST / with a SOAP 1.1 envelope: UploadImageToContentFolder(siteCode, contentTypeId, contentId, fileName,
  fileContent) stores the image under {siteCode}/{contentTypeId}/{contentId}/{fileName};
  GetContentImageList(siteCode, contentTypeId, contentId, mediaUrl) lists that folder's images, by name, as
  URLs under mediaUrl (this server's URL when empty). The Authentication header's Token must equal web.config's
  MediaSiteAuthToken, else a SOAP fault.
- GET /{siteCode}/{contentTypeId}/{contentId}/{fileName}: the stored image.
Files are kept under $RUN/media (the run folder of ./start).
"""
import base64
import mimetypes
import os
import re
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import quote, unquote, urlparse
from xml.sax.saxutils import escape

NS = "http://dorriria.com/VerticalPlatform/Media/Services/"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
ROOT = os.path.join(os.environ.get("RUN", "/tmp"), "media")
WEB_CONFIG = os.path.join(os.path.dirname(os.path.abspath(__file__)), "../../002_ObmeMex/src/web.config")
SERVER_URL = os.environ["VpMediaServiceUrl"]


def token():
    for add in ET.parse(WEB_CONFIG).getroot().iter("add"):
        if add.get("key") == "MediaSiteAuthToken":
            return add.get("value")
    return None


def folder(site_code, content_type_id, content_id):
    parts = [site_code, content_type_id, content_id]
    if not all(re.fullmatch(r"[\w-]+", p or "") for p in parts):
        raise ValueError("invalid folder")
    return os.path.join(ROOT, *parts)


def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s</soap:Body></soap:Envelope>'
            % (SOAP, body)).encode("utf-8")


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, content_type, data):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def fault(self, message):
        self.reply(500, "text/xml; charset=utf-8", envelope(
            "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>%s</faultstring></soap:Fault>" % escape(message)))

    def do_GET(self):
        path = os.path.normpath(os.path.join(ROOT, unquote(urlparse(self.path).path).lstrip("/")))
        if not path.startswith(ROOT + os.sep) or not os.path.isfile(path):
            self.reply(404, "text/plain", b"not found")
            return
        with open(path, "rb") as f:
            self.reply(200, mimetypes.guess_type(path)[0] or "application/octet-stream", f.read())

    def do_POST(self):
        request = ET.fromstring(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        header_token = request.findtext(".//{%s}Authentication/{%s}Token" % (NS, NS))
        if header_token is None or header_token != token():
            self.fault("Authentication failed.")
            return
        call = request.find("{%s}Body" % SOAP)[0]
        name = call.tag.split("}")[1]
        arg = lambda n: call.findtext("{%s}%s" % (NS, n))
        try:
            directory = folder(arg("siteCode"), arg("contentTypeId"), arg("contentId"))
            if name == "UploadImageToContentFolder":
                file_name = os.path.basename(arg("fileName") or "")
                if not file_name:
                    raise ValueError("no file name")
                os.makedirs(directory, exist_ok=True)
                with open(os.path.join(directory, file_name), "wb") as f:
                    f.write(base64.b64decode(arg("fileContent") or ""))
                result = ""
            elif name == "GetContentImageList":
                base = (arg("mediaUrl") or SERVER_URL).rstrip("/")
                names = sorted(os.listdir(directory)) if os.path.isdir(directory) else []
                relative = os.path.relpath(directory, ROOT)
                result = "<GetContentImageListResult>%s</GetContentImageListResult>" % "".join(
                    "<string>%s</string>" % escape(base + "/" + quote(relative + "/" + n)) for n in names)
            else:
                raise ValueError("unknown operation " + name)
        except ValueError as error:
            self.fault(str(error))
            return
        self.reply(200, "text/xml; charset=utf-8", envelope('<%sResponse xmlns="%s">%s</%sResponse>' % (name, NS, result, name)))

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", urlparse(SERVER_URL).port), Handler).serve_forever()
