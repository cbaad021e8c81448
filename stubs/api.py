# Stand-in for the agent's API server: python3 stubs/api.py PORT [DATA], on 127.0.0.1 alone,
# serving POST /enroll and GET /customers from DATA (by default api.json beside this file).
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

data = json.load(open((sys.argv[2:] or [os.path.dirname(__file__) + '/api.json'])[0]))
customers = {c['id']: c for c in data['customers']}

class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body=None):
        self.send_response(code)
        self.end_headers()
        self.wfile.write(json.dumps(body).encode())

    def do_POST(self):
        r = json.loads(self.rfile.read(int(self.headers['Content-Length'])))
        match = [a for a in data['accounts'] if [a['email'], a['password']] == [r.get('email'), r.get('password')]]
        if self.path != '/enroll' or not match: return self.answer(401)
        cid = match[0]['customer'] or r.get('customerId')
        c = customers.get(cid, {})
        if cid and not c: return self.answer(404)
        self.answer(200, {'token': c.get('token', ''), 'customerId': cid, 'customerName': c.get('name')})

    def do_GET(self):
        token = self.headers.get('Authorization', '')[len('Bearer '):]
        seen = [{'id': c['id'], 'name': c['name']} for c in customers.values() if c['token'] == token]
        self.answer(200, seen) if self.path == '/customers' and seen else self.answer(401)

HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
