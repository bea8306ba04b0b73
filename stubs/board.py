#!/usr/bin/env python3
"""Stand-in for the instrument board: its console port, its RS485 port and its Modbus TCP port.

    python3 stubs/board.py [CONSOLE_LINK RS485_LINK [TCP_PORT]]   (defaults /dev/ttyS90 /dev/ttyS91 1502)

Two pseudo-terminals are linked at the two paths; a program opens the links as serial ports.
Both ports and the TCP port share one state: five DAC values, the ASTM/Saybolt multipliers and
offsets, and the RTU address. Console (115200 8N1): start-up lines and CONSOLE READY after each
open, NAME=value / NAME commands, DONO, DOLC and DOCC. RS485: the proprietary ASCII commands DT,
E1, E2, EL, EF, and Modbus RTU at the RTU address; Modbus TCP serves the same registers on
127.0.0.1. Python standard library only; it serves until killed.
"""
import ctypes
import os
import select
import signal
import socket
import struct
import sys
import termios
import time
import tty

COLOURS = ["B", "G", "Y", "R", "IR"]
DAC_NAMES = ["DACBLVAL", "DACGRVAL", "DACYLVAL", "DACRDVAL", "DACIRVAL"]
FILTERS = ["VG9", "OG515", "OG590", "RG630"]
FIRMWARE_REV = 110
REG_COUNT = 100
REG_FLOATS = 10              # 40011 is holding offset 10: eleven floats, two registers each
RESET_DELAY = 0.2            # the real board restarts on the DTR pulse that opening the port gives
FRAME_GAP = 0.02             # silence that ends a Modbus RTU frame
LINE_GAP = 0.2               # the start-up text comes in two parts, split inside the ready line
IN_OPEN, IN_CLOSE = 0x20, 0x18
libc = ctypes.CDLL(None, use_errno=True)


