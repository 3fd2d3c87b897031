# Stand-in for SQL Server, not SQL Server: answers on 127.0.0.1:1433 the TDS 7.4 that System.Data.SqlClient
# sends and runs its SQL in SQLite (in memory); bigint columns only. Prints each batch and call on stderr.
# Usage: python3 stubs/sqlserver.py pubs.sql [bigtable.csv ...]
import csv, os, re, socket, sqlite3, struct, sys

db = sqlite3.connect(':memory:', isolation_level=None)
types, procs = {}, {}


def insert(table, rows):
    for row in rows:
        db.execute(f'INSERT INTO {table} VALUES ({",".join("?" * len(row))})', row)


def result(cursor, done):
    names, rows = [c[0] for c in cursor.description], cursor.fetchall()
    out = b'\x81' + struct.pack('<H', len(names))
    for name in names:
        out += struct.pack('<IHBB', 0, 1, 0x26, 8) + bvarchar(name)
    for row in rows:
        out += b'\xd1' + b''.join(b'\x00' if v is None else b'\x08' + struct.pack('<q', v) for v in row)
    return out + struct.pack('<BHHQ', done, 0x10, 0xC1, len(rows))


def bvarchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def rpc(data):
    at = 0

    def take(n):
        nonlocal at
        at += n
        return data[at - n:at]

    def name(size=1):
        return take(int.from_bytes(take(size), 'little') * 2).decode('utf-16-le')

    proc, _, tables = name(2), take(2), {}
    body = procs[proc]
    while at < len(data):
        param, _ = name(), take(2)
        type_name = '.'.join([name(), name(), name()][1:])
        for _ in range(int.from_bytes(take(2), 'little')):
            take(8), name()
        take(1)
        rows = []
        while take(1) == b'\x01':
            rows.append(tuple(int.from_bytes(v, 'little', signed=True) if v else None
                              for v in (take(take(1)[0]) for _ in types[type_name])))
        tables[param], table = rows, param[1:]
        db.execute(f'DROP TABLE IF EXISTS temp.{table}')
        db.execute(f'CREATE TEMP TABLE {table} ({",".join(types[type_name])})')
        insert(table, rows)
        body = body.replace(param, table)
    print(proc, *(f'{k}={v}' for k, v in tables.items()), file=sys.stderr)
    return result(db.execute(body), 0xFE)


def answer(kind, data):
    if kind == 18:
        return bytes([0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 255,
                      16, 0, 0, 0, 0, 0, 2, 0, 0])
    done = struct.pack('<BHHQ', 0xFD, 0, 0, 0)
    if kind == 16:
        ack = b'\x01\x74\x00\x00\x04' + bvarchar('stub') + bytes([16, 0, 0, 0])
        return b'\xad' + struct.pack('<H', len(ack)) + ack + done
    data = data[int.from_bytes(data[:4], 'little'):]
    if kind == 1:
        sql = data.decode('utf-16-le')
        print(sql, file=sys.stderr)
        return result(db.execute(sql), 0xFD)
    if kind == 3:
        return rpc(data)
    request, xact = int.from_bytes(data[:2], 'little'), bytes(8)
    db.execute({5: 'BEGIN', 7: 'COMMIT', 8: 'ROLLBACK'}[request])
    if request == 5:
        return b'\xe3\x0b\x00\x08\x08' + xact + b'\x00' + done
    return b'\xe3\x0b\x00' + bytes([request + 2, 0, 8]) + xact + done


for path in sys.argv[1:]:
    if path.endswith('.csv'):
        insert(os.path.splitext(os.path.basename(path))[0], csv.reader(open(path)))
        continue
    for batch in re.split(r'^GO\s*$', open(path).read(), flags=re.M | re.I):
        if m := re.match(r'\s*CREATE TYPE (\S+) AS TABLE \((.*)\)', batch, re.I | re.S):
            types[m[1]] = m[2].split(',')
        elif m := re.match(r'\s*CREATE PROCEDURE (\S+).*?\sAS\s(.*)', batch, re.I | re.S):
            procs[m[1]] = m[2]
        elif batch.strip():
            db.execute(batch)

server = socket.create_server(('127.0.0.1', 1433))
while True:
    connection = server.accept()[0]
    with connection, connection.makefile('rb') as stream:
        while header := stream.read(8):
            kind, data = header[0], stream.read(struct.unpack('>H', header[2:4])[0] - 8)
            while not header[1] & 1:
                header = stream.read(8)
                data += stream.read(struct.unpack('>H', header[2:4])[0] - 8)
            reply = answer(kind, data)
            while True:
                part, reply = reply[:4088], reply[4088:]
                connection.sendall(struct.pack('>BBHHBB', 4, 0 if reply else 1, len(part) + 8, 0, 1, 0) + part)
                if not reply:
                    break
