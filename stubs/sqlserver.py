"""Stand-in for SQL Server: answers on 127.0.0.1:1433 the part of TDS that Mono's SqlClient sends and
runs the SQL in SQLite, in DATA/<catalog>.db. Usage: python3 stubs/sqlserver.py DATA"""
import decimal
import re
import socketserver
import sqlite3
import struct
import sys

sqlite3.register_converter('DECIMAL', lambda text: decimal.Decimal(text.decode()))


def env_change(kind, new):
    return struct.pack('<BHBB', 0xE3, len(new) + 3, kind, len(new)) + new + b'\0'


def done(count=0, status=0x11):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def column(values):
    first = (values or [''])[0]
    if isinstance(first, int):
        return b'\x26\4', lambda v: b'\4' + struct.pack('<i', v)
    if isinstance(first, decimal.Decimal):
        scale = max(-v.as_tuple().exponent for v in values)
        return bytes([0x6A, 17, 38, scale]), lambda v: bytes([17, v >= 0]) + int(abs(v).scaleb(scale)).to_bytes(16, 'little')
    return bytes.fromhex('e7401f0904d00034'), lambda v: struct.pack('<H', len(v) * 2) + v.encode('utf-16-le')


def parameters(data, pos=6):
    while pos < len(data):
        name, pos = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16-le')[1:], pos + 2 + 2 * data[pos]
        kind, size = data[pos], data[pos + 2]
        if kind == 0xE7:
            size = 7 + struct.unpack_from('<H', data, pos + 8)[0]
            yield name, data[pos + 10:pos + 3 + size].decode('utf-16-le')
        elif kind == 0x26:
            yield name, int.from_bytes(data[pos + 3:pos + 3 + size], 'little', signed=True)
        else:
            size = 2 + data[pos + 4]
            yield name, (1 if data[pos + 5] else -1) * int.from_bytes(data[pos + 6:pos + 3 + size], 'little') / 10 ** data[pos + 3]
        pos += 3 + size


def run(database, sql, values={}):
    for old, new in ('[dbo].', ''), ('INSERT [', 'INSERT INTO ['), ('@@ROWCOUNT', 'changes()'), ('scope_identity()', 'last_insert_rowid()'):
        sql = sql.replace(old, new)
    reply = b''
    for statement in re.split(r'\n(?=SELECT )', sql):
        cursor = database.execute(statement, values)
        rows = cursor.fetchall()
        if cursor.description:
            columns = [column([row[i] for row in rows]) for i in range(len(cursor.description))]
            reply += struct.pack('<BH', 0x81, len(columns))
            for (type_info, _), (name, *_) in zip(columns, cursor.description):
                reply += bytes(4) + b'\1\0' + type_info + bytes([len(name)]) + name.encode('utf-16-le')
            for row in rows:
                reply += b'\xd1' + b''.join(write(value) for (_, write), value in zip(columns, row))
        reply += done(len(rows) if cursor.description else cursor.rowcount)
    return reply + done(0, 0)


class Connection(socketserver.StreamRequestHandler):
    def handle(self):
        message = b''
        while header := self.rfile.read(8):
            message += self.rfile.read(struct.unpack('>H', header[2:4])[0] - 8)
            if header[1] & 1:
                reply, message = self.answer(header[0], message), b''
                for start in range(0, len(reply), 4000):
                    part = reply[start:start + 4000]
                    self.wfile.write(struct.pack('>BBHI', 4, start + 4000 >= len(reply), len(part) + 8, 0) + part)

    def answer(self, kind, data):
        body = data[struct.unpack('<I', data[:4])[0]:]
        if kind == 18:
            return struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 255) + bytes([10, 0, 0, 0, 0, 0, 2])
        if kind == 16:
            offset, size = struct.unpack('<HH', data[68:72])
            catalog = data[offset:offset + 2 * size].decode('utf-16-le')
            self.database = sqlite3.connect('%s/%s.db' % (sys.argv[1], catalog), detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None)
            return env_change(7, bytes.fromhex('0904d00034')) + bytes.fromhex('ad0a0001730b0003000a000000') + done(0, 0)
        if kind == 1:
            return run(self.database, body.decode('utf-16-le'))
        if kind == 3:
            (_, sql), _, *values = parameters(body)
            return run(self.database, sql, dict(values))
        self.database.execute({5: 'BEGIN', 7: 'COMMIT', 8: 'ROLLBACK'}[body[0]])
        return env_change(body[0] + 3, bytes(8 if body[0] == 5 else 0)) + done(0, 0)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection).serve_forever()
