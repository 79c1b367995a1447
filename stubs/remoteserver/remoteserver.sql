-- Stand-in for the vendor's remote server (UserController.ConnessioneDBRemota, EseguiQueryRemoto,
-- EseguiQueryGenericaRemoto), loaded on this machine's MariaDB by .ci/stubs-setup.sh; the main program reaches it
-- with the settings of GestGareCMySQL.ini. Two databases:
--  - gestgareiol: the online-registration (IOL) tables the main program reads and writes (Programma.ElencoPremi, Programma.IscrizioniOnline, Programma.PremiRiservati,
--    Iscrizioni.cs, Iscrizioni.DownloadCloud), columns as its SQL fixes them (positional VALUES, ON DUPLICATE KEY keys). No rows:
--    competitions come from Programma.IscrizioniOnline, Programma.PremiRiservati, entries from the web form (an INSERT into iscrizioni stands for it).
--  - gestgare25: the licence server (MainWindow.WindowLoaded). It always refuses: the club of this installation
--    (gestgaredb.impostazioni.Codice_Societa) has one licence row that is not active (Attivo 'N') and no module in
--    licenzeriga, so the program takes its "licence required" path (Licenza window, 15-day trial, expiry); rows
--    the program writes there are made non-active, modules refused.
-- Idempotent: creates what is missing, drops nothing.
CREATE DATABASE IF NOT EXISTS gestgareiol;
CREATE DATABASE IF NOT EXISTS gestgare25;

-- Programma.IscrizioniOnline bAbilitaIscrizioniOnline_Click: the columns of its select on gestgaredb.programma, then
-- CategorieN / QualificheN for the categories and qualifications ticked (as many as TABCATEGORIE/TABQUALIFICHE hold).
CREATE TABLE IF NOT EXISTS gestgareiol.gare (
  Anno int NOT NULL, Gara int NOT NULL, Denominazione1 varchar(100), Denominazione2 varchar(100), Specialita varchar(20),
  Codice_Societa varchar(20) NOT NULL, Nome_Societa varchar(100), Localita varchar(100), Provincia varchar(20),
  Regione varchar(50), Data_Inizio date, Data_Fine date, Tipo_Competizione char(1), Gara_Scorrere char(1),
  Individuale char(1), Squadre_Prefissate char(1), Squadre_Non_Prefissate char(1), Sorteggio char(1), Reintegro char(1),
  Piattelli_Ind int, Importo_Iscrizione decimal(10,2), Importo_Cauzione decimal(10,2), Isc_2Giorno char(1),
  Indirizzo_Email varchar(100), Importo_Servizio_Campo decimal(10,2), MatPom char(1), Giorni int, PartGio char(1),
  Categorie1 varchar(20), Categorie2 varchar(20), Categorie3 varchar(20), Categorie4 varchar(20), Categorie5 varchar(20),
  Categorie6 varchar(20), Categorie7 varchar(20), Categorie8 varchar(20), Categorie9 varchar(20), Categorie10 varchar(20),
  Categorie11 varchar(20), Categorie12 varchar(20), Categorie13 varchar(20), Categorie14 varchar(20),
  Categorie15 varchar(20), Categorie16 varchar(20), Categorie17 varchar(20), Categorie18 varchar(20),
  Categorie19 varchar(20), Categorie20 varchar(20),
  Qualifiche1 varchar(20), Qualifiche2 varchar(20), Qualifiche3 varchar(20), Qualifiche4 varchar(20),
  Qualifiche5 varchar(20), Qualifiche6 varchar(20), Qualifiche7 varchar(20), Qualifiche8 varchar(20),
  Qualifiche9 varchar(20), Qualifiche10 varchar(20),
  PRIMARY KEY (Codice_Societa, Anno, Gara));
-- Programma.IscrizioniOnline: positional insert ... ON DUPLICATE KEY UPDATE of the competition's online settings.
CREATE TABLE IF NOT EXISTS gestgareiol.gareintegrazione (
  Codice_Societa varchar(20) NOT NULL, Anno int NOT NULL, Gara int NOT NULL, Pedana int, Chiusura int, Inizio date,
  Fine date, CancMod date, Email varchar(100), Pagamento int, CanalePag1 varchar(100), CanalePag2 varchar(100),
  CanalePag3 varchar(100), Acconto decimal(10,2), Massimo int, NumeroMassimoIscrizioni int,
  MassimoIscrittiSocietaBatteria int, OrarioInizioIscrizioni varchar(8), NumeroMassimoIscrittiOra int,
  BloccoModificaIscrizioni int, OrarioFineIscrizioni varchar(8), nGruppoSorteggio int, Classificazione varchar(50),
  TiratoriIscritti int,
  PRIMARY KEY (Codice_Societa, Anno, Gara));
