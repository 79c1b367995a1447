#!/bin/bash
# Stand-ins of outside servers and devices, set up on this machine (README.md, "Live service and scoring-unit drivers").
# Run as root after .ci/setup-db.sh; idempotent.
#  - live server (005 GestGare25Live): the host name the service names points here (hosts file); its login
#    (root / YOUR_PASSWORD, as the service's connection string names them) works over TCP; local_infile on;
#    the live schema (stubs/liveserver/liveserver.sql) loaded into the database named after the club code.
#  - EP (Multipull) unit: database ep0001 (stubs/ep/ep0001.sql), user MPGG with the code's password.
#  - Elfipa unit: socat for the pty pair, the modem-line shim (stubs/elfipa/modemshim.c) built to $SHIM.
set -e
here="$(cd "$(dirname "$0")/.." && pwd)"
SHIM=/usr/local/lib/gestgare/libmodemshim.so
need=""
for p in socat gcc python3; do command -v $p >/dev/null || need="$need $p"; done
if [ -n "$need" ]; then apt-get update -qq && apt-get install -y -qq $need >/dev/null; fi
grep -q '[[:space:]]live-server\.example' /etc/hosts || echo "127.0.0.1 live-server.example" >> /etc/hosts || echo "stubs-setup: cannot write /etc/hosts" >&2
mkdir -p "$(dirname $SHIM)"
gcc -shared -fPIC -O2 -o $SHIM "$here/stubs/elfipa/modemshim.c" -ldl
mysql -e "SET GLOBAL local_infile = 1;
ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('YOUR_PASSWORD');
CREATE USER IF NOT EXISTS 'root'@'127.0.0.1' IDENTIFIED BY 'YOUR_PASSWORD';
GRANT ALL PRIVILEGES ON *.* TO 'root'@'127.0.0.1' WITH GRANT OPTION;"
for h in localhost 127.0.0.1 %; do
  mysql -e "CREATE USER IF NOT EXISTS 'MPGG'@'$h' IDENTIFIED BY '<password>';
  GRANT ALL PRIVILEGES ON ep0001.* TO 'MPGG'@'$h'; GRANT SELECT ON gestgaredb.* TO 'MPGG'@'$h';"
done
mysql < "$here/stubs/ep/ep0001.sql"
# With no interface settings yet, the drivers' settings point at the stand-ins (README.md, "Live service and scoring-unit drivers").
mysql -e "INSERT INTO gestgaredb.impostazioni_interfacce (ELFIPAPORTASERIALE, ELFIPAFREQUENZA, ELFIPABATTERIE, SERVEREP, MULTIPULLFREQUENZA)
  SELECT '/tmp/ttyElfipaCtl', 100, 10, '127.0.0.1', 500 FROM DUAL WHERE NOT EXISTS (SELECT * FROM gestgaredb.impostazioni_interfacce)" 2>/dev/null || true
# The live database is named after the club code (TA02 -> TAXX, as the service maps it).
code=$(mysql -N -e "SELECT IF(UPPER(TRIM(Codice_Societa)) = 'TA02', 'TAXX', TRIM(Codice_Societa)) FROM gestgaredb.impostazioni LIMIT 1" 2>/dev/null || true)
if [ -n "$code" ]; then
  mysql -e "CREATE DATABASE IF NOT EXISTS \`$code\`"
  mysql --database="$code" < "$here/stubs/liveserver/liveserver.sql"
fi
# The vendor's remote server (online registrations gestgareiol, licence server gestgare25, which always refuses):
# reached with the settings of GestGareCMySQL.ini, so the user gestgare works on both databases.
mysql < "$here/stubs/remoteserver/remoteserver.sql"
for h in localhost 127.0.0.1 %; do
  mysql -e "GRANT SELECT, INSERT, UPDATE, DELETE ON gestgareiol.* TO 'gestgare'@'$h'; GRANT SELECT, INSERT ON gestgare25.* TO 'gestgare'@'$h';"
done
true
