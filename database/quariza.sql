-- Database quariza: the federation's registry of shooters, clubs, towns and provinces (downloaded copy).
DROP DATABASE IF EXISTS quariza;
CREATE DATABASE quariza;
USE quariza;

CREATE TABLE codificaregioni (
  CODICE varchar(20) DEFAULT NULL,
  REGIONE varchar(50) DEFAULT NULL
);

-- insert ... values (id, descrizione, provincia, codiceistat) on duplicate key (AllineaQuariza.xaml.cs)
CREATE TABLE comuni (
  id varchar(20) NOT NULL,
  descrizione varchar(100) DEFAULT NULL,
  provincia varchar(20) DEFAULT NULL,
  codiceistat varchar(20) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- insert ... values (user, encrypted password, PC name, client id) (Impostazioni.xaml.cs)
CREATE TABLE fitavapi (
  Utente varchar(100) DEFAULT NULL,
  Password varchar(255) DEFAULT NULL,
  NomePC varchar(100) DEFAULT NULL,
  IDClient varchar(100) DEFAULT NULL
);

-- insert ... values (id, descrizione, regione, codice) on duplicate key (AllineaQuariza.xaml.cs)
CREATE TABLE province (
  id varchar(20) NOT NULL,
  descrizione varchar(100) DEFAULT NULL,
  regione varchar(50) DEFAULT NULL,
  codice varchar(20) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- insert ... values (Codice, ragionesociale, status, indirizzo, Anno, codiceistat) on duplicate key
CREATE TABLE societa (
  Codice varchar(20) NOT NULL,
  ragionesociale varchar(100) DEFAULT NULL,
  status varchar(50) DEFAULT NULL,
  indirizzo varchar(100) DEFAULT NULL,
  Anno int DEFAULT NULL,
  codiceistat varchar(20) DEFAULT NULL,
  PRIMARY KEY (Codice)
);

CREATE TABLE tiratoririga (
  Tessera varchar(20) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

CREATE TABLE tiratoririga_storico (
  Tessera varchar(20) DEFAULT NULL,
  anno int DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

-- positional insert: AllineaQuariza.xaml.cs; the registry sync's on duplicate key updates the member of the card
CREATE TABLE tiratoritestata (
  Cognome_Nome varchar(100) DEFAULT NULL,
  Data_Nascita date DEFAULT NULL,
  Sesso varchar(20) DEFAULT NULL,
  Anno int DEFAULT NULL,
  Tessera varchar(20) NOT NULL,
  Societa varchar(50) DEFAULT NULL,
  Anno_Precedente int DEFAULT NULL,
  Tessera_Precedente varchar(20) DEFAULT NULL,
  Societa_Precedente varchar(50) DEFAULT NULL,
  Codice_Fiscale varchar(20) DEFAULT NULL,
  Nazionalita varchar(20) DEFAULT NULL,
  PRIMARY KEY (Tessera)
);

-- the same columns, by year (MainWindow.Quariza.cs)
CREATE TABLE tiratoritestata_storico (
  Cognome_Nome varchar(100) DEFAULT NULL,
  Data_Nascita date DEFAULT NULL,
  Sesso varchar(20) DEFAULT NULL,
  Anno int DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Societa varchar(50) DEFAULT NULL,
  Anno_Precedente int DEFAULT NULL,
  Tessera_Precedente varchar(20) DEFAULT NULL,
  Societa_Precedente varchar(50) DEFAULT NULL,
  Codice_Fiscale varchar(20) DEFAULT NULL,
  Nazionalita varchar(20) DEFAULT NULL
);
