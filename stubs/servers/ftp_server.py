#!/usr/bin/python3
# Stand-in for the plugin update FTP server updates.example (PluginsUpdate.cs:71): Debian
# python3-pyftpdlib over a folder, one user, active and passive mode. pyftpdlib refuses SIZE while
# the transfer type is ASCII; the framework's FtpWebRequest (behind stubs/FTPLib) asks SIZE without
# sending TYPE first, so here SIZE gives the stored size in either type, as vsftpd and IIS do.
# Usage: ftp_server.py HOME_DIR USER PASSWORD [HOST] [PORT]   (defaults 127.0.0.1 21)
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        current = self._current_type
        self._current_type = 'i'
        try:
            FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = current


def main():
    home, user, password = sys.argv[1:4]
    host = sys.argv[4] if len(sys.argv) > 4 else "127.0.0.1"
    port = int(sys.argv[5]) if len(sys.argv) > 5 else 21

    authorizer = DummyAuthorizer()
    authorizer.add_user(user, password, home, perm="elr")
    Handler.authorizer = authorizer
    FTPServer((host, port), Handler).serve_forever()


if __name__ == "__main__":
    main()
