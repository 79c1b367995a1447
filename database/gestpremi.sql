-- Database gestpremi: payment of prizes (receipts, signatures, withholding tax), written by gp.xaml.cs.
DROP DATABASE IF EXISTS gestpremi;
CREATE DATABASE gestpremi;
USE gestpremi;

-- insert ... values (anno, ritenuta, datainizio, datafine)
CREATE TABLE annofiscale (
  anno int DEFAULT NULL,
  Ritenuta decimal(10,2) DEFAULT NULL,
  DataInizio date DEFAULT NULL,
  DataFine date DEFAULT NULL
);

-- one row, read by position: 0 = compute the tax (1/0), 1 = tax code, 2 = rate, 3 = single click (1/0)
CREATE TABLE impostazioni (
  CalcolaRitenuta int DEFAULT NULL,
  CodiceTributo varchar(50) DEFAULT NULL,
  Ritenuta decimal(10,2) DEFAULT NULL,
  ClickSingolo int DEFAULT NULL
);

CREATE TABLE licenza (
  Licenza varchar(255) DEFAULT NULL
);

-- insert ... values (anno, Progressivo, Tipo, netto, 'N', imponibile, ritenuta, reintegro)
CREATE TABLE movimenti (
  Anno int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Tipo char(1) DEFAULT NULL,
  Importo decimal(10,2) DEFAULT NULL,
  Annullato char(1) DEFAULT NULL,
  Imponibile decimal(10,2) DEFAULT NULL,
  Imposta decimal(10,2) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL
);

-- insert ... values (anno, Progressivo, now(), signature file, 'N', 'N', 'N', modalita, Tipo, DATE(now()))
-- on duplicate key update DataPagamento
CREATE TABLE premi (
  Anno int NOT NULL,
  Progressivo int NOT NULL,
  DataOra datetime DEFAULT NULL,
  Firma varchar(255) DEFAULT NULL,
  Flag1 char(1) DEFAULT NULL,
  Flag2 char(1) DEFAULT NULL,
  Flag3 char(1) DEFAULT NULL,
  pagamento varchar(50) DEFAULT NULL,
  Tipo char(1) NOT NULL,
  datapagamento date DEFAULT NULL,
  PRIMARY KEY (Anno, Progressivo, Tipo)
);
