#!/usr/bin/env python3
# Stand-in of the company web service and file server (www.servidor.example, www.mensageiro.example,
# www.messaging-host.example, fs.messaging-host.example), told apart by the Host header. Every answer is
# computed from stubs/users.csv, data/ (history.csv, images/, logos/, emojis/), settings.ini and the request.
# http on 127.0.0.1:$WS_HTTP_PORT (80), https on 127.0.0.1:$WS_HTTPS_PORT (443) with $WS_CERT/$WS_KEY.
import base64, configparser, csv, http.server, json, os, re, secrets, ssl, threading, urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
USERS = os.environ.get("USERS_CSV", os.path.join(HERE, "..", "users.csv"))
DATA = os.environ.get("WS_DATA", os.path.join(HERE, "data"))
RUN = os.environ.get("WS_RUN", "/tmp/webservice-run")
SETTINGS = configparser.ConfigParser(interpolation=None)
SETTINGS.read(os.path.join(HERE, "settings.ini"), encoding="utf-8")
E1, E2, E3, E4 = ("001 - Invalid Username and Password", "002 - Invalid token", "003 - Invalid input",
                  "004 - Invalid caracters")
VALID = re.compile(r"^[A-Za-z0-9._@-]+$")
FLAGS = ("acessoremoto", "chamaratencao", "janelafixa", "transferencia", "mensagemglobal", "favoritos")
TYPES = {".png": "image/png", ".gif": "image/gif", ".jpg": "image/jpeg", ".jpeg": "image/jpeg"}
TOKENS = {}  # token -> bare jid
LOG_LOCK = threading.Lock()


def rows(path):
    with open(path, encoding="utf-8", newline="") as f:
        return list(csv.DictReader(l for l in f if not l.startswith("#")))


def find(name):  # a user by bare jid or by local part
    for u in rows(USERS):
        if name in (u["jid"], u["jid"].split("@")[0]):
            return u
    return None


def b64json(s, keys):
    try:
        d = json.loads(base64.b64decode(s + "=" * (-len(s) % 4)).decode("utf-8"))
    except Exception:
        return None
    return d if isinstance(d, dict) and all(k in d for k in keys) else None


def who(user, d):  # the user named both in the path and in the json, or None
    u, v = find(user), find(str(d["username"]))
    return u if u and v and u["jid"] == v["jid"] else None


def auth(user, seg, keys):  # -> (user row, request json) or error text
    d = b64json(seg, ("username", "token") + keys)
    if d is None:
        return E3
    if not VALID.match(user) or not VALID.match(str(d["username"])):
        return E4
    u = who(user, d)
    if u is None:
        return E1
    return (u, d) if TOKENS.get(str(d["token"])) == u["jid"] else E2


def info(u):
    r = {k: u[k] for k in ("jid", "nome", "setor", "unidade")}
    r.update((k, int(u[k] or 0)) for k in FLAGS)
    return r


def gettoken(user, seg):
    d = b64json(seg, ("username", "password"))
    if d is None:
        return E3
    if not VALID.match(user) or not VALID.match(str(d["username"])):
        return E4
    u = who(user, d)
    if u is None or u["password"] != str(d["password"]):
        return E1
    t = secrets.token_hex(16)
    TOKENS[t] = u["jid"]
    return t


def getuserinfo(user, seg):
    a = auth(user, seg, ("jid",))
    if isinstance(a, str):
        return a
    if not VALID.match(str(a[1]["jid"])):
        return E4
    t = find(str(a[1]["jid"]))
    return json.dumps(info(t)) if t else E3


def getvcards(user, seg):
    a = auth(user, seg, ())
    if isinstance(a, str):
        return a
    dom = a[0]["jid"].split("@")[1]
    return json.dumps({"vcards": [info(u) for u in rows(USERS) if u["jid"].split("@")[1] == dom
                                  and u["jid"].split("@")[0] != "notification"]})


