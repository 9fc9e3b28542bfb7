#!/usr/bin/env python3
# Stands in for a device on a serial line: a Modbus RTU slave that answers from a register
# table, or a UPS that answers text commands from its state. It serves a pseudo-terminal linked
# at PORT, so a program opens PORT as if it were the real serial port.
#
# Usage: python3 device.py KIND PORT [TABLE]
#   e.g. python3 stubs/devices/device.py ph1100 /dev/ttyUSB0
#   Prints "ready PORT" once PORT can be opened; stop it with SIGTERM or SIGINT
#   (the PORT link is removed then).
#   Mono programs need LD_PRELOAD=.../libserialshim.so to open the pty (see serialshim.c).
#
# TABLE defaults to tables/KIND.txt next to this script. Table format:
#   text lines; '#' starts a comment; blank lines are ignored.
#   Each data line is "ADDR REG WORD [WORD ...]", all hex: the slave address (2 digits),
#   the first register (4 digits), then one 4-digit word per consecutive register.
#   Only addresses found in the table answer; one table may hold several addresses.
#     # address 04, registers 4E21..4E23
#     04 4E21 0001 00E6 1388
#
# Modbus RTU served: 03 (read holding registers) and 10 (write multiple registers).
# Missing registers get exception 02; bad CRC or unknown address get no reply.
#
# Kind ups: TABLE is a state file of "KEY VALUE" lines ('#' comments, blank lines ignored;
# the value is the rest of the line, a later line wins). Keys: input, fault, output (volts),
# load (%), input_frequency, output_frequency (Hz), battery (volts), temperature (C), status
# (the eight characters b7..b0), alarm (the G? text), charge (charge current, amps).
# Commands end in CR; replies:
#   Q1  "(input fault output load input_frequency battery temperature status\r", 47 characters
#       "(MMM.M NNN.N PPP.P QQQ RR.R SS.S TT.T b7b6b5b4b3b2b1b0\r"
#   F   "#output load battery output_frequency\r" as "#MMM.M QQQ SS.SS RR.R\r"
#   G?  "alarm\r"
#   X   "charge 00\r\n", the charge current as two hex digits then a field the program ignores
# A command whose keys are missing from the state gets no reply, and so do unknown commands.
#
# Each kind listens at one line speed (BAUDS); bytes sent at another speed are garbage to it and
# get no reply.

import os
import signal
import struct
import sys
import termios
import tty
from select import select

HERE = os.path.dirname(os.path.abspath(__file__))
IDLE = 0.1  # seconds a partial frame may sit without new bytes before it is dropped


def crc16(data):
    """Modbus CRC-16, returned as the two bytes sent on the line (low byte first)."""
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return struct.pack('<H', crc)


def load_table(path):
    """Returns {slave address: {register: word}}."""
    table = {}
    with open(path) as f:
        for line in f:
            fields = line.split('#', 1)[0].split()
            if not fields:
                continue
            addr, reg, words = int(fields[0], 16), int(fields[1], 16), fields[2:]
            regs = table.setdefault(addr, {})
            for i, w in enumerate(words):
                regs[reg + i] = int(w, 16)
    return table


def modbus_answer(table, frame):
    """Reply (without CRC) to one complete frame with a good CRC, or None for no reply."""
    addr, func = frame[0], frame[1]
    regs = table.get(addr)
    if regs is None:
        return None
    start, count = struct.unpack('>HH', frame[2:6])
    if func == 0x03:
        if not 1 <= count <= 125:
            return bytes([addr, 0x83, 0x03])
        words = [regs.get(start + i) for i in range(count)]
        if None in words:
            return bytes([addr, 0x83, 0x02])
        return bytes([addr, 0x03, 2 * count]) + struct.pack('>%dH' % count, *words)
    # 0x10: write multiple registers
    data = frame[7:-2]
    if count == 0 or len(data) != 2 * count:
        return bytes([addr, 0x90, 0x03])
    for i, w in enumerate(struct.unpack('>%dH' % count, data)):
        regs[start + i] = w
    return bytes(frame[:6])


