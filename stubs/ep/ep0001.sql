-- Stand-in for the EP (Multipull) scoring unit's MySQL database `ep0001` (001 Multipull.cs), loaded on the server
-- named by impostazioni_interfacce.ServerEP. NOMI: the squads the driver sends (one row per field and squad);
-- RISULTATI: the unit's plate strings per position (0 miss, 1 hit, 2 not shot), FLAG 1/2 while live, 0 once closed.
-- Columns are those Multipull.cs writes and reads. Idempotent: creates what is missing, drops nothing.
CREATE DATABASE IF NOT EXISTS ep0001;
CREATE TABLE IF NOT EXISTS ep0001.NOMI (
  N_CAMPO int NOT NULL, BATTERIA int NOT NULL, DATA date, GARA int, GIORNO int, SQUADRA int, SERIE varchar(5),
  DISC varchar(10), desgara varchar(100), Discipline varchar(50), Sesso varchar(5), N_PIATTELLI int,
  NOME1 varchar(20), NOME2 varchar(20), NOME3 varchar(20), NOME4 varchar(20), NOME5 varchar(20), NOME6 varchar(20),
  PETTORALE1 int, PETTORALE2 int, PETTORALE3 int, PETTORALE4 int, PETTORALE5 int, PETTORALE6 int,
  NAZ1 varchar(20), NAZ2 varchar(20), NAZ3 varchar(20), NAZ4 varchar(20), NAZ5 varchar(20), NAZ6 varchar(20),
  CODATLETA1 varchar(20), CODATLETA2 varchar(20), CODATLETA3 varchar(20), CODATLETA4 varchar(20),
  CODATLETA5 varchar(20), CODATLETA6 varchar(20),
  QUA1 int, QUA2 int, QUA3 int, QUA4 int, QUA5 int, QUA6 int, FLAG char(1),
  PRIMARY KEY (N_CAMPO, BATTERIA));
CREATE TABLE IF NOT EXISTS ep0001.RISULTATI (
  N_CAMPO int NOT NULL, BATTERIA int NOT NULL, POSIZIONE int NOT NULL, GARA int, GIORNO int, SERIE varchar(5),
  Pettorale int, Piattelli varchar(50), FLAG char(1), PRIMARY KEY (N_CAMPO, BATTERIA, POSIZIONE));
