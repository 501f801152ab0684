#!/bin/sh
# Starts / stops a private MariaDB server for the motor database tests (needs Debian's mariadb-server installed).
#   tests/db.sh start   new data folder, server on 127.0.0.1, database + user, schema and test rows loaded
#   tests/db.sh stop    shuts the server down
# The tests (TestStore.UseMotorDatabase) connect to 127.0.0.1:$KMM_TEST_MOTORDB_PORT (3306), database motordb,
# user kmm, password kmm. KMM_TEST_MOTORDB_DIR (/tmp/kmm-motordb) holds the data folder, socket, pid and log file.
set -e

ROOT=$(cd "$(dirname "$0")/.." && pwd)
PORT=${KMM_TEST_MOTORDB_PORT:-3306}
DATABASE=motordb
DBUSER=kmm
PASSWORD=kmm
DIR=${KMM_TEST_MOTORDB_DIR:-/tmp/kmm-motordb}
SOCKET=$DIR/mysqld.sock

client() { mariadb --no-defaults --socket="$SOCKET" -uroot "$@"; }
answers() { mariadb-admin --no-defaults --socket="$SOCKET" -uroot ping >/dev/null 2>&1; }

stop() {
    if answers; then
        pid=$(cat "$DIR/mysqld.pid")
        mariadb-admin --no-defaults --socket="$SOCKET" -uroot shutdown
        i=0
        while kill -0 "$pid" 2>/dev/null && [ $i -lt 150 ]; do i=$((i + 1)); sleep 0.2; done
    fi
}

start() {
    stop
    rm -rf "$DIR/data"
    mkdir -p "$DIR/data"
    mariadb-install-db --no-defaults --datadir="$DIR/data" --user=root --auth-root-authentication-method=normal \
        --skip-test-db >"$DIR/install.log" 2>&1 || { cat "$DIR/install.log"; exit 1; }
    setsid mariadbd --no-defaults --datadir="$DIR/data" --socket="$SOCKET" --pid-file="$DIR/mysqld.pid" \
        --bind-address=127.0.0.1 --port="$PORT" --user=root --skip-name-resolve --log-error="$DIR/error.log" \
        </dev/null >/dev/null 2>&1 &
    i=0
    until answers; do
        i=$((i + 1))
        if [ $i -gt 60 ]; then cat "$DIR/error.log"; exit 1; fi
        sleep 0.5
    done
    client <<EOF
CREATE DATABASE $DATABASE CHARACTER SET utf8mb4;
CREATE USER '$DBUSER'@'%' IDENTIFIED BY '$PASSWORD';
GRANT SELECT ON $DATABASE.* TO '$DBUSER'@'%';
EOF
    client "$DATABASE" <"$ROOT/projects/Zalretec.KMM/KMM/MotorDB/MySQL/MotorDB.sql"
    client "$DATABASE" <"$ROOT/tests/Zalretec.KMM.Tests/Data/motordb-rows.sql"
    echo "MariaDB answers on 127.0.0.1:$PORT (database $DATABASE, user $DBUSER)"
}

case "$1" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
