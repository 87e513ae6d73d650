"""Stand-in for SQL Server: answers on 127.0.0.1:1433 the part of TDS that Mono's SqlClient sends
and runs the SQL in SQLite, one file a catalog. Usage: python3 stubs/sqlserver.py DATA"""
import decimal
import re
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes.fromhex('0904d00034')
sqlite3.register_adapter(decimal.Decimal, str)
sqlite3.register_converter('DECIMAL', lambda text: decimal.Decimal(text.decode()))


def env_change(kind, new):
    return struct.pack('<BHBB', 0xE3, len(new) + 3, kind, len(new)) + new + b'\0'


def done(count, more=0):
    return struct.pack('<BHHQ', 0xFD, 0x10 | more, 0, count)


def column(values):
    value = values[0] if values else ''
    if isinstance(value, int):
        return b'\x26\4', lambda v: b'\4' + struct.pack('<i', v)
    if isinstance(value, decimal.Decimal):
        scale = max(-v.as_tuple().exponent for v in values)
        return bytes([0x6A, 17, 38, scale]), lambda v: bytes([17, v >= 0]) + int(abs(v).scaleb(scale)).to_bytes(16, 'little')
    return b'\xe7\x40\x1f' + COLLATION, lambda v: struct.pack('<H', len(v) * 2) + v.encode('utf-16-le')


def parameter(data, pos):
    kind, size = data[pos], data[pos + 2]
    if kind == 0xE7:
        size = struct.unpack_from('<H', data, pos + 8)[0]
        return data[pos + 10:pos + 10 + size].decode('utf-16-le'), pos + 10 + size
    if kind == 0x26:
        return int.from_bytes(data[pos + 3:pos + 3 + size], 'little', signed=True), pos + 3 + size
    size = data[pos + 4]
    value = decimal.Decimal(int.from_bytes(data[pos + 6:pos + 5 + size], 'little')).scaleb(-data[pos + 3])
    return value if data[pos + 5] else -value, pos + 5 + size


class Connection(socketserver.StreamRequestHandler):
    def send(self, reply):
        for start in range(0, len(reply), 4000):
            part = reply[start:start + 4000]
            self.wfile.write(struct.pack('>BBHI', 4, start + 4000 >= len(reply), len(part) + 8, 0) + part)

    def run(self, sql, params):
        for old, new in ('[dbo].', ''), ('INSERT [', 'INSERT INTO ['), ('@@ROWCOUNT', 'changes()'), ('scope_identity()', 'last_insert_rowid()'):
            sql = sql.replace(old, new)
        statements = re.split(r'\n(?=SELECT )', sql)
        reply = b''
        for number, statement in enumerate(statements, 1):
            cursor = self.database.execute(statement, params)
            more = number < len(statements)
            rows = cursor.fetchall()
            if cursor.description:
                columns = [column([row[i] for row in rows]) for i in range(len(cursor.description))]
                reply += b'\x81' + struct.pack('<H', len(columns))
                for (type_info, _), (name, *_) in zip(columns, cursor.description):
                    reply += b'\0\0\0\0\1\0' + type_info + bytes([len(name)]) + name.encode('utf-16-le')
                for row in rows:
                    reply += b'\xd1' + b''.join(write(value) for (_, write), value in zip(columns, row))
            reply += done(len(rows) if cursor.description else cursor.rowcount, more)
        return reply

    def handle(self):
        while True:
            data = b''
            while not data or not header[1] & 1:
                header = self.rfile.read(8)
                if len(header) < 8:
                    return
                data += self.rfile.read(struct.unpack('>H', header[2:4])[0] - 8)
            kind = header[0]
            if kind == 18:
                self.send(struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 255) + bytes([10, 0, 0, 0, 0, 0, 2]))
            elif kind == 16:
                offset, size = struct.unpack('<HH', data[68:72])
                catalog = data[offset:offset + 2 * size].decode('utf-16-le')
                self.database = sqlite3.connect('%s/%s.db' % (sys.argv[1], catalog), detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None)
                self.send(env_change(7, COLLATION) + bytes.fromhex('ad0a0001730b0003000a000000') + done(0))
            else:
                data = data[struct.unpack('<I', data[:4])[0]:]
                if kind == 1:
                    self.send(self.run(data.decode('utf-16-le'), {}))
                elif kind == 3:
                    pos, params = 6, []
                    while pos < len(data):
                        name = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16-le')
                        value, pos = parameter(data, pos + 2 + 2 * data[pos])
                        params.append((name[1:], value))
                    self.send(self.run(params[0][1], dict(params[2:])))
                elif kind == 14:
                    self.database.execute({5: 'BEGIN', 7: 'COMMIT', 8: 'ROLLBACK'}[data[0]])
                    self.send(env_change(data[0] + 3, bytes(8 if data[0] == 5 else 0)) + done(0))


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection).serve_forever()
