"""Stand-in for the servers that the library calls, which can't be reached here.

An HTTP proxy on 127.0.0.1: the library's WebClient reaches it through http_proxy, and https
addresses come as CONNECT host:443, served inside TLS with the certificate that start.sh makes.
The licence server (secure.vendorlicense.example) always refuses: it knows no machine, coupon or
assignment, and mails, activates, exports and dates nothing. The rest serves catalogue.json,
alerts.html, appends error reports to LOGS/errors.log and tells the caller its own address.

Usage: python3 stub.py LOGS CERT KEY  (writes the port it listens on to LOGS/port)
"""
import json, os, re, ssl, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
LOGS = sys.argv[1]
CATALOGUE = json.load(open(os.path.join(HERE, "catalogue.json")))
LICENCE = "secure.vendorlicense.example"
REFUSALS = {"/activate.php": "No mail confirmation", "/sendMail.php": "No such mail",
            "/askForCoupon.php": "Not a valid coupon", "/exportLicense.php": "error", "/setDate.php": "error"}
TLS = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
TLS.load_cert_chain(sys.argv[2], sys.argv[3])


def rows(apps):
    """A list as the servers send it: one leading character, then JSON."""
    return " " + json.dumps(apps)


class Stand_in(BaseHTTPRequestHandler):
    host = None

    def answer(self):
        url = urlsplit(self.path)
        host, path = url.hostname or self.host, url.path
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if host == "checkip.dyndns.org":
            return 200, "<html><body>Current IP Address: %s</body></html>" % self.client_address[0]
        if host == LICENCE:
            if path in REFUSALS:
                return 200, REFUSALS[path]
            if path in ("/getCpus.php", "/getCoupons.php", "/getAssign.php"):
                return 200, rows([])
            if path == "/getApps.php":
                return 200, rows([a for a in CATALOGUE if a["APP_NAME"] == query.get("appname")])
            if path == "/writeerror.php":
                with open(os.path.join(LOGS, "errors.log"), "a") as log:
                    log.write("%s %s %s %s: %s\n" % tuple(query.get(k, "") for k in
                              ("appname", "revitversion", "version", "cpucode", "errortext")))
                return 200, "1"
        if path == "/getAllApps.php":
            return 200, rows(CATALOGUE)
        if path == "/AppAlerts/Alerts/":
            return 200, open(os.path.join(HERE, "alerts.html")).read()
        found = re.fullmatch(r"/Downloads/([^/]+)/([^/]+)/versions.txt", path)
        if found:
            versions = [a["VERSION"] for a in CATALOGUE if (a["APP_NAME"], a["REVITVERSION"]) == found.groups()]
            if versions:
                return 200, "\n".join(versions) + "\n"
        return 404, "Not found"

    def do_GET(self, body=True):
        status, text = self.answer()
        data = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/html" if text.startswith("<") else "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if body:
            self.wfile.write(data)

    def do_HEAD(self):
        self.do_GET(body=False)

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.wfile.flush()
        self.host = self.path.split(":")[0]
        self.connection = TLS.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.close_connection = False


server = ThreadingHTTPServer(("127.0.0.1", 0), Stand_in)
with open(os.path.join(LOGS, "port"), "w") as port:
    port.write(str(server.server_address[1]))
server.serve_forever()
