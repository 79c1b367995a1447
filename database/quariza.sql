-- Database quariza: tables read and written by the code (plainest working form).
DROP DATABASE IF EXISTS quariza;
CREATE DATABASE quariza;
USE quariza;

CREATE TABLE codificaregioni (
  CODICE varchar(20) DEFAULT NULL,
  REGIONE varchar(50) DEFAULT NULL
);

-- pos insert n=4 @AllineaQuariza.xaml.cs:369 (+1): '<x>'|'<x>'|'<x>'|'<x>'
CREATE TABLE comuni (
  codiceistat varchar(20) DEFAULT NULL,
  descrizione varchar(100) DEFAULT NULL,
  provincia varchar(20) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL
);

-- pos insert n=4 @Impostazioni.xaml.cs:670: '<Safe>'|'<cripta>'|'<Safe>'|'<Safe>'
CREATE TABLE fitavapi (
  IDClient varchar(50) DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL
);

-- pos insert n=4 @AllineaQuariza.xaml.cs:380 (+1): '<x>'|'<x>'|'<x>'|'<x>'
CREATE TABLE province (
  codice varchar(20) DEFAULT NULL,
  descrizione varchar(100) DEFAULT NULL,
  regione varchar(50) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL
);

-- pos insert n=6 @AllineaQuariza.xaml.cs:341 (+1): '<x>'|'<x>'|'<x>'|'<x>'|<x>|'<x>'
CREATE TABLE societa (
  Anno int DEFAULT NULL,
  Codice varchar(20) DEFAULT NULL,
  codiceistat varchar(20) DEFAULT NULL,
  indirizzo varchar(100) DEFAULT NULL,
  ragionesociale varchar(100) DEFAULT NULL,
  status varchar(50) DEFAULT NULL
);

-- pos insert n=4 @AllineaQuariza.xaml.cs:497 (+3): '<x>'|'<x>'|'<x>'|'<x>'
CREATE TABLE tiratoririga (
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL
);

-- pos insert n=5 @MainWindow.3.xaml.cs:512: '<Safe>'|'<Safe>'|'<Safe>'|'<Safe>'|'<Safe>'
CREATE TABLE tiratoririga_storico (
  anno int DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL
);

-- pos insert n=11 @AllineaQuariza.xaml.cs:549 (+1): '<x>'|'<formattedDate>'|'<x>'|'<x>'|'<x>'|'<x>'|'<x>'|'
CREATE TABLE tiratoritestata (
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

-- pos insert n=11 @MainWindow.3.xaml.cs:487: '<Safe>'|<risultato>|'<Safe>'|'<Safe>'|'<Safe>'|'<Safe>
CREATE TABLE tiratoritestata_storico (
  Anno int DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL,
  Col6 varchar(100) DEFAULT NULL,
  Col7 varchar(100) DEFAULT NULL,
  Col8 varchar(100) DEFAULT NULL,
  Col9 varchar(100) DEFAULT NULL,
  Col10 varchar(100) DEFAULT NULL,
  Col11 varchar(100) DEFAULT NULL
);
