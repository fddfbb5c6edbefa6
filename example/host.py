#!/usr/bin/env python3
"""Plays the browser's part: registers the stand-in SigPlus driver in Mono's registry, starts
Evrinex.SigPlusExtLite under Mono on the current display, sends each JSON command given on the
command line as a native messaging frame and prints every framed reply.

  python3 example/host.py [--no-driver] [--wait SECONDS] '{"metadata":{"command":"Connect"}}' ...
"""
import json, os, shutil, struct, subprocess, sys, threading, time

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
BUILD = os.path.join(ROOT, "src", "bin", "Debug", "net48")
CLSID = "{69a40da3-4d42-11d0-86b0-0000c025864a}"


def register_driver(registry, dll):
    """Writes the driver's DLL path as the default value of its InprocServer32 key, or removes it."""
    key = os.path.join(registry, "LocalMachine", "software", "classes", "clsid", CLSID, "inprocserver32")
    values = os.path.join(key, "values.xml")
    if dll is None:
        if os.path.exists(values):
            os.remove(values)
        return
    os.makedirs(key, exist_ok=True)
    with open(values, "w") as f:
        f.write('<values>\n<value name=""\ntype="string">%s</value>\n</values>' % dll)


def launcher():
    """Mono runs the program under the name of the mono binary; a copy of it named after the program
    gives the process the name the program counts its copies by."""
    path = os.path.join(BUILD, "Evrinex.SigPlusExtLite")
    if not os.path.exists(path):
        shutil.copy(os.path.realpath(shutil.which("mono")), path)
    return path


def read_replies(stdout):
    while True:
        header = stdout.read(4)
        if len(header) < 4:
            return
        length = struct.unpack("<i", header)[0]
        print(stdout.read(length).decode("utf-8"), flush=True)


def main(args):
    wait = 2.0
    driver = True
    if "--no-driver" in args:
        args.remove("--no-driver")
        driver = False
    if "--wait" in args:
        i = args.index("--wait")
        wait = float(args[i + 1])
        del args[i:i + 2]
    env = dict(os.environ)
    env.setdefault("MONO_REGISTRY_PATH", os.path.join(ROOT, "src", "bin", "registry"))
    register_driver(env["MONO_REGISTRY_PATH"], os.path.join(BUILD, "AxSIGPLUSLib.dll") if driver else None)
    host = subprocess.Popen([launcher(), os.path.join(BUILD, "Evrinex.SigPlusExtLite.exe")], cwd=BUILD, env=env,
                            stdin=subprocess.PIPE, stdout=subprocess.PIPE)
    threading.Thread(target=read_replies, args=(host.stdout,), daemon=True).start()
    time.sleep(wait)
    for command in args:
        data = json.dumps(json.loads(command), ensure_ascii=False).encode("utf-8")
        try:
            host.stdin.write(struct.pack("<i", len(data)) + data)
            host.stdin.flush()
        except BrokenPipeError:
            break
        time.sleep(wait)
    try:
        host.stdin.close()
    except BrokenPipeError:
        pass
    host.wait(timeout=30)


if __name__ == "__main__":
    main(sys.argv[1:])