-- Programma.PremiRiservati bMemoriaSviluppoIOL_Click: the squads of a rolling competition published online; on a second
-- publication only Orario, Gruppo, Des_Gruppo change.
CREATE TABLE IF NOT EXISTS gestgareiol.batterie (
  Anno int NOT NULL, Gara int NOT NULL, Codice_Societa varchar(20) NOT NULL, Data_Corr date NOT NULL, Giorno int,
  Orario varchar(8), Gruppo int, Des_Gruppo varchar(100), Campo varchar(50) NOT NULL, Batteria int NOT NULL,
  Impegni int, FlagSospesa int,
  PRIMARY KEY (Codice_Societa, Anno, Gara, Data_Corr, Campo, Batteria));
-- The entries of the web form (Iscrizioni.cs popolaiscrittiiol, Iscrizioni.DownloadCloud bDownloadCloud_Click, which sets
-- FlagAgg 'S' once imported).
CREATE TABLE IF NOT EXISTS gestgareiol.iscrizioni (
  ID int NOT NULL AUTO_INCREMENT, Anno int, Gara int, Societa_Gara varchar(20), Cognome_Nome varchar(100),
  Tessera varchar(20), Societa_tessera varchar(20), Data_Nascita date, Categoria varchar(20), Qualifica varchar(20),
  Squadra varchar(50), Cat_Squadra varchar(20), Fucile varchar(50), Cartucce varchar(50), Giorno int,
  Giorno_Scorrere int, Ora varchar(8), Campo int, Posizione int, Note varchar(255), FlagAgg char(1), GiornoIsc int,
  MatPom char(1),
  PRIMARY KEY (ID));
-- draw groups: who entered whom (Iscrizioni.cs, Iscrizioni.DownloadCloud)
CREATE TABLE IF NOT EXISTS gestgareiol.iscrizionegruppisorteggio (
  Anno int, Gara int, Societa varchar(20), TesseraIscritto varchar(20), TesseraIscrittore varchar(20));
-- the shooters' e-mail given on the web form (Iscrizioni.DownloadCloud)
CREATE TABLE IF NOT EXISTS gestgareiol.iscrizioniparziali (
  Tessera varchar(20), email varchar(100), flagok int);

-- MainWindow.WindowLoaded: licence of each club and device, its modules, the program's starts.
CREATE TABLE IF NOT EXISTS gestgare25.licenzetestata (
  CodiceSocieta varchar(20), NomeDispositivo varchar(100), DataInserimento datetime, Note varchar(100),
  CodiceLicenza varchar(50), Attivo char(1));
CREATE TABLE IF NOT EXISTS gestgare25.licenzeriga (
  CodiceSocieta varchar(20), CodiceLicenza varchar(50), Modulo varchar(20));
CREATE TABLE IF NOT EXISTS gestgare25.aperture (
  CodiceSocieta varchar(20), CodiceLicenza varchar(50), IP varchar(50), DataOra datetime);

-- The server refuses every licence: a licence row it takes is never active, a module is never granted, and this
-- installation's club has a non-active row.
CREATE TRIGGER IF NOT EXISTS gestgare25.licenza_non_attiva BEFORE INSERT ON gestgare25.licenzetestata
  FOR EACH ROW SET NEW.Attivo = 'N';
CREATE TRIGGER IF NOT EXISTS gestgare25.modulo_rifiutato BEFORE INSERT ON gestgare25.licenzeriga
  FOR EACH ROW SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'licenza rifiutata';
INSERT INTO gestgare25.licenzetestata (CodiceSocieta, NomeDispositivo, DataInserimento, Note, CodiceLicenza, Attivo)
  SELECT TRIM(i.Codice_Societa), 'PRINCIPALE', NOW(), 'stand-in: licenza non attiva', '', 'N'
  FROM (SELECT Codice_Societa FROM gestgaredb.impostazioni LIMIT 1) i
  WHERE TRIM(i.Codice_Societa) <> ''
    AND NOT EXISTS (SELECT * FROM gestgare25.licenzetestata t WHERE t.CodiceSocieta = TRIM(i.Codice_Societa));
