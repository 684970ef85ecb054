#!/usr/bin/env python3
# Sustituye al respondedor OCSP y a la autoridad de sellado de tiempo (TSA, RFC 3161) que
# alcanzan la suite y sus certificados: recibe la petición DER por POST y contesta lo que
# produce openssl con la PKI de DIR (stubs/pki.sh):
#   ocsp: `openssl ocsp -index inter/index.txt -reqin ... -respout ...` (good / revoked / unknown)
#   tsa:  `openssl ts -reply -config openssl.cnf` (sección [tsa])
# Uso: python3 stubs/responder.py ocsp|tsa DIR PUERTO      (lo arranca stubs/servers.sh)
import http.server, os, subprocess, sys, tempfile

MODE, DIR, PORT = sys.argv[1], os.path.abspath(sys.argv[2]), int(sys.argv[3])
CMD = {
    "ocsp": (["openssl", "ocsp", "-index", DIR + "/inter/index.txt", "-CA", DIR + "/inter.crt",
              "-rsigner", DIR + "/ocsp.crt", "-rkey", DIR + "/ocsp.key", "-ndays", "1",
              "-reqin", "{q}", "-respout", "{r}"], "application/ocsp-response"),
    "tsa": (["openssl", "ts", "-reply", "-config", DIR + "/openssl.cnf", "-queryfile", "{q}",
             "-inkey", DIR + "/tsa.key", "-signer", DIR + "/tsa.crt", "-chain", DIR + "/inter.crt",
             "-out", "{r}"], "application/timestamp-reply"),
}[MODE]


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # contesta "100 Continue" a los clientes .NET/Mono

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with tempfile.TemporaryDirectory() as tmp:
            q, r = tmp + "/req.der", tmp + "/resp.der"
            open(q, "wb").write(body)
            p = subprocess.run([a.format(q=q, r=r) for a in CMD[0]], capture_output=True)
            resp = open(r, "rb").read() if p.returncode == 0 and os.path.exists(r) else None
        if resp is None:
            sys.stderr.write(p.stderr.decode(errors="replace"))
            self.send_response(400)
            resp, ctype = b"bad request\n", "text/plain"
        else:
            self.send_response(200)
            ctype = CMD[1]
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(resp)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(resp)
        self.close_connection = True


http.server.HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
