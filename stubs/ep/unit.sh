#!/bin/bash
# Stand-in for the EP (Multipull) scoring unit: every second, on each field, it takes the lowest squad in
# ep0001.NOMI (sent by the driver, FLAG '1') not yet closed by the driver, makes one RISULTATI row per occupied
# position and shoots one more plate per position (Piattelli grows from '222...' to 25 hits/misses, FLAG '1').
# The driver closes the squad (RISULTATI.FLAG '0') and the unit goes on with the next squad sent.
# Usage: stubs/ep/unit.sh [mysql options reaching the unit's server]   (default: local root socket)
my() { mysql "$@" ep0001 -N -e "$SQL"; }
while true; do
  SQL="INSERT INTO RISULTATI (N_CAMPO, BATTERIA, POSIZIONE, GARA, GIORNO, SERIE, Pettorale, Piattelli, FLAG)
  SELECT n.N_CAMPO, n.BATTERIA, p.pos, n.GARA, n.GIORNO, n.SERIE,
    ELT(p.pos, n.PETTORALE1, n.PETTORALE2, n.PETTORALE3, n.PETTORALE4, n.PETTORALE5, n.PETTORALE6), REPEAT('2', 25), '1'
  FROM NOMI n JOIN (SELECT 1 pos UNION SELECT 2 UNION SELECT 3 UNION SELECT 4 UNION SELECT 5 UNION SELECT 6) p
  WHERE n.FLAG = '1' AND ELT(p.pos, n.PETTORALE1, n.PETTORALE2, n.PETTORALE3, n.PETTORALE4, n.PETTORALE5, n.PETTORALE6) > 0
    AND n.BATTERIA = (SELECT MIN(m.BATTERIA) FROM NOMI m WHERE m.N_CAMPO = n.N_CAMPO AND m.FLAG = '1'
      AND NOT EXISTS (SELECT * FROM RISULTATI r WHERE r.N_CAMPO = m.N_CAMPO AND r.BATTERIA = m.BATTERIA AND r.FLAG = '0'))
  ON DUPLICATE KEY UPDATE Pettorale = VALUES(Pettorale);
  UPDATE RISULTATI SET Piattelli = CONCAT(LEFT(Piattelli, LOCATE('2', Piattelli) - 1), IF(RAND() < 0.75, '1', '0'),
    REPEAT('2', 25 - LOCATE('2', Piattelli)))
  WHERE FLAG = '1' AND LOCATE('2', LEFT(Piattelli, 25)) > 0;"
  my "$@" || exit 1
  sleep 1
done
