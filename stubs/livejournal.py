# Stand-in for the LiveJournal XML-RPC server (LJ.XMLRPC.login and postevent), for runs and tests on this machine.
import json
import os
import random
import sys
from xmlrpc.client import Fault
from xmlrpc.server import SimpleXMLRPCRequestHandler, SimpleXMLRPCServer

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts.json"), encoding="utf-8") as f:
    accounts = json.load(f)
journals = {}


def check(args):
    account = accounts.get(args.get("username"))
    if account is None:
        raise Fault(100, "Invalid username")
    if args.get("password") != account["password"]:
        raise Fault(101, "Invalid password")
    return account


def text(value):
    return value.decode("utf-8") if isinstance(value, bytes) else value


def login(args):
    account = check(args)
    return {key: account[key] for key in ("fullname", "friendgroups", "usejournals", "pickws", "message") if key in account}


def postevent(args):
    account = check(args)
    journal = args.get("usejournal") or args["username"]
    if journal != args["username"] and journal not in account.get("usejournals", []):
        raise Fault(300, "Don't have access to requested journal")
    entry = {"journal": journal, "poster": args["username"], "subject": text(args.get("subject", "")), "event": text(args["event"])}
    for key in ("year", "mon", "day", "hour", "min", "security", "allowmask"):
        if key in args:
            entry[key] = args[key]
    entry["props"] = {key: text(value) for key, value in args.get("props", {}).items()}
    entries = journals.setdefault(journal, [])
    entries.append(entry)
    print(json.dumps(entry, ensure_ascii=False), flush=True)
    return {"itemid": len(entries), "anum": random.randrange(256)}


class Handler(SimpleXMLRPCRequestHandler):
    rpc_paths = ("/interface/xmlrpc",)


port = int(sys.argv[1])
server = SimpleXMLRPCServer(("127.0.0.1", port), Handler, logRequests=False, use_builtin_types=True)
server.register_function(login, "LJ.XMLRPC.login")
server.register_function(postevent, "LJ.XMLRPC.postevent")
print("LiveJournal stand-in at http://127.0.0.1:%d/interface/xmlrpc" % port, file=sys.stderr, flush=True)
server.serve_forever()
