-- Stand-in for the live server's MySQL (live-server.example:3306, written by 005_GestGare25Live/src/Service1.cs).
-- The club's tables load into the database named after the club code (gestgaredb.impostazioni.Codice_Societa,
-- TA02 -> TAXX): mysql --database=<code> < liveserver.sql. The tables shared by all clubs go to the database
-- `impostazioni` of the live server. Columns, order and keys are those the service's SQL fixes (positional
-- VALUES, LOAD DATA field order, ON DUPLICATE KEY / REPLACE keys); where its SQL names no column, the name here
-- is only a place holder (ColN). Idempotent: creates what is missing, drops nothing.
CREATE TABLE IF NOT EXISTS programma (
  Anno int NOT NULL, Gara int NOT NULL, Denominazione1 char(100) NULL, Denominazione2 char(100) NULL,
  TipoCompetizione varchar(20), DesSpecialita varchar(100), Specialita varchar(20), NomeSocieta varchar(100),
  Localita varchar(100), Provincia varchar(20), DataInizio date, DataFine date, Col13 varchar(100),
  GaraScorrere varchar(1), OrarioGiorno1 varchar(8), OrarioGiorno2 varchar(8), OrarioGiorno3 varchar(8),
  NCampi int, SerieMax int, Col20 int, PRIMARY KEY (Anno, Gara));
CREATE TABLE IF NOT EXISTS iscrizioni (
  Anno int NOT NULL, Gara int NOT NULL, Progressivo int NOT NULL, Reiscrizione int NOT NULL, Col5 int,
  CognomeNome varchar(100), Tessera varchar(20), DataNascita date NULL, Nazione varchar(20), Categoria varchar(20),
  Qualifica varchar(20), Squadra varchar(50) NULL, CategoriaSquadra varchar(20), CodiceFucile varchar(20),
  CodiceCartucce varchar(20), Calibro varchar(20), BibNumber int, IDShootingData int NULL,
  PRIMARY KEY (Anno, Gara, Progressivo, Reiscrizione));
CREATE TABLE IF NOT EXISTS righecampo (
  Anno int NOT NULL, Gara int NOT NULL, Sequenza int NOT NULL, ValoreCampo int, PRIMARY KEY (Anno, Gara, Sequenza));
CREATE TABLE IF NOT EXISTS risultatitestata (
  Progressivo int NOT NULL AUTO_INCREMENT PRIMARY KEY, Anno int, Gara int, DataG date, Giorno int, Campo int,
  Batteria int, BatteriaInternet int, Serie varchar(5), Orario varchar(8), Squadra int, MattinaPomeriggio varchar(1),
  GruppoFinaleISSF int);
CREATE TABLE IF NOT EXISTS risultatiriga (
  Progressivo int NOT NULL, ProgressivoIscrizione int, Reiscrizione int, Posizione int NOT NULL, Pettorale int,
  Piattelli varchar(100), Buoni int, Col8 int, Tirati int, Col10 int, Col11 int, Col12 int, Col13 varchar(20) NULL,
  FlagStato int, PRIMARY KEY (Progressivo, Posizione));
CREATE TABLE IF NOT EXISTS gruppiclassifiche (
  Anno int NOT NULL, Gara int NOT NULL, Gruppo int NOT NULL, Descrizione varchar(100), TipoFinale varchar(20),
  PRIMARY KEY (Anno, Gara, Gruppo));
CREATE TABLE IF NOT EXISTS gruppiclassifichesquadra (
  Anno int NOT NULL, Gara int NOT NULL, Gruppo int NOT NULL, Descrizione varchar(100), PRIMARY KEY (Anno, Gara, Gruppo));
CREATE TABLE IF NOT EXISTS classifichetestata (
  Anno int, Gara int, Gruppo int, Posizione int, Progressivo int, Reiscrizione int, PiattelliSerie int,
  TotaleQualifica int, Col9 int, TotaleFinale int);
-- Gruppo last: the service's CSV fills the first seven fields; its deletes of special rankings name Gruppo.
CREATE TABLE IF NOT EXISTS classificheriga (
  Anno int, Gara int, Progressivo int, Reiscrizione int, Tipo int, NSerie int, Valore varchar(20), Gruppo int NULL);
CREATE TABLE IF NOT EXISTS classifichetestatasquadra (
  Anno int, Gara int, Gruppo int, Squadra varchar(50), NomeSquadra varchar(100), Totale int, Col7 int, TotaleFinale int);
CREATE TABLE IF NOT EXISTS classificherigasquadra (
  Anno int, Gara int, Gruppo int, Squadra varchar(50), Numero int, Progressivo int, Reiscrizione int);
CREATE TABLE IF NOT EXISTS classificasquadraserie (
  Anno int, Gara int, NomeSquadra varchar(100), Tipo int, NSerie int, Valore int);
CREATE TABLE IF NOT EXISTS premi (
  Anno int(11) NOT NULL, Gara int(11) NOT NULL, CodiceGruppo int(11) NOT NULL, Progressivo int(11) NOT NULL,
  Reiscrizione int(11) NOT NULL, PRIMARY KEY (Anno, Gara, CodiceGruppo, Progressivo, Reiscrizione)) ENGINE = MyISAM;
CREATE TABLE IF NOT EXISTS tiposerie (Codice int NOT NULL PRIMARY KEY, Descrizione varchar(50));

CREATE DATABASE IF NOT EXISTS impostazioni;
CREATE TABLE IF NOT EXISTS impostazioni.programmaglobale (
  CodiceSocieta varchar(20) NOT NULL, Anno int NOT NULL, Gara int NOT NULL, DataInizio date, DataFine date,
  CodiceEvento varchar(50), Specialita varchar(20), PRIMARY KEY (CodiceSocieta, Anno, Gara));
CREATE TABLE IF NOT EXISTS impostazioni.visualizzaorari (
  CodiceSocieta varchar(20) NOT NULL, Anno int NOT NULL, Gara int NOT NULL, Visualizza varchar(1),
  PRIMARY KEY (CodiceSocieta, Anno, Gara));
CREATE TABLE IF NOT EXISTS impostazioni.gareannullate (CodiceSocieta varchar(20) NOT NULL, Anno int NOT NULL, Gara int NOT NULL);
CREATE TABLE IF NOT EXISTS impostazioni.versionegg (
  CodiceSocieta varchar(20) NOT NULL, Anno int NOT NULL, Gara int NOT NULL, Versione varchar(10),
  PRIMARY KEY (CodiceSocieta, Anno, Gara));
