#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for this library's tests and example.

It speaks as much of the TDS protocol as System.Data.SqlClient needs for this library (login
without encryption, SQL batches, sp_executesql calls with string and DateTime parameters,
result sets, row counts, errors) and runs every statement for real on one in-memory SQLite
database, rewriting the few T-SQL forms that the library's SQL uses.

    python3 stubs/sqlserver.py [--port N] [script.sql ...] [-- command ...]

It loads the T-SQL scripts (batches split on lines saying GO) and listens on 127.0.0.1
(port 1433 unless --port says otherwise). Given a command after '--', it runs that command
while it serves and exits with the command's exit code; without one it serves until stopped.
"""
import datetime, re, socketserver, sqlite3, struct, subprocess, sys, threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
database = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
lock = threading.Lock()
procedures = {}  # name -> (parameter names, body)


def convert(type_, value, style):
    """convert(char(8), date, 112) gives the date as yyyymmdd."""
    return str(value)[:10].replace("-", "") if style == 112 and value is not None else value


def now():
    return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S.%f")[:-3]


database.create_function("convert", 3, convert)
database.create_function("t_left", 2, lambda s, n: None if s is None else str(s)[:n])
database.create_function("t_right", 2, lambda s, n: None if s is None else str(s)[max(len(str(s)) - n, 0):])
database.create_function("getdate", 0, now)

TOKENS = re.compile(r"--[^\n]*|('(?:[^']|'')*')|(;)|([^';-]+|-)")
CREATE_PROCEDURE = re.compile(r"\s*create\s+proc(?:edure)?\s+(\w+)(.*?)\bas\b(.*)", re.I | re.S)
EXEC = re.compile(r"\s*exec(?:ute)?\s+(\w+)(.*)", re.I | re.S)


def statements(batch):
    """Splits a batch on ';'; outside string literals drops comments and rewrites left(, right( and N'."""
    result, current = [], ""
    for literal, semicolon, code in TOKENS.findall(batch):
        if semicolon:
            result.append(current)
            current = ""
            continue
        if code:
            code = re.sub(r"\b(left|right)\s*\(", r"t_\1(", code, flags=re.I)
        elif literal:
            current = re.sub(r"\bN$", "", current)
        current += code or literal
    result.append(current)
    return [s for s in result if s.strip()]


def run(statement, parameters):
    """Runs one statement; returns (column names or None, rows, rows affected or -1)."""
    match = CREATE_PROCEDURE.match(statement)
    if match:
        procedures[match.group(1).lower()] = (re.findall(r"@(\w+)", match.group(2)), match.group(3))
        return None, [], -1
    match = EXEC.match(statement)
    if match:
        if match.group(1).lower() not in procedures:
            raise LookupError("Could not find stored procedure '%s'." % match.group(1))
        names, body = procedures[match.group(1).lower()]
        arguments = [a.strip() for a in match.group(2).split(",") if a.strip()]
        values = [parameters[a[1:]] if a.startswith("@") else database.execute("select " + a).fetchone()[0]
                  for a in arguments]
        statement, parameters = body, dict(zip(names, values))
    cursor = database.execute(statement, parameters)
    if cursor.description is None:
        return None, [], cursor.rowcount
    rows = cursor.fetchall()
    return [column[0] for column in cursor.description], rows, len(rows)


def load(path):
    with open(path, encoding="utf-8-sig") as script:
        for batch in re.split(r"^\s*go\s*$", script.read(), flags=re.I | re.M):
            for statement in statements(batch):
                run(statement, {})


# --- TDS tokens ---

def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body


def done(status, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def error(message):
    return token(0xAA, struct.pack("<iBB", 50000, 1, 16) + us_varchar(message) + b_varchar("sqlserver.py")
                 + b_varchar("") + struct.pack("<i", 1))


def result_set(columns, rows):
    """COLMETADATA and ROWs: integer columns as INTN, every other column as NVARCHAR(4000)."""
    sizes = []
    for i in range(len(columns)):
        values = [row[i] for row in rows if row[i] is not None]
        if values and all(type(v) is int for v in values):
            sizes.append(4 if all(-2 ** 31 <= v < 2 ** 31 for v in values) else 8)
        else:
            sizes.append(0)
    out = struct.pack("<BH", 0x81, len(columns))
    for name, size in zip(columns, sizes):
        out += struct.pack("<IH", 0, 0x0001)
        out += bytes([0x26, size]) if size else struct.pack("<BH", 0xE7, 8000) + COLLATION
        out += b_varchar(name[:128])
    for row in rows:
        out += b"\xD1"
        for value, size in zip(row, sizes):
            if value is None:
                out += b"\x00" if size else b"\xFF\xFF"
            elif size:
                out += bytes([size]) + value.to_bytes(size, "little", signed=True)
            else:
                data = (value.hex() if isinstance(value, bytes) else str(value)).encode("utf-16-le")[:8000]
                out += struct.pack("<H", len(data)) + data
    return out


def execute(batch, parameters):
    """Runs a batch under the lock; returns the reply: per statement its result set and DONE."""
    replies = []
    with lock:
        try:
            for statement in statements(batch):
                columns, rows, count = run(statement, parameters)
                reply = result_set(columns, rows) if columns is not None else b""
                replies.append((reply, 0x10 if count >= 0 else 0, max(count, 0)))
        except Exception as e:
            return b"".join(r + done(0x01 | s, c) for r, s, c in replies) + error(str(e)) + done(0x02)
    if not replies:
        return done(0)
    last = len(replies) - 1
    return b"".join(r + done(s | (i < last), c) for i, (r, s, c) in enumerate(replies))


# --- TDS requests ---

def read_value(data, pos):
    """A parameter value: NVARCHAR or DATETIMN."""
    kind = data[pos]
    if kind == 0xE7:
        length = struct.unpack_from("<H", data, pos + 8)[0]
        if length == 0xFFFF:
            return None, pos + 10
        return data[pos + 10:pos + 10 + length].decode("utf-16-le"), pos + 10 + length
    if kind == 0x6F:
        if data[pos + 2] == 0:
            return None, pos + 3
        days, ticks = struct.unpack_from("<iI", data, pos + 3)
        value = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
        return value.strftime("%Y-%m-%d %H:%M:%S.%f")[:-3], pos + 11
    raise TypeError("Parameter type 0x%02X is not supported." % kind)


def sql_batch(data):
    return data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le"), {}


def rpc(data):
    """sp_executesql: the statement, its declarations, then the named parameters."""
    pos = struct.unpack_from("<I", data)[0]
    length = struct.unpack_from("<H", data, pos)[0]
    if length != 0xFFFF or struct.unpack_from("<H", data, pos + 2)[0] != 10:
        raise TypeError("Only sp_executesql is supported.")
    pos += 6
    values = []
    while pos < len(data):
        name = data[pos + 1:pos + 1 + 2 * data[pos]].decode("utf-16-le")
        value, pos = read_value(data, pos + 2 + 2 * data[pos])
        values.append((name.lstrip("@"), value))
    return values[0][1], dict(values[2:])


def prelogin_reply():
    options = [(0x00, bytes([12, 0, 0, 0, 0, 0])), (0x01, b"\x02")]  # version; encryption not supported
    head, body = b"", b""
    for kind, value in options:
        head += struct.pack(">BHH", kind, 5 * len(options) + 1 + len(body), len(value))
        body += value
    return head + b"\xFF" + body


def login_reply():
    collation = token(0xE3, b"\x07" + bytes([len(COLLATION)]) + COLLATION + b"\x00")
    login_ack = token(0xAD, b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("sqlserver.py") + bytes([12, 0, 0, 0]))
    return collation + login_ack + done(0)


class Connection(socketserver.BaseRequestHandler):
    def receive(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def receive_message(self):
        """Reassembles the packets of one request; returns its type and data."""
        data, status = b"", 0
        while not status & 0x01:
            kind, status, length = struct.unpack(">BBH", self.receive(8)[:4])
            data += self.receive(length - 8)
        return kind, data

    def send(self, reply):
        size = self.packet_size - 8
        for number, start in enumerate(range(0, max(len(reply), 1), size)):
            part = reply[start:start + size]
            last = start + size >= len(reply)
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, 8 + len(part), 0, (number + 1) % 256, 0) + part)

    def handle(self):
        self.packet_size = 4096
        try:
            while True:
                kind, data = self.receive_message()
                if kind == 0x12:
                    self.send(prelogin_reply())
                elif kind == 0x10:
                    self.packet_size = struct.unpack_from("<I", data, 8)[0] or 4096
                    self.send(login_reply())
                elif kind == 0x06:
                    self.send(done(0x20))
                else:
                    try:
                        request = sql_batch(data) if kind == 0x01 else rpc(data)
                    except Exception as e:
                        self.send(error(str(e)) + done(0x02))
                        continue
                    self.send(execute(*request))
        except (EOFError, ConnectionError):
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main(arguments):
    command = []
    if "--" in arguments:
        command = arguments[arguments.index("--") + 1:]
        arguments = arguments[:arguments.index("--")]
    port = 1433
    if arguments[:1] == ["--port"]:
        port, arguments = int(arguments[1]), arguments[2:]
    for path in arguments:
        load(path)
    server = Server(("127.0.0.1", port), Connection)
    if not command:
        server.serve_forever()
        return 0
    threading.Thread(target=server.serve_forever, daemon=True).start()
    return subprocess.call(command)


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
