#!/usr/bin/env python3
"""Stand-in for the outside servers that PrivOffUpload talks to and that can't be had here.

One HTTP server on 127.0.0.1, standard library only:
  - the web portal (upload, uploadK, download, setmode): /upload, /uploadk, /download, /setmode;
  - an HTTP proxy: a request line with an absolute URL is served by that URL's path, and when
    --proxy-user is given such a request needs the matching Proxy-Authorization: Basic header;
  - the payment aggregator's download (downloadplatido): GET /platido/<code>.xml;
  - the cloud cash-register API (payments, statuses): POST /kassa, and /kassa/<group path>;
  - the SMS gateway (sendsms): POST <any path>/sendsmsgroup.
What it receives and answers lives in the --data folder: files uploaded to the portal (and any
put there by hand) under their own names, and its records in the subfolders modes/, kassa/, sms/.

    python3 stubs/servers.py PORT --data DIR [--admin-pwd PWD] [--proxy-user U --proxy-pwd P]
        [--kassa-token T] [--group-token G] [--sms-public PUB] [--sms-private PRIV]
"""
import argparse, base64, hashlib, json, os, re, time
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qsl


def counts(data):
    """The nine numbers that the portal answers for an uploaded file."""
    lines = data.splitlines()
    return [1, len(lines), sum(1 for l in lines if l.strip()), len(data), len(data.split()),
            sum(c in b'0123456789' for c in data), data.count(b';'), data.count(b','),
            sum(c in b' \t' for c in data)]


