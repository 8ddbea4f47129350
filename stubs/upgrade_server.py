#!/usr/bin/env python3
"""Stand-in for the upgrade server, a licence server that can't be had here.

It answers the License Upgrader's request (GET /upgrade/upgrade_2_to_3.php) in the server's reply
form, a first line "Error ..." then <br>, and always refuses: it grants no upgrade and holds no
licence files (404). Usage: python3 stubs/upgrade_server.py [port], port 80 by default.
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

FIELDS = ('reg_id2', 'reg_id3', 'upgrade_code', 'usb', 'customer_first_name', 'customer_last_name',
          'customer_email', 'customer_address', 'customer_country')


class UpgradeHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != '/upgrade/upgrade_2_to_3.php':
            self.send_error(404)
            return
        query = parse_qs(url.query)
        missing = [name for name in FIELDS if not query.get(name, [''])[0].strip()]
        if missing:
            reply = 'Error 1: missing ' + ', '.join(missing)
        else:
            reply = 'Error 2: upgrade code ' + query['upgrade_code'][0] + ' refused, this stand-in grants no licence'
        body = (reply + '<br>\r\n').encode('windows-1252', 'replace')
        self.send_response(200)
        self.send_header('Content-Type', 'text/html; charset=windows-1252')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 80
    HTTPServer(('127.0.0.1', port), UpgradeHandler).serve_forever()
