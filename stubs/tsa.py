#!/usr/bin/env python3
# Sustituye a la autoridad de sellado de tiempo (TSA, RFC 3161) que usa la suite:
# recibe por POST una TimeStampReq y responde la TimeStampResp que firma `openssl ts -reply`
# con la sección [tsa] de DIR/openssl.cnf (hecha por stubs/pki.sh).
# Uso: python3 stubs/tsa.py DIR PUERTO      (lo arranca stubs/servers.sh)
import http.server, os, subprocess, sys, tempfile

DIR, PORT = os.path.abspath(sys.argv[1]), int(sys.argv[2])


class TSA(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # contesta "100 Continue" a los clientes .NET/Mono

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with tempfile.TemporaryDirectory() as tmp:
            q, r = os.path.join(tmp, "req.tsq"), os.path.join(tmp, "resp.tsr")
            with open(q, "wb") as f:
                f.write(body)
            p = subprocess.run(["openssl", "ts", "-reply", "-config", DIR + "/openssl.cnf",
                                "-queryfile", q, "-inkey", DIR + "/tsa.key", "-signer", DIR + "/tsa.crt",
                                "-chain", DIR + "/inter.crt", "-out", r], capture_output=True)
            resp = open(r, "rb").read() if p.returncode == 0 and os.path.exists(r) else None
        if resp is None:
            sys.stderr.write(p.stderr.decode(errors="replace"))
            self.send_response(400)
            resp, ctype = b"bad request", "text/plain"
        else:
            self.send_response(200)
            ctype = "application/timestamp-reply"
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(resp)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(resp)
        self.close_connection = True


http.server.HTTPServer(("127.0.0.1", PORT), TSA).serve_forever()
