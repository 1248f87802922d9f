# Stand-in for the photo host that launcherDS reads: ftp.photo-host.example (FTP) and
# www.photo-host.example (HTTP), both served on 127.0.0.1 from one folder.
# Usage: /usr/bin/python3 stubs/photohost.py FOLDER   (as root: ports 21 and 80)
# FTP: user FTP_USER, password FTP_PASSWORD, root FOLDER (FotosMarcas is its subfolder).
# HTTP: GET /FotosDistri/NAME answers FOLDER/NAME or FOLDER/FotosMarcas/NAME, else 404.
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

ROOT = os.path.abspath(sys.argv[1])


class PhotoFS(AbstractedFS):
    # A 9-character owner and group put the name at column 57 of each LIST line,
    # where launcherDS reads it.
    def get_user_by_uid(self, uid):
        return "photohost"

    def get_group_by_gid(self, gid):
        return "photohost"


class PhotoHTTP(BaseHTTPRequestHandler):
    def do_GET(self):
        prefix = "/FotosDistri/"
        name = self.path[len(prefix):] if self.path.startswith(prefix) else ""
        for folder in (ROOT, os.path.join(ROOT, "FotosMarcas")):
            path = os.path.join(folder, name)
            if name and "/" not in name and os.path.isfile(path):
                with open(path, "rb") as f:
                    data = f.read()
                self.send_response(200)
                self.send_header("Content-Length", str(len(data)))
                self.end_headers()
                self.wfile.write(data)
                return
        self.send_error(404)


authorizer = DummyAuthorizer()
authorizer.add_user("FTP_USER", "FTP_PASSWORD", ROOT, perm="elr")
FTPHandler.authorizer = authorizer
FTPHandler.abstracted_fs = PhotoFS
http = ThreadingHTTPServer(("127.0.0.1", 80), PhotoHTTP)
threading.Thread(target=http.serve_forever, daemon=True).start()
FTPServer(("127.0.0.1", 21), FTPHandler).serve_forever()
