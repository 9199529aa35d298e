#!/usr/bin/env python3
"""Stand-in for the outside promotion service that TelvaRio posts delivery guests to
(Connection.insert_Delivery). It listens on 127.0.0.1, checks the guest it is sent (property,
outlet, name, a 10-digit mobile number or an email address, dates as dd/mm/yyyy), appends the
promotion message it would send to a JSON-lines file, and answers
"Promotion message sent successfully." or says what is wrong.
Usage: promotion.py <port> <record file>"""
import json
import re
import sys
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

SUCCESS = "Promotion message sent successfully."


def check(guest):
    for field in ("PropertyCode", "OutletId", "Name"):
        if not guest.get(field):
            return f"{field} is required."
    mobile, email = guest.get("MobileNo", ""), guest.get("EmailId", "")
    if not mobile and not email:
        return "A mobile number or an email address is required."
    if mobile and not re.fullmatch(r"\d{10}", mobile):
        return f"Invalid mobile number: {mobile}"
    if email and not re.fullmatch(r"[^@\s]+@[^@\s]+\.[^@\s]+", email):
        return f"Invalid email address: {email}"
    for field in ("Dob", "Doa"):
        if guest.get(field):
            try:
                datetime.strptime(guest[field], "%d/%m/%Y")
            except ValueError:
                return f"{field} must be dd/mm/yyyy: {guest[field]}"
    return None


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        guest = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        error = check(guest)
        if error is None:
            message = f"Dear {guest['Name']}, enjoy 20% off your next order at outlet {guest['OutletId']}."
            with open(sys.argv[2], "a") as record:
                record.write(json.dumps({"guest": guest, "message": message}) + "\n")
        reply = (error or SUCCESS).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
