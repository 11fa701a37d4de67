#!/usr/bin/env python3
# Stand-in of the remote-access relay (relay.example:3000), speaking the protocol of src/ClienteVNC/ClienteNatNet.cs:
# greeting, "AUTH natnet <password> <user>" from a sharing side or "... <user> <user to view>" from a viewing side,
# "AUTH OK" (password from settings.ini) or "AUTH FAIL"; a viewing session is paired with the waiting sharing session it
# names, both get "OPENVNC", then bytes pass both ways until either side closes.
import configparser, os, socket, sys, threading, time

cfg = configparser.ConfigParser()
cfg.read(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'settings.ini'))
SENHA = cfg['relay']['password']
PORTA = int(os.environ.get('RELAY_PORT', cfg['relay']['port']))
KEEPALIVE = b'AUTOKEEPALIVENATNET0X001'
esperando = {}  # sharing user -> (socket, event set when paired)
trava = threading.Lock()

def log(*a):
    print(time.strftime('%H:%M:%S'), *a, flush=True)

def passar(de, para, nome):
    total = 0
    try:
        while True:
            d = de.recv(65536)
            if not d:
                break
            if d != KEEPALIVE:
                para.sendall(d)
                total += len(d)
    except OSError:
        pass
    log(nome, total, 'bytes')
    for s in (de, para):
        try:
            s.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass

def sessao(s):
    try:
        s.sendall(b'NATNET RELAY')
        p = s.recv(1024).decode('ascii', 'replace').split()
        if not p:
            return s.close()
        if len(p) not in (4, 5) or p[:2] != ['AUTH', 'natnet'] or p[2] != SENHA:
            log('auth refused', p[3:])
            s.sendall(b'AUTH FAIL')
            return s.close()
        s.sendall(b'AUTH OK')
        # Each reply is read by the client in a single read: keep them apart.
        time.sleep(0.5)
        if len(p) == 4:
            pronto = threading.Event()
            with trava:
                esperando[p[3]] = (s, pronto)
            log('sharing', p[3])
            if not pronto.wait(120):
                with trava:
                    if esperando.get(p[3], (None,))[0] is s:
                        del esperando[p[3]]
                s.close()
            return
        for _ in range(150):
            with trava:
                par = esperando.pop(p[4], None)
            if par:
                break
            time.sleep(0.2)
        if not par:
            log('no sharing session for', p[4])
            return s.close()
        outro, pronto = par
        log('paired', p[3], '->', p[4])
        s.sendall(b'OPENVNC')
        outro.sendall(b'OPENVNC')
        pronto.set()
        threading.Thread(target=passar, args=(outro, s, p[4] + ' -> ' + p[3]), daemon=True).start()
        passar(s, outro, p[3] + ' -> ' + p[4])
    except OSError as e:
        log('session error', e)
        s.close()

srv = socket.socket()
srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
srv.bind(('127.0.0.1', PORTA))
srv.listen()
log('relay on 127.0.0.1:%d' % PORTA)
while True:
    c, _ = srv.accept()
    threading.Thread(target=sessao, args=(c,), daemon=True).start()
