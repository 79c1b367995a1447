-- Stand-in of the federation's data (federation web API, registry export), for stubs/federation/server.py.
-- Tables only, no rows: the users, registered clients and issued tokens of the API, and the registry
-- (clubs, competition types, comuni, province, members with their specialities, competitions with their groups)
-- that the GET paths answer from; `ricevuti` keeps what the upload paths received. Drops and recreates the database.
DROP DATABASE IF EXISTS federazione;
CREATE DATABASE federazione CHARACTER SET utf8mb4;
USE federazione;

CREATE TABLE utenti (
  Username varchar(100) NOT NULL,
  Password varchar(100) NOT NULL,
  PRIMARY KEY (Username)
);

CREATE TABLE clienti (
  ClientId varchar(64) NOT NULL,
  Username varchar(100) NOT NULL,
  ClientName varchar(100) DEFAULT NULL,
  Registrato datetime NOT NULL,
  PRIMARY KEY (ClientId)
);

CREATE TABLE token (
  Token varchar(64) NOT NULL,
  ClientId varchar(64) NOT NULL,
  Emesso datetime NOT NULL,
  PRIMARY KEY (Token)
);

CREATE TABLE asd (
  AsdCode varchar(10) NOT NULL,
  Anno int NOT NULL,
  AsdDescription varchar(100) NOT NULL,
  AsdAffStatus varchar(20) NOT NULL,
  Address varchar(100) NOT NULL DEFAULT '',
  City varchar(50) NOT NULL DEFAULT '',
  PRIMARY KEY (AsdCode, Anno)
);

CREATE TABLE competitiontype (
  Id varchar(20) NOT NULL,
  Name varchar(100) NOT NULL,
  Type varchar(50) NOT NULL,
  Status varchar(50) NOT NULL,
  Corporate tinyint NOT NULL DEFAULT 0,
  PRIMARY KEY (Id)
);

CREATE TABLE comuni (
  Id varchar(20) NOT NULL,
  Nome varchar(100) NOT NULL,
  SiglaProvincia varchar(5) NOT NULL,
  CodiceIstat varchar(10) NOT NULL,
  PRIMARY KEY (Id)
);

CREATE TABLE province (
  Id varchar(20) NOT NULL,
  Nome varchar(100) NOT NULL,
  Codice varchar(5) NOT NULL,
  Regione varchar(50) NOT NULL,
  PRIMARY KEY (Id)
);

-- one row per member and year; Aggiornato is what getMembers' lastUpdate compares
CREATE TABLE tesserati (
  Code varchar(20) NOT NULL,
  Anno int NOT NULL,
  LastName varchar(60) NOT NULL,
  FirstName varchar(60) NOT NULL,
  Cf varchar(16) NOT NULL DEFAULT '',
  BirthDate date DEFAULT NULL,
  Gender char(1) NOT NULL DEFAULT '',
  AsdCode varchar(10) NOT NULL,
  CodeMembershipCard varchar(20) NOT NULL DEFAULT '',
  Aggiornato timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (Code, Anno)
);

CREATE TABLE tesserati_specialita (
  Code varchar(20) NOT NULL,
  Anno int NOT NULL,
  Speciality varchar(10) NOT NULL,
  Category varchar(10) NOT NULL,
  Qualification varchar(10) NOT NULL,
  PRIMARY KEY (Code, Anno, Speciality)
);

-- Categories, Qualifications: comma-separated lists
CREATE TABLE gare (
  CompetitionCode varchar(30) NOT NULL,
  CompetitionName varchar(200) NOT NULL,
  AsdCode varchar(10) NOT NULL,
  DataDa date NOT NULL,
  DataA date NOT NULL,
  Federale tinyint NOT NULL DEFAULT 1,
  CompetitionType varchar(20) NOT NULL DEFAULT '',
  Speciality varchar(10) NOT NULL,
  Categories varchar(200) NOT NULL DEFAULT '',
  Qualifications varchar(200) NOT NULL DEFAULT '',
  Price varchar(20) NOT NULL DEFAULT '',
  Composition varchar(20) NOT NULL DEFAULT 'INDIVIDUALE',
  NumberComponents varchar(5) NOT NULL DEFAULT '',
  NumberPlates varchar(5) NOT NULL DEFAULT '',
  PRIMARY KEY (CompetitionCode)
);

CREATE TABLE gare_gruppi (
  CompetitionCode varchar(30) NOT NULL,
  GroupIdSIF varchar(20) NOT NULL,
  GroupName varchar(100) NOT NULL,
  Speciality varchar(10) NOT NULL DEFAULT '',
  Categories varchar(200) NOT NULL DEFAULT '',
  Qualifications varchar(200) NOT NULL DEFAULT '',
  FinalType char(1) NOT NULL DEFAULT '',
  PRIMARY KEY (CompetitionCode, GroupIdSIF)
);

-- the last body each upload path received for a competition
CREATE TABLE ricevuti (
  Percorso varchar(50) NOT NULL,
  CompetitionCode varchar(30) NOT NULL,
  Corpo longtext NOT NULL,
  Ricevuto datetime NOT NULL,
  PRIMARY KEY (Percorso, CompetitionCode)
);
