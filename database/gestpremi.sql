-- Database gestpremi: tables read and written by the code (plainest working form).
DROP DATABASE IF EXISTS gestpremi;
CREATE DATABASE gestpremi;
USE gestpremi;

-- pos insert n=4 @gp.xaml.cs:893: <anno>|<importo>|'<datainizio>'|'<datafine>'
CREATE TABLE annofiscale (
  anno int DEFAULT NULL,
  DataFine date DEFAULT NULL,
  DataInizio date DEFAULT NULL,
  Ritenuta decimal(10,2) DEFAULT NULL
);

-- pos insert n=4 @gp.xaml.cs:532: <x>|'<Safe>'|<x>|<x>
CREATE TABLE impostazioni (
  Col1 varchar(100) DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL
);

-- pos insert n=1 @gp.xaml.cs:222 (+1): '<MainWindow>'
CREATE TABLE licenza (
  Col1 varchar(100) DEFAULT NULL
);

-- pos insert n=8 @gp.xaml.cs:337 (+1): <anno>|<Progressivo>|'<Safe>'|<netto>|'N'|<imponibile>|
CREATE TABLE movimenti (
  Anno int DEFAULT NULL,
  Annullato char(1) DEFAULT NULL,
  Imponibile decimal(10,2) DEFAULT NULL,
  Importo int DEFAULT 0,
  Imposta int DEFAULT 0,
  Progressivo int DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL,
  Tipo int DEFAULT NULL
);

-- pos insert n=10 @gp.xaml.cs:335 (+1): <anno>|<Progressivo>|now()|'<Safe>'|'N'|'N'|'N'|'<Safe>
CREATE TABLE premi (
  Anno int DEFAULT NULL,
  datapagamento date DEFAULT NULL,
  pagamento varchar(50) DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Tipo int DEFAULT NULL,
  Col6 varchar(100) DEFAULT NULL,
  Col7 varchar(100) DEFAULT NULL,
  Col8 varchar(100) DEFAULT NULL,
  Col9 varchar(100) DEFAULT NULL,
  Col10 varchar(100) DEFAULT NULL
);
