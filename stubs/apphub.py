# Stand-in for the app hub that serves the AthermoBase archive, which this machine can't reach.
# python3 stubs/apphub.py PORT FOLDER: on 127.0.0.1:PORT, GET /AplicationHUB/zip/refs/heads/main
# answers a zip of FOLDER built at each request, every entry under AplicationHUB-main/; other paths get 404.
import http.server, io, os, sys, zipfile

port, folder = int(sys.argv[1]), sys.argv[2]

class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/AplicationHUB/zip/refs/heads/main":
            self.send_error(404)
            return
        data = io.BytesIO()
        with zipfile.ZipFile(data, "w") as archive:
            for root, _, files in os.walk(folder):
                for name in files:
                    path = os.path.join(root, name)
                    archive.write(path, "AplicationHUB-main/" + os.path.relpath(path, folder))
        body = data.getvalue()
        self.send_response(200)
        self.send_header("Content-Type", "application/zip")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