class Board:
    def __init__(self):
        self.dac = [2048] * 5
        self.params = {"ASMTMUL": 1.0, "ASMTOFF": 0.0, "SBMUL": 1.0, "SBOFF": 0.0}
        self.rtu = 1
        self.regs = [0] * REG_COUNT

    # ---- settings ------------------------------------------------------------------------
    def get(self, name):
        if name in DAC_NAMES:
            return str(self.dac[DAC_NAMES.index(name)])
        if name in self.params:
            return "%g" % self.params[name]
        if name == "SETRTU":
            return str(self.rtu)
        return None

    def set(self, name, text):
        try:
            if name in DAC_NAMES:
                value = int(text)
                if not 0 <= value <= 4095:
                    return False
                self.dac[DAC_NAMES.index(name)] = value
            elif name in self.params:
                self.params[name] = float(text)
            elif name == "SETRTU":
                value = int(text)
                if not 1 <= value <= 255:
                    return False
                self.rtu = value
            else:
                return False
        except ValueError:
            return False
        return True

    # ---- measurement -----------------------------------------------------------------------
    def measurement(self):
        """Bc, Gc, Yc, Rc, IRc, X, Y, Z, HazeT, ASTM, Saybolt."""
        bc, gc, yc, rc, irc = [d / 100.0 for d in self.dac]
        astm = self.params["ASMTMUL"] * yc / 10 + self.params["ASMTOFF"]
        saybolt = self.params["SBMUL"] * (30 - bc) + self.params["SBOFF"]
        return [bc, gc, yc, rc, irc, bc + gc, gc + yc, yc + rc, irc / 10, astm, saybolt]

    def register(self, offset):
        if offset == 0:
            return FIRMWARE_REV
        if REG_FLOATS <= offset < REG_FLOATS + 22:
            raw = struct.pack(">f", self.measurement()[(offset - REG_FLOATS) // 2])
            return struct.unpack(">HH", raw)[(offset - REG_FLOATS) % 2]
        return self.regs[offset]

    # ---- console ---------------------------------------------------------------------------
    def colour_values(self, fmt):
        return ", ".join("%s=%s" % (c, "?" if d == 0 else fmt(d)) for c, d in zip(COLOURS, self.dac))

    def console_command(self, line):
        """Yields reply lines; a None asks the caller to wait for the next CR first."""
        yield line
        if line == "DONO":
            yield "Normal Operation started"
            yield "Probe values: " + self.colour_values(lambda d: str(2 * d))
            yield "Reference values: " + self.colour_values(lambda d: str(3 * d))
            yield "Normal Operation finished"
        elif line == "DOLC":
            yield "Level Calibration started"
            yield "Results: " + self.colour_values(lambda d: "%.2f" % (d / 4095.0 * 100))
            yield "Level Calibration finished"
        elif line == "DOCC":
            for f, name in enumerate(FILTERS):
                yield "Please change filter and press any key..."
                yield None
                yield "B,G,Y,R values calculated for filter " + name
                yield "PART1: F=%d, GAIN=%d, " % (f, f + 1) + ", ".join(
                    "C%d=%g" % (j, (f + 1) * (j + 1) / 10.0) for j in range(4))
                yield "PART2: " + ", ".join(
                    "%s%s=%s" % (c, k, "?" if d == 0 else (m * d + f))
                    for c, d in zip(COLOURS[:4], self.dac[:4]) for k, m in (("p", 2), ("r", 3)))
                yield "PART3: " + ", ".join(
                    "%sl=%s" % (c, "?" if d == 0 else "%g" % (d * (f + 1) / 1000.0))
                    for c, d in zip(COLOURS[:4], self.dac[:4]))
            yield "Chromatic Calibration finished"
        elif "=" in line:
            name, text = line.split("=", 1)
            yield "OK" if self.set(name.strip(), text.strip()) else "ERROR"
        else:
            value = self.get(line)
            yield "ERROR" if value is None else "%s: %s" % (line, value)

    # ---- RS485 ASCII -----------------------------------------------------------------------
    def ascii_reply(self, cmd):
        m = self.measurement()
        values = {"DT": [0], "E1": [m[9]], "E2": [m[10]], "EL": m[5:11], "EF": m[5:11] + m[0:5]}
        if cmd not in values:
            return None
        return "%s=%s;" % (cmd, ":".join("%05d" % int(round(v * 100)) for v in values[cmd]))

    # ---- Modbus ----------------------------------------------------------------------------
    def modbus(self, pdu):
        """Answers a request PDU (function and data) with a reply PDU."""
        func = pdu[0]

        def error(code):
            return bytes([func | 0x80, code])

        if func in (0x03, 0x04) and len(pdu) >= 5:
            addr, count = struct.unpack(">HH", pdu[1:5])
            if count < 1 or addr + count > REG_COUNT:
                return error(0x02)
            data = b"".join(struct.pack(">H", self.register(a)) for a in range(addr, addr + count))
            return bytes([func, len(data)]) + data
        if func == 0x06 and len(pdu) >= 5:
            addr, value = struct.unpack(">HH", pdu[1:5])
            values = [value]
        elif func == 0x10 and len(pdu) >= 6:
            addr, count = struct.unpack(">HH", pdu[1:5])
            values = list(struct.unpack(">%dH" % count, pdu[6:6 + 2 * count]))
        elif func == 0x14 and len(pdu) >= 3:
            length = struct.unpack(">H", pdu[1:3])[0]
            return pdu[:3 + length]
        else:
            return error(0x01)
        if addr + len(values) > REG_COUNT:
            return error(0x02)
        if any(a == 0 or REG_FLOATS <= a < REG_FLOATS + 22 for a in range(addr, addr + len(values))):
            return error(0x03)
        self.regs[addr:addr + len(values)] = values
        return pdu[:5]


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


class Port:
    """One pty linked at a path; connected while a program holds the other end.

    The opens and closes of the other end are counted from inotify events, in order, so a
    program that closes the port and opens it again at once is seen opening it anew (it gets
    its start-up lines again), however fast it does so.
    """

    def __init__(self, board, link):
        self.board = board
        self.link = link
        self.master, slave = os.openpty()
        tty.setraw(slave)
        self.settings = termios.tcgetattr(slave)
        name = os.ttyname(slave)
        if os.path.islink(link):
            os.unlink(link)
        os.symlink(name, link)
        os.close(slave)
        self.watch = libc.inotify_init1(os.O_NONBLOCK)
        libc.inotify_add_watch(self.watch, name.encode(), IN_OPEN | IN_CLOSE)
        self.holders = 0
        self.buffer = b""
        self.last_rx = 0.0
        self.ready_at = None

    @property
    def connected(self):
        return self.holders > 0

    def send(self, data):
        try:
            os.write(self.master, data)
        except OSError:
            pass

    def poll(self, now):
        """Follows the opens and closes of the other end and reads what arrived."""
        try:
            events = os.read(self.watch, 4096)
        except BlockingIOError:
            events = b""
        for i in range(0, len(events), 16):
            mask = struct.unpack_from("iIII", events, i)[1]
            if mask & IN_OPEN:
                self.holders += 1
                if self.holders == 1:
                    self.buffer = b""
                    self.opened(now)
            elif mask & IN_CLOSE:
                self.holders -= 1
        if not self.connected:
            if events:
                # A pty keeps 8 data bits and no parity whatever is asked, and glibc refuses a
                # 7E2 setting there unless the speed changes too; so once the port is free, the
                # line goes back to the settings it was made with (set through the master).
                termios.tcsetattr(self.master, termios.TCSANOW, self.settings)
            return
        if self.ready_at is not None and now >= self.ready_at:
            self.ready_at = None
            self.ready()
        p = select.poll()
        p.register(self.master, select.POLLIN)
        if p.poll(0):
            try:
                data = os.read(self.master, 4096)
            except OSError:
                return
            self.buffer += data
            self.last_rx = now
        self.process(now)

    def opened(self, now):
        pass

    def ready(self):
        pass


class ConsolePort(Port):
    def opened(self, now):
        self.waiting = None
        self.startup = [b"Board stand-in starting\r\nSelf test passed\r\nCONSOLE ", b"READY\r\n"]
        self.ready_at = now + RESET_DELAY

    def ready(self):
        # A serial line delivers text over time, so a reader may see half of a line alone.
        self.send(self.startup.pop(0))
        if self.startup:
            self.ready_at = time.monotonic() + LINE_GAP

    def process(self, now):
        while b"\r" in self.buffer:
            line, self.buffer = self.buffer.split(b"\r", 1)
            line = line.decode("ascii", "replace").strip()
            if self.waiting is None:
                if not line:
                    continue
                self.waiting = self.board.console_command(line)
            self.run()

    def run(self):
        for reply in self.waiting:
            if reply is None:
                return
            self.send(reply.encode("ascii") + b"\r\n")
        self.waiting = None


class Rs485Port(Port):
    def process(self, now):
        while self.buffer:
            if chr(self.buffer[0]).isalpha():
                if b"\r" not in self.buffer:
                    return
                cmd, self.buffer = self.buffer.split(b"\r", 1)
                reply = self.board.ascii_reply(cmd.decode("ascii", "replace").strip().upper())
                if reply is not None:
                    self.send(reply.encode("ascii"))
            else:
                if now - self.last_rx < FRAME_GAP:
                    return
                frame, self.buffer = self.buffer, b""
                if len(frame) < 4 or frame[0] != self.board.rtu:
                    continue
                if crc16(frame[:-2]) != struct.unpack("<H", frame[-2:])[0]:
                    continue
                reply = bytes([frame[0]]) + self.board.modbus(frame[1:-2])
                self.send(reply + struct.pack("<H", crc16(reply)))


class TcpClient:
    def __init__(self, board, sock):
        self.board = board
        self.sock = sock
        self.buffer = b""

    def receive(self):
        data = self.sock.recv(4096)
        if not data:
            return False
        self.buffer += data
        while len(self.buffer) >= 7:
            tid, pid, length, unit = struct.unpack(">HHHB", self.buffer[:7])
            if len(self.buffer) < 6 + length:
                break
            pdu, self.buffer = self.buffer[7:6 + length], self.buffer[6 + length:]
            if unit != self.board.rtu or not pdu:
                continue
            reply = self.board.modbus(pdu)
            self.sock.sendall(struct.pack(">HHHB", tid, 0, len(reply) + 1, unit) + reply)
        return True


def main(argv):
    console_link = argv[1] if len(argv) > 1 else "/dev/ttyS90"
    rs485_link = argv[2] if len(argv) > 2 else "/dev/ttyS91"
    tcp_port = int(argv[3]) if len(argv) > 3 else 1502

    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    board = Board()
    ports = [ConsolePort(board, console_link), Rs485Port(board, rs485_link)]
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", tcp_port))
    server.listen(5)
    clients = {}
    print("board: console %s, rs485 %s, modbus tcp 127.0.0.1:%d" % (console_link, rs485_link, tcp_port), flush=True)
    try:
        while True:
            p = select.poll()
            fds = [server.fileno()] + list(clients) + [port.watch for port in ports]
            for fd in fds + [port.master for port in ports if port.connected]:
                p.register(fd, select.POLLIN)
            events = p.poll(5)
            now = time.monotonic()
            for port in ports:
                port.poll(now)
            for fd, _ in events:
                if fd == server.fileno():
                    conn, _ = server.accept()
                    clients[conn.fileno()] = TcpClient(board, conn)
                elif fd in clients:
                    try:
                        alive = clients[fd].receive()
                    except OSError:
                        alive = False
                    if not alive:
                        clients.pop(fd).sock.close()
    except KeyboardInterrupt:
        pass
    finally:
        for port in ports:
            if os.path.islink(port.link):
                os.unlink(port.link)


if __name__ == "__main__":
    main(sys.argv)
