#!/usr/bin/env python3
"""Stand-in for the SSL Labs API v4, for trying TlsWorkbench's External analysis tab locally.

It is not SSL Labs and grades nothing: it resolves the host with this machine's resolver, walks an
assessment through DNS, IN_PROGRESS and READY on successive calls, and reports for each address
whether a TCP connection to port 443 succeeds. Usage: python3 ssllabs_standin.py PORT
(listens on 127.0.0.1; point the program at it with SSLLABS_API_URL=http://127.0.0.1:PORT/api/v4/).
"""
import json
import socket
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

STATES = ["DNS", "IN_PROGRESS", "READY"]
assessments = {}  # host -> index into STATES of its latest answer
lock = threading.Lock()


def endpoint(address, host):
    try:
        socket.create_connection((address, 443), timeout=3).close()
        message = "Ready"
    except OSError:
        message = "Unable to connect to the server"
    return {"ipAddress": address, "serverName": host, "statusMessage": message}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        query = {name: values[-1] for name, values in parse_qs(url.query).items()}
        if url.path == "/api/v4/info":
            with lock:
                running = sum(1 for state in assessments.values() if state < len(STATES) - 1)
            return self.answer(200, {
                "engineVersion": "standin", "criteriaVersion": "standin",
                "maxAssessments": 25, "currentAssessments": running, "newAssessmentCoolOff": 1000,
                "messages": ["Servicio local de prueba: no es SSL Labs y no califica ningún servidor."]})
        if url.path != "/api/v4/analyze":
            return self.answer(404, {"errors": [{"message": "Unknown endpoint"}]})
        if not self.headers.get("email"):
            return self.answer(400, {"errors": [{"field": "email", "message": "The email header is required"}]})
        host = query.get("host")
        if not host:
            return self.answer(400, {"errors": [{"field": "host", "message": "The host parameter is required"}]})
        try:
            addresses = sorted({info[4][0] for info in socket.getaddrinfo(host, 443, proto=socket.IPPROTO_TCP)})
        except (socket.gaierror, UnicodeError):
            return self.answer(200, {"host": host, "status": "ERROR", "statusMessage": "Unable to resolve domain name"})
        with lock:
            done = len(STATES) - 1
            if query.get("startNew") == "on" or host not in assessments:
                assessments[host] = 0
            elif not (query.get("fromCache") == "on" and assessments[host] == done):
                assessments[host] = min(assessments[host] + 1, done)
            state = STATES[assessments[host]]
        report = {"host": host, "status": state}
        if state == "READY":
            report["endpoints"] = [endpoint(address, host) for address in addresses]
        self.answer(200, report)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