def multipart(body, content_type):
    """The fields of a multipart/form-data body: name -> (file name or None, bytes)."""
    boundary = re.search(r'boundary=("?)([^";]+)\1', content_type).group(2).encode()
    fields = {}
    for part in body.split(b'--' + boundary)[1:]:
        if part.startswith(b'--'):
            break
        head, _, value = part[2:].partition(b'\r\n\r\n')
        head = head.decode('utf-8')
        name = re.search(r'\bname="([^"]*)"', head).group(1)
        file_name = re.search(r'filename="([^"]*)"', head)
        fields[name] = (file_name and file_name.group(1), value[:-2])
    return fields


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body=b'', headers=()):
        if isinstance(body, str):
            body = body.encode('utf-8')
        elif not isinstance(body, bytes):
            body = json.dumps(body, ensure_ascii=False).encode('utf-8')
        self.send_response(code)
        for header in headers:
            self.send_header(*header)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def path_of_request(self):
        """The request's path; None when a proxy request lacks the proxy's credentials."""
        if not self.path.startswith('/'):
            opts = self.server.opts
            if opts.proxy_user:
                expected = 'Basic ' + base64.b64encode(f'{opts.proxy_user}:{opts.proxy_pwd}'.encode()).decode()
                if self.headers.get('Proxy-Authorization') != expected:
                    self.answer(407, headers=[('Proxy-Authenticate', 'Basic realm="proxy"')])
                    return None
        return urlsplit(self.path).path

    def data(self, *parts):
        path = os.path.join(self.server.opts.data, *parts)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        return path

    def held(self, code):
        """The file that the portal holds for a tsg code: the first whose name starts with it."""
        folder = self.server.opts.data
        names = sorted(n for n in os.listdir(folder) if os.path.isfile(os.path.join(folder, n)))
        return next((os.path.join(folder, n) for n in names if code and n.startswith(code)), None)

    def do_GET(self):
        path = self.path_of_request()
        if path is None:
            return
        match = re.fullmatch(r'/platido/([^/]+)\.xml', path)
        held = match and self.held(match.group(1))
        if not held:
            return self.answer(404, 'not found')
        with open(held, 'rb') as f:
            self.answer(200, f.read(), [('Content-Type', 'text/xml')])

    def do_POST(self):
        path = self.path_of_request()
        if path is None:
            return
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        content_type = self.headers.get('Content-Type', '')
        if path.endswith('/sendsmsgroup'):
            return self.sms(dict(parse_qsl(body.decode('utf-8'), keep_blank_values=True)))
        if path == '/kassa' or path.startswith('/kassa/'):
            return self.kassa(path != '/kassa', json.loads(body.decode('utf-8')))
        if content_type.startswith('multipart/form-data'):
            form = multipart(body, content_type)
            pwd = form.get('pwd', (None, b''))[1].decode('utf-8')
        else:
            form = dict(parse_qsl(body.decode('utf-8'), keep_blank_values=True))
            pwd = form.get('pwd')
        if pwd != self.server.opts.admin_pwd:
            return self.answer(200)
        if path in ('/upload', '/uploadk'):
            file_name, content = form['uploadFile']
            with open(self.data(os.path.basename(file_name)), 'wb') as f:
                f.write(content)
            return self.answer(200, '#'.join(map(str, counts(content))) if path == '/upload' else '0')
        held = self.held(form.get('tsg'))
        if path == '/download':
            if not held:
                return self.answer(200)
            with open(held, 'rb') as f:
                return self.answer(200, f.read(), [
                    ('Content-Disposition', 'attachment; filename=' + os.path.basename(held))])
        if path == '/setmode':
            if not held:
                return self.answer(200, '2')
            with open(self.data('modes', form['tsg']), 'w') as f:
                f.write(form['mode'])
            return self.answer(200, '0')
        self.answer(404, 'not found')

    def kassa(self, group, check):
        opts = self.server.opts
        if self.headers.get('Authorization') != 'Bearer ' + opts.kassa_token:
            return self.answer(401, {'error': 'wrong API token', 'code': 401})
        if group and check.get('groupToken') != opts.group_token:
            return self.answer(401, {'error': 'wrong group token', 'code': 401})
        request_id = check.get('requestId', '')
        kept = self.data('kassa', re.sub(r'[^\w-]', '_', request_id) + '.json')
        if check.get('method') != 'status':
            check['transaction_id'] = len(os.listdir(os.path.dirname(kept))) + 1
            check['kept_at'] = time.strftime('%Y-%m-%dT%H:%M:%S')
            with open(kept, 'w', encoding='utf-8') as f:
                json.dump(check, f, ensure_ascii=False)
            return self.answer(200, {'transaction_id': check['transaction_id']})
        if not os.path.exists(kept):
            return self.answer(200, {'method': 'status', 'status': 'error', 'server_code': 404,
                                     'server_error': 'check not found',
                                     'server_code_description': 'no check with requestId ' + request_id})
        with open(kept, encoding='utf-8') as f:
            held = json.load(f)
        tid = held['transaction_id']
        self.answer(200, {
            'method': held['method'], 'status': 'completed', 'completed_at': held['kept_at'],
            'fiscal_number': '%016d' % (9990000000000000 + tid), 'fiscal_doc_number': str(tid),
            'fiscal_sign': str(int(hashlib.md5(request_id.encode()).hexdigest(), 16) % 10 ** 10),
            'cash_url': f'http://127.0.0.1:{self.server.server_port}/kassa/cash/{request_id}'})

    def sms(self, form):
        opts = self.server.opts
        values = ''.join(v for k, v in sorted(form.items()) if k not in ('sum', 'userapp'))
        if form.get('key') != opts.sms_public:
            return self.answer(200, {'error': 'wrong public key', 'code': 2})
        if form.get('sum') != hashlib.md5((values + opts.sms_private).encode('utf-8')).hexdigest():
            return self.answer(200, {'error': 'wrong checksum', 'code': 3})
        folder = self.data('sms', '')
        sms_id = len(os.listdir(folder)) + 1
        with open(os.path.join(folder, f'{sms_id}.json'), 'w', encoding='utf-8') as f:
            json.dump({'sender': form.get('sender'), 'text': form.get('text'), 'phones': form.get('phones'),
                       'datetime': form.get('datetime'), 'test': form.get('test') == '1'}, f, ensure_ascii=False)
        self.answer(200, {'result': {'id': sms_id}})


if __name__ == '__main__':
    parser = argparse.ArgumentParser(description='Stand-in servers for PrivOffUpload.')
    parser.add_argument('port', type=int)
    parser.add_argument('--data', required=True)
    for option in ('admin-pwd', 'proxy-user', 'proxy-pwd', 'kassa-token', 'group-token', 'sms-public', 'sms-private'):
        parser.add_argument('--' + option, default='')
    opts = parser.parse_args()
    server = HTTPServer(('127.0.0.1', opts.port), Handler)
    server.opts = opts
    os.makedirs(server.opts.data, exist_ok=True)
    server.serve_forever()