def gethistory(user, seg):
    a = auth(user, seg, ("with", "limit"))
    if isinstance(a, str):
        return a
    me, d = a[0]["jid"], a[1]
    if not VALID.match(str(d["with"])):
        return E4
    other = find(str(d["with"]))
    try:
        limit, page = int(d["limit"]), int(d.get("pagenumber") or 0)
    except ValueError:
        return E3
    if other is None or limit <= 0 or page < 0:
        return E3
    jid = lambda n: (find(n) or {"jid": n})["jid"]
    msgs = [m for m in rows(os.path.join(DATA, "history.csv"))
            if {jid(m["from"]), jid(m["to"])} == {me, other["jid"]} and str(d.get("search") or "") in m["body"]]
    msgs.sort(key=lambda m: m["when"])
    end = max(len(msgs) - page * limit, 0)
    out = [{"id": m["id"], "when": m["when"], "body": m["body"], "from": jid(m["from"]), "to": jid(m["to"]),
            "readed": int(m["readed"] or 0), "readed_at": m["readed_at"] or None} for m in msgs[max(end - limit, 0):end]]
    return json.dumps({"messages": out, "with": other["jid"], "page": str(page),
                       "pages": -(-len(msgs) // limit), "totalmessages": len(msgs)})


def flag(name, key):
    u = find(name)
    return "1" if u and u[key] == "1" else "0"


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    timeout = 30

    def log_message(self, fmt, *args):
        with LOG_LOCK, open(os.path.join(RUN, "webservice.log"), "a", encoding="utf-8") as f:
            f.write("%s %s %s\n" % (self.log_date_time_string(), self.headers.get("Host", "-") if hasattr(self, "headers") else "-", fmt % args))

    def reply(self, code, body, ctype="text/plain; charset=utf-8"):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def file(self, folder, name):
        p = os.path.join(folder, os.path.basename(name))
        if not name or not os.path.isfile(p):
            return self.reply(404, "Not found")
        with open(p, "rb") as f:
            self.reply(200, f.read(), TYPES.get(os.path.splitext(p)[1].lower(), "application/octet-stream"))

    def host(self):
        return self.headers.get("Host", "").split(":")[0].lower()

    def do_GET(self):
        host, path = self.host(), urllib.parse.urlsplit(self.path).path
        seg = [urllib.parse.unquote(s) for s in path.split("/")[1:]]
        ws = seg[2] if len(seg) > 3 and seg[:2] == ["admin", "webservice"] else None
        args = seg[3:]
        if host == "www.servidor.example" and ws in ("isassinante", "isadmin") and len(args) == 1:
            return self.reply(200, flag(args[0], ws[2:]))
        if host == "www.messaging-host.example" and len(args) == 2:
            f = {"gettoken": gettoken, "getuserinfo": getuserinfo, "getvcards": getvcards, "gethistory": gethistory}.get(ws)
            if f:
                r = f(*args)
                return self.reply(200, r, "application/json" if r.startswith("{") else "text/plain; charset=utf-8")
        if host == "www.mensageiro.example":
            u = find(args[0]) if ws and len(args) == 1 else None
            if ws == "ispersonalizar" and len(args) == 1:
                return self.reply(200, flag(args[0], "personalizar"))
            if ws == "getlogo" and len(args) == 1:
                return self.reply(200, "http://%s/logos/%s" % (host, urllib.parse.quote(u["logo"])) if u and u["logo"] else "")
            if ws == "getbgcolor" and len(args) == 1:
                return self.reply(200, u["bgcolor"] if u else "")
            if ws == "getserver" and len(args) == 1:
                return self.reply(200, u["jid"].split("@")[1] if u else "")
            if seg == ["admin", "webservice", "getemojis"]:
                return self.reply(200, "\n".join(sorted(os.listdir(os.path.join(DATA, "emojis")))))
            if len(seg) == 2 and seg[0] in ("images", "logos", "emojis"):
                return self.file(os.path.join(DATA, seg[0]), seg[1])
        if host == "fs.messaging-host.example" and len(seg) == 3 and seg[0] == "files":
            return self.file(os.path.join(RUN, "files", os.path.basename(seg[1])), seg[2])
        self.reply(404, "Not found")

    do_HEAD = do_GET

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            out = b""
            while True:
                n = int(self.rfile.readline().split(b";")[0], 16)
                out += self.rfile.read(n)
                self.rfile.readline()
                if n == 0:
                    return out
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def do_POST(self):
        data = self.body()
        q = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)
        if self.host() != "fs.messaging-host.example" or urllib.parse.urlsplit(self.path).path != "/":
            return self.reply(404, "Not found")
        if self.headers.get("Authorization") != SETTINGS.get("upload", "authorization"):
            return self.reply(401, "Unauthorized")
        d = b64json(q.get("token", [""])[0], ("username", "token"))
        if d is None:
            return self.reply(400, E3)
        u = find(str(d["username"]))
        if u is None or TOKENS.get(str(d["token"])) != u["jid"] or (find(q.get("jid", [""])[0]) or {}).get("jid") != u["jid"]:
            return self.reply(403, E2)
        m = re.search(r'boundary="?([^";]+)"?', self.headers.get("Content-Type", ""))
        for part in data.split(b"--" + m.group(1).encode()) if m else []:
            head, _, content = part.partition(b"\r\n\r\n")
            fn = re.search(rb'filename="([^"]*)"', head)
            if fn and fn.group(1):
                name = re.split(r"[\\/]", fn.group(1).decode("utf-8", "replace"))[-1]
                fid = secrets.token_hex(8)
                os.makedirs(os.path.join(RUN, "files", fid))
                with open(os.path.join(RUN, "files", fid, name), "wb") as f:
                    f.write(content[:-2] if content.endswith(b"\r\n") else content)
                self.log_message("upload %s -> %s: %s/%s", u["jid"], q.get("to", [""])[0], fid, name)
                return self.reply(200, "%s/files/%s/%s" % (self.host(), fid, urllib.parse.quote(name)))
        self.reply(400, E3)


def serve(port, ctx=None):
    s = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
    s.daemon_threads = True
    if ctx:
        s.socket = ctx.wrap_socket(s.socket, server_side=True, do_handshake_on_connect=False)
    return s


if __name__ == "__main__":
    os.makedirs(os.path.join(RUN, "files"), exist_ok=True)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.environ["WS_CERT"], os.environ["WS_KEY"])
    servers = [serve(int(os.environ.get("WS_HTTP_PORT", 80))), serve(int(os.environ.get("WS_HTTPS_PORT", 443)), ctx)]
    threading.Thread(target=servers[0].serve_forever, daemon=True).start()
    servers[1].serve_forever()
