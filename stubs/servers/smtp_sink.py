#!/usr/bin/python3
# Stand-in for the support mail server smtp.helpdesk.example (Utilities.CreateMessageWithAttachment,
# ZalriNix/src/Utilities.cs): an SMTP server (Debian python3-aiosmtpd) that keeps the raw
# content of each message it receives as one .eml file in a folder. It delivers nothing further.
# Usage: smtp_sink.py MAIL_DIR [HOST] [PORT]   (defaults 127.0.0.1 25); runs until SIGTERM/SIGINT.
import os
import signal
import sys
import threading
import time

from aiosmtpd.controller import Controller


class SinkHandler:
    """Writes each message's raw content to MAIL_DIR/<time>-<n>.eml (through a temporary name)."""

    def __init__(self, folder):
        self.folder = folder
        self.count = 0
        self.lock = threading.Lock()

    async def handle_DATA(self, server, session, envelope):
        with self.lock:
            self.count += 1
            name = "%s-%04d.eml" % (time.strftime("%Y%m%d-%H%M%S"), self.count)
        temp = os.path.join(self.folder, name + ".part")
        with open(temp, "wb") as f:
            f.write(envelope.original_content)
        os.rename(temp, os.path.join(self.folder, name))
        return "250 Message accepted for delivery"


def main():
    folder = sys.argv[1]
    host = sys.argv[2] if len(sys.argv) > 2 else "127.0.0.1"
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 25
    os.makedirs(folder, exist_ok=True)

    controller = Controller(SinkHandler(folder), hostname=host, port=port)
    controller.start()

    done = threading.Event()
    signal.signal(signal.SIGTERM, lambda *a: done.set())
    signal.signal(signal.SIGINT, lambda *a: done.set())
    done.wait()
    controller.stop()


if __name__ == "__main__":
    main()
