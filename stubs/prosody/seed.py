#!/usr/bin/env python3
# Seeds Debian's prosody (the local XMPP server) from stubs/users.csv and stubs/prosody/vcards.csv:
# registers every user with prosodyctl, writes each user's roster (every other user of the same host,
# subscription both) and vCard into prosody's internal storage (data/<host>/{roster,vcard}/<user>.dat).
# Usage: seed.py CONFIG DATA_DIR
import csv, os, re, subprocess, sys

HERE = os.path.dirname(os.path.abspath(__file__))
USERS = os.environ.get("USERS_CSV", os.path.join(HERE, "..", "users.csv"))
VCARDS = os.environ.get("VCARDS_CSV", os.path.join(HERE, "vcards.csv"))


def rows(path):
    with open(path, encoding="utf-8", newline="") as f:
        return list(csv.DictReader(l for l in f if not l.startswith("#")))


def enc(s):  # prosody's datamanager path encoding
    return re.sub(r"[^A-Za-z0-9]", lambda m: "".join("%%%02x" % b for b in m.group().encode()), s)


def lua(v):
    if isinstance(v, bool):
        return "true" if v else "false"
    if isinstance(v, int):
        return str(v)
    if isinstance(v, str):
        return '"' + "".join("\\%03d" % ord(c) if ord(c) < 32 or c in '"\\' else c for c in v) + '"'
    if isinstance(v, list):
        return "{ " + "; ".join(lua(x) for x in v) + " }"
    return "{ " + "; ".join("[%s] = %s" % (lua(k), lua(x)) for k, x in v.items()) + " }"


def el(name, *children, **attr):  # a stanza in st.preserialize form
    return {"name": name, "attr": attr, "kids": [c for c in children if c is not None and c != ""]}


def lua_el(e):
    if isinstance(e, str):
        return lua(e)
    parts = ["name = " + lua(e["name"]), "attr = " + lua(e["attr"])] + [lua_el(c) for c in e["kids"]]
    return "{ " + "; ".join(parts) + " }"


def text(name, value):
    return el(name, value) if value else None


def write(data, host, store, user, body):
    d = os.path.join(data, enc(host), store)
    os.makedirs(d, exist_ok=True)
    with open(os.path.join(d, enc(user) + ".dat"), "w", encoding="utf-8") as f:
        f.write("return " + body + ";\n")


def main(cfg, data):
    users = rows(USERS)
    extra = {r["jid"]: r for r in rows(VCARDS)}
    for u in users:
        node, host = u["jid"].split("@", 1)
        subprocess.run(["prosodyctl", "--config", cfg, "register", node, host, u["password"]],
                       check=True, stdout=subprocess.DEVNULL)
        x = extra.get(u["jid"], {})
        org = el("ORG", text("ORGNAME", u["unidade"]), text("ORGUNIT", u["setor"]), text("TEL", x.get("telunidade"))) \
            if u["unidade"] or u["setor"] else None
        tel = el("TEL", el("VOICE"), el("WORK"), el("NUMBER", x["telefone"])) if x.get("telefone") else None
        cel = el("TEL", el("VOICE"), el("CELL"), el("NUMBER", x["celular"])) if x.get("celular") else None
        adr = el("ADR", el("WORK"), text("STREET", x.get("endereco")), text("LOCALITY", x.get("cidade")),
                 text("REGION", x.get("estado")), text("PCODE", x.get("cep")), text("CTRY", x.get("pais"))) if x else None
        write(data, host, "vcard", node, lua_el(el("vCard", text("FN", u["nome"]), org, tel, cel, adr, xmlns="vcard-temp")))
        roster = {False: {"version": 1, "pending": {}}}
        for o in users:
            if o is not u and o["jid"].split("@", 1)[1] == host:
                roster[o["jid"]] = {"subscription": "both", "groups": {}, "name": o["nome"]}
        write(data, host, "roster", node, lua(roster))


if __name__ == "__main__":
    main(sys.argv[1], sys.argv[2])