def modbus_handler(table_path):
    table = load_table(table_path)

    def handle(buf):
        """Consumes complete frames from buf (a bytearray); returns the replies to send."""
        replies = []
        while len(buf) >= 2:
            func = buf[1]
            if func == 0x03:
                size = 8
            elif func == 0x10:
                if len(buf) < 7:
                    break
                size = 9 + buf[6]
            else:
                buf.clear()  # unknown function code
                break
            if len(buf) < size:
                break
            frame = bytes(buf[:size])
            if crc16(frame[:-2]) != frame[-2:]:
                del buf[0]  # resync one byte further on
                continue
            del buf[:size]
            reply = modbus_answer(table, frame)
            if reply is not None:
                replies.append(reply + crc16(reply))
        return replies

    return handle


UPS_REPLIES = {
    'Q1': lambda v: '(%05.1f %05.1f %05.1f %03d %04.1f %04.1f %04.1f %s\r' % (
        float(v['input']), float(v['fault']), float(v['output']), int(v['load']),
        float(v['input_frequency']), float(v['battery']), float(v['temperature']), v['status']),
    'F': lambda v: '#%05.1f %03d %05.2f %04.1f\r' % (
        float(v['output']), int(v['load']), float(v['battery']), float(v['output_frequency'])),
    'G?': lambda v: v['alarm'] + '\r',
    'X': lambda v: '%02X 00\r\n' % int(v['charge']),
}


def ups_handler(table_path):
    state = {}
    with open(table_path) as f:
        for line in f:
            fields = line.split('#', 1)[0].split(None, 1)
            if len(fields) == 2:
                state[fields[0]] = fields[1].strip()

    def handle(buf):
        """Answers each complete CR-ended command in buf."""
        replies = []
        while b'\r' in buf:
            end = buf.index(b'\r')
            command = bytes(buf[:end]).decode('ascii', 'replace')
            del buf[:end + 1]
            try:
                replies.append(UPS_REPLIES[command](state).encode('ascii'))
            except KeyError:
                pass  # unknown command or missing state: no reply
        return replies

    return handle


# KIND -> factory(table path) returning handle(buf) -> list of replies.
# A kind listed here uses its own handler; any other kind with a table uses Modbus.
HANDLERS = {'ups': ups_handler}

# KIND -> the line speed (baud) it listens at.
BAUDS = {'ups': 2400, 'ph1100': 19200, 'ph1000': 9600, 'pv2000pro': 9600, 'rs485': 19200, 'ep2000pro': 9600}


def make_handler(kind, table_path):
    if kind in HANDLERS:
        return HANDLERS[kind](table_path)
    if os.path.exists(table_path):
        return modbus_handler(table_path)
    sys.exit('device.py: no handler and no table %s for kind %s' % (table_path, kind))


def serve(master, handle, speed):
    buf = bytearray()
    while True:
        ready, _, _ = select([master], [], [], IDLE if buf else None)
        if not ready:
            buf.clear()  # partial frame went stale
            continue
        buf += os.read(master, 4096)
        if speed is not None and termios.tcgetattr(master)[5] != speed:
            buf.clear()  # the port was opened at another line speed
            continue
        for reply in handle(buf):
            os.write(master, reply)


def main():
    if len(sys.argv) not in (3, 4):
        sys.exit('usage: device.py KIND PORT [TABLE]')
    kind, port = sys.argv[1], sys.argv[2]
    table_path = sys.argv[3] if len(sys.argv) == 4 else os.path.join(HERE, 'tables', kind + '.txt')
    handle = make_handler(kind, table_path)

    master, slave = os.openpty()
    tty.setraw(slave)  # slave stays open, so the master never sees a hangup
    pts = os.ttyname(slave)
    if os.path.islink(port):
        os.unlink(port)  # stale link from an earlier run; a real device node is never touched
    os.symlink(pts, port)

    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    signal.signal(signal.SIGINT, lambda *_: sys.exit(0))
    try:
        print('ready', port, flush=True)
        serve(master, handle, getattr(termios, 'B%d' % BAUDS[kind]) if kind in BAUDS else None)
    finally:
        if os.path.islink(port) and os.readlink(port) == pts:
            os.unlink(port)


if __name__ == '__main__':
    main()
