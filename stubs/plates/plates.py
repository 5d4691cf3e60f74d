#!/usr/bin/env python3
# Stands in for the two serial force plates (device): one pseudo-terminal per plate that
# answers the plate protocol src/ speaks and streams 17-byte frames from the loads in the
# control file. Started by run-with-plates (format of the control file: see there).
# Usage: plates.py <control file> <left port link> <right port link>
import fcntl, os, select, sys, termios, time, tty

# Command codes, as in src/Solvira/Device/Platform/Internal/StaticVR/StaticVRByteCode.cs
GET_NAME, GET_FIRMWAREVERSION, STOP_DATAFLOW, START_DATAFLOW, SET_FREQUENCIES, \
    SET_HIGH_FREQUENCY, START_SOLVIRA_PROTOCOL = range(1, 8)
TICK_MS, TICK_WRAP = 0.010660413, 18761  # the plate's tick counter (TickInformation)


class Plate:
    def __init__(self, side, link):
        self.side, self.link, self.fd = side, link, None
        self.loads = [8.75] * 4  # rear-left, rear-right, front-right, front-left, in kg
        self.version = '2.0.0'
        self.low, self.high, self.high_mode = 25, 75, False
        self.flow, self.tick, self.due, self.buf = False, 0, 0.0, b''

    def plug(self, on):
        if on and self.fd is None:
            self.fd, self.slave = os.openpty()
            tty.setraw(self.slave)
            os.set_blocking(self.fd, False)
            tmp = self.link + '.new'
            os.symlink(os.ttyname(self.slave), tmp)
            os.replace(tmp, self.link)
            self.flow, self.high_mode, self.buf = False, False, b''
        elif not on and self.fd is not None:  # unplugged: the port vanishes
            os.unlink(self.link)
            os.close(self.fd)
            os.close(self.slave)
            self.fd = None

    def send(self, data):
        try:
            os.write(self.fd, data)
        except BlockingIOError:
            pass  # nobody reads the port: drop, as a wire would

    def receive(self):
        try:
            self.buf += os.read(self.fd, 256)
        except BlockingIOError:
            return
        while self.buf:
            code = self.buf[0]
            if code == SET_FREQUENCIES:
                if len(self.buf) < 3:
                    return
                self.low, self.high = self.buf[1] or self.low, self.buf[2] or self.high
                self.buf = self.buf[3:]
                continue
            self.buf = self.buf[1:]
            if code == GET_NAME:
                self.send(b'KFORCEPlate' + self.side.encode())
            elif code == GET_FIRMWAREVERSION:  # 16 characters, the model's version at 11..15
                self.send(('KFORCEPlate' + self.version).ljust(16)[:16].encode())
            elif code == STOP_DATAFLOW:
                self.flow = False
            elif code == START_DATAFLOW:
                if not self.flow:
                    self.due = time.monotonic()
                self.flow = True
            elif code == SET_HIGH_FREQUENCY:
                self.high_mode = True

    def stream(self, now, rest):
        period = 1.0 / (self.high if self.high_mode else self.low)
        if not self.flow or now < self.due:
            return
        self.due = max(self.due + period, now - period)
        self.tick = (self.tick + round(period * 1000 / TICK_MS)) % TICK_WRAP
        frame = b'\xff\xff\xfe' + self.tick.to_bytes(2, 'big')
        for kg in self.loads:
            frame += min(max(round((rest + kg) * 10000), 0), 0xFEFFFF).to_bytes(3, 'big')
        # The line holds at most two unread frames: a slower reader gets fresh frames, not old.
        if int.from_bytes(fcntl.ioctl(self.slave, termios.FIONREAD, bytes(4)), sys.byteorder) < 34:
            self.send(frame)


def read_control(path, plates, rest):
    try:
        with open(path) as f:
            lines = f.read().split('\n')[:-1]  # a line counts once its newline is written
    except OSError:
        return rest
    for line in lines:
        w = line.split()
        try:
            if len(w) == 2 and w[0] == 'rest':
                rest = float(w[1])
            elif len(w) == 3 and w[0] == 'version' and w[1] in plates:
                plates[w[1]].version = w[2]
            elif len(w) == 2 and w[0] in plates and w[1] in ('off', 'on'):
                plates[w[0]].plug(w[1] == 'on')
            elif len(w) == 5 and w[0] in plates:
                plates[w[0]].loads = [float(x) for x in w[1:]]
                plates[w[0]].plug(True)
        except ValueError:
            pass
    return rest


def main():
    control, parent = sys.argv[1], os.getppid()
    plates = {'L': Plate('L', sys.argv[2]), 'R': Plate('R', sys.argv[3])}
    for p in plates.values():
        p.plug(True)
    rest = read_control(control, plates, 300.0)  # rest: each sensor's reading, plate empty
    open(control + '.ready', 'w').close()
    last = time.monotonic()
    while os.getppid() == parent:  # ends with run-with-plates
        now = time.monotonic()
        if now - last > 0.05:
            rest, last = read_control(control, plates, rest), now
        live = [p for p in plates.values() if p.fd is not None]
        for p in live:
            p.stream(now, rest)
        wait = min([0.05] + [p.due - now for p in live if p.flow])
        for fd in select.select([p.fd for p in live], [], [], max(wait, 0))[0]:
            next(p for p in live if p.fd == fd).receive()

main()
