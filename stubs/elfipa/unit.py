#!/usr/bin/env python3
"""Stand-in for an Elfipa scoring unit on a serial line (19200 8N1), on the device end of a pty pair made by
socat (see README.md, "Live service and scoring-unit drivers"). It reads the squad records the driver sends (field
byte 0x01-0x10, row '1'..'7', then the row text; row 1 carries "BAT.<n>"), and for each field shoots its squad:
every STEP seconds it adds one plate per occupied position and sends rows 2-7 as 66-byte result lines (bytes 34-58:
0x9F hit, 0xA0 miss, 0x20 not shot) and a row 8 with state 'G' (byte 9); after 25 plates it sends row 8 'F', which
closes the squad. Until it is sent the next squad of that field it repeats that closing row 8 (G, then F) every
REPEAT seconds: the driver keeps a previous state and a 15 s guard for each field, so a close that comes within
15 s of that field's last one is only taken from a later repeat. Usage: unit.py DEVICE [STEP_SECONDS]"""
import os, random, select, sys, time

dev = os.open(sys.argv[1], os.O_RDWR | os.O_NOCTTY)
step = float(sys.argv[2]) if len(sys.argv) > 2 else 0.5
REPEAT = 3.0
squads = {}  # field -> {"bat", "rows": {row: text}, "plates": {row: bytes}, "done", "sent": time of the last row 8 F}
buf = b""


def records(data):
    """Splits the received bytes into (field, row, text) records; returns them and the unfinished tail."""
    out, starts = [], [i for i in range(len(data) - 1) if 1 <= data[i] <= 16 and 0x31 <= data[i + 1] <= 0x37]
    for k, s in enumerate(starts):
        end = starts[k + 1] if k + 1 < len(starts) else len(data)
        if k + 1 == len(starts) and end - s < 66:
            return out, data[s:]
        out.append((data[s], data[s + 1] - 0x30, data[s:end]))
    return out, b""


def line(field, row, text):
    return (bytes([field, 0x30 + row]) + text)[:66].ljust(66, b" ")


while True:
    if select.select([dev], [], [], step)[0]:
        buf += os.read(dev, 4096)
        recs, buf = records(buf)
        for field, row, text in recs:
            if row == 1:
                bat = text[2:].split(b"SQ.")[0]
                if field not in squads or squads[field]["bat"] != bat:
                    squads[field] = {"bat": bat, "rows": {}, "plates": {}, "done": False, "sent": 0.0}
            elif field in squads and not squads[field]["done"] and text[6:29].strip():
                squads[field]["rows"].setdefault(row, text[2:34].ljust(32, b" "))
                squads[field]["plates"].setdefault(row, b"")
    for field, sq in squads.items():
        if sq["done"] and time.time() - sq["sent"] >= REPEAT:
            os.write(dev, line(field, 8, b"FFFFFFFG"))
            time.sleep(0.25)
            os.write(dev, line(field, 8, b"FFFFFFFF"))
            sq["sent"] = time.time()
        if sq["done"] or not sq["rows"]:
            continue
        for row, names in sorted(sq["rows"].items()):
            sq["plates"][row] += random.choice([b"\x9f", b"\x9f", b"\x9f", b"\xa0"])
            os.write(dev, line(field, row, names + sq["plates"][row].ljust(25, b" ")))
            time.sleep(0.25)
        full = all(len(p) >= 25 for p in sq["plates"].values())
        os.write(dev, line(field, 8, b"FFFFFFFG"))
        if full:
            time.sleep(0.25)
            os.write(dev, line(field, 8, b"FFFFFFFF"))
            sq["done"] = True
            sq["sent"] = time.time()
