#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server, a host program that can't run here: speaks just enough TDS 7.4
# for a login and SQL batches, and runs each batch on SQLite, one file NAME.db per database.
# Usage: python3 stubs/sqlserver.py PORT USER PASSWORD
import socketserver, sqlite3, struct, sys

PORT, USER, PASSWORD = int(sys.argv[1]), sys.argv[2], sys.argv[3]


def text(value, size='B'):
    return struct.pack('<' + size, len(value)) + value.encode('utf-16-le')


def done(status=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def error(number, message):
    body = struct.pack('<iBB', number, 1, 16) + text(message, 'H') + text('sqlserver') + text('') + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


class Handler(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b''
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                raise EOFError
            data += part
        return data

    def message(self):
        body, status = b'', 0
        while not status & 1:
            kind, status, length = struct.unpack('>BBH4x', self.read(8))
            body += self.read(length - 8)
        return kind, body

    def reply(self, body):
        self.request.sendall(struct.pack('>BBHHBB', 4, 1, len(body) + 8, 0, 1, 0) + body)

    def login(self, body):
        def field(index):
            offset, count = struct.unpack_from('<HH', body, 36 + 4 * index)
            return body[offset:offset + 2 * count]
        user = field(1).decode('utf-16-le')
        password = bytes(((b ^ 0xA5) >> 4) | ((b ^ 0xA5) & 15) << 4 for b in field(2)).decode('utf-16-le')
        if (user, password) != (USER, PASSWORD):
            return None, error(18456, f"Login failed for user '{user}'.") + done(0x02)
        database = sqlite3.connect((field(8).decode('utf-16-le') or 'master') + '.db', isolation_level=None)
        ack = b'\x01\x74\x00\x00\x04' + text('sqlserver') + bytes([16, 0, 0, 0])
        return database, struct.pack('<BH', 0xAD, len(ack)) + ack + done()

    def handle(self):
        database = None
        try:
            while True:
                kind, body = self.message()
                if kind == 0x12:
                    self.reply(bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2]))
                elif kind == 0x10:
                    database, answer = self.login(body)
                    self.reply(answer)
                elif kind == 0x01:
                    changes = database.total_changes
                    try:
                        database.executescript(body[struct.unpack_from('<I', body)[0]:].decode('utf-16-le'))
                        self.reply(done(0x10, database.total_changes - changes))
                    except sqlite3.Error as err:
                        self.reply(error(50000, str(err)) + done(0x02))
                else:
                    self.reply(done())
        except (EOFError, ConnectionError):
            pass


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(('127.0.0.1', PORT), Handler).serve_forever()
