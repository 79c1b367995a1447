#!/bin/bash
# Stand-ins of outside servers and devices, set up on this machine (README.md, "Live service and scoring-unit drivers").
# Run as root after .ci/setup-db.sh; idempotent.
#  - live server (005 GestGare25Live): the host name the service names points here (hosts file); its login
#    (root / YOUR_PASSWORD, as GestGareCMySQL.ini's Live section holds them) works over TCP; local_infile on;
#    the live schema (stubs/liveserver/liveserver.sql) loaded into the database named after the club code.
#  - EP (Multipull) unit: database ep0001 (stubs/ep/ep0001.sql), user MPGG with the code's password.
#  - Elfipa unit: socat for the pty pair, the modem-line shim (stubs/elfipa/modemshim.c) built to $SHIM.
#  - federation API, registry export, IP service (stubs/federation) and mail host (stubs/mail): hosts entries for the
#    names the code calls, setup-db's certificate authority trusted by the system and by Mono, one certificate for
#    the four names in $CERTS, the federation's database.
set -e
here="$(cd "$(dirname "$0")/.." && pwd)"
SHIM=/usr/local/lib/gestgare/libmodemshim.so
need=""
CERTS=/etc/gestgare-stubs
for p in socat gcc python3 curl; do command -v $p >/dev/null || need="$need $p"; done
for p in python3-pymysql python3-aiosmtpd ca-certificates-mono; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then apt-get update -qq && apt-get install -y -qq $need >/dev/null; fi
for h in live-server.example fidis.fitav.it sif2020.fitav.it checkip.amazonaws.com smtps.aruba.it; do
  grep -q "[[:space:]]$h\$" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts || echo "stubs-setup: cannot write /etc/hosts" >&2
done
# The server certificate is signed by the local authority .ci/setup-db.sh made for MariaDB, trusted here by the system and Mono.
CA=/etc/mysql/gestgare-tls
if [ ! -f $CERTS/server.pem ]; then
  mkdir -p $CERTS
  openssl req -newkey rsa:2048 -nodes -subj "/CN=fidis.fitav.it" -keyout $CERTS/server-key.pem -out $CERTS/server.csr 2>/dev/null
  printf "subjectAltName=DNS:fidis.fitav.it,DNS:sif2020.fitav.it,DNS:checkip.amazonaws.com,DNS:smtps.aruba.it\nextendedKeyUsage=serverAuth\n" > $CERTS/san.ext
  openssl x509 -req -in $CERTS/server.csr -days 3650 -CA $CA/ca.pem -CAkey $CA/ca-key.pem -set_serial 02 -extfile $CERTS/san.ext -out $CERTS/server.pem 2>/dev/null
  cp $CA/ca.pem /usr/local/share/ca-certificates/gestgare-ca.crt
  update-ca-certificates >/dev/null 2>&1
fi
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
# reached with the settings of GestGareCMySQL.ini, as setup-db's user gestgare (all privileges).
mysql < "$here/stubs/remoteserver/remoteserver.sql"
# The federation's data (stubs/federation/server.py reads and writes it as the user federazione).
mysql < "$here/stubs/federation/federazione.sql"
for h in localhost 127.0.0.1; do
  mysql -e "CREATE USER IF NOT EXISTS 'federazione'@'$h' IDENTIFIED BY 'federazione'; GRANT ALL PRIVILEGES ON federazione.* TO 'federazione'@'$h';"
done
true
