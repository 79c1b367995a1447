#!/bin/bash
# Configures and starts the local MariaDB (lower_case_table_names, TLS with a self-signed certificate),
# creates the database user of the shipped GestGareCMySQL.ini and loads the schema. Idempotent.
set -e
here="$(cd "$(dirname "$0")/.." && pwd)"
tls=/etc/mysql/gestgare-tls
if [ ! -f $tls/server-cert.pem ]; then
  mkdir -p $tls
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=GestGareCA" -keyout $tls/ca-key.pem -out $tls/ca.pem 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout $tls/server-key.pem -out $tls/server-req.pem 2>/dev/null
  openssl x509 -req -in $tls/server-req.pem -days 3650 -CA $tls/ca.pem -CAkey $tls/ca-key.pem -set_serial 01 -out $tls/server-cert.pem 2>/dev/null
  chown -R mysql:mysql $tls
fi
cp "$here/.ci/mariadb.cnf" /etc/mysql/mariadb.conf.d/60-gestgare.cnf
if ! mysqladmin ping --silent 2>/dev/null || [ "$(mysql -N -e 'select @@lower_case_table_names')" != "1" ]; then
  mysqladmin shutdown 2>/dev/null || true
  sleep 1
  if [ ! -f /var/lib/mysql/.gestgare-lctn ]; then
    # lower_case_table_names can only be set on a fresh data directory
    rm -rf /var/lib/mysql/*
    mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
    touch /var/lib/mysql/.gestgare-lctn
  fi
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -e "CREATE USER IF NOT EXISTS 'gestgare'@'localhost' IDENTIFIED BY 'gestgare';
CREATE USER IF NOT EXISTS 'gestgare'@'127.0.0.1' IDENTIFIED BY 'gestgare';
CREATE USER IF NOT EXISTS 'gestgare'@'%' IDENTIFIED BY 'gestgare';
GRANT ALL PRIVILEGES ON *.* TO 'gestgare'@'localhost' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO 'gestgare'@'127.0.0.1' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO 'gestgare'@'%' WITH GRANT OPTION;
FLUSH PRIVILEGES;"
for f in "$here"/database/*.sql; do
  [ -f "$f" ] || continue
  mysql < "$f"
done
