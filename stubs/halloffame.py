#!/usr/bin/env python3
"""Stand-in for the online hall-of-fame server (a game's server, not rebuilt here).

A small HTTP server on 127.0.0.1 that keeps in memory what AddGreatHallOfFame.php is sent
(Leader, Tribe, Difficulty, Fame) and answers GetGreatHallOfFame.php with the reply that the
game's GetInternetHighScores reads: its third line is the list "c1;c2;c3;score", comma-separated,
best first, at most 24. It starts empty. The game reaches it as a proxy (http_proxy), so any
host name in the request goes to it. Usage: halloffame.py [port]  (default 8012)
"""
import sys
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

entries = []
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        path = urllib.parse.urlsplit(self.path).path
        length = int(self.headers.get("Content-Length", 0))
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("ascii"))
        if path.endswith("/AddGreatHallOfFame.php"):
            try:
                row = (int(form["Fame"][0]), form["Leader"][0], form["Tribe"][0], form["Difficulty"][0])
            except (KeyError, ValueError):
                return self.reply(400, "bad entry")
            with lock:
                entries.append(row)
                entries.sort(key=lambda e: -e[0])
            return self.reply(200, "OK")
        if path.endswith("/GetGreatHallOfFame.php"):
            with lock:
                best = entries[:24]
            text = ",".join("%s;%s;%s;%d" % (c1, c2, c3, fame) for fame, c1, c2, c3 in best)
            return self.reply(200, "GreatHallOfFame\n%d\n%s\nEND" % (len(best), text))
        self.reply(404, "not found")

    def reply(self, code, text):
        body = text.encode("ascii")
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8012
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
