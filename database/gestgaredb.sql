-- Database gestgaredb: tables read and written by the code (plainest working form).
DROP DATABASE IF EXISTS gestgaredb;
CREATE DATABASE gestgaredb;
USE gestgaredb;

CREATE TABLE abilitazionecampi (
  campo int DEFAULT NULL,
  abilitato int DEFAULT 0,
  campoint int DEFAULT NULL,
  SOSPENSIONE int DEFAULT 0
);

-- pos insert n=1 @AllineaQuariza.xaml.cs:401 (+1): '<formattedDate>'
CREATE TABLE aggiornamentoanates (
  Col1 varchar(100) DEFAULT NULL
);

-- pos insert n=?(loop-built) @Tabelle.xaml.cs:668: insert ignore into anagrafica <interno>
CREATE TABLE anagrafica (
  tipotessera varchar(20) DEFAULT NULL,
  cognome varchar(100) DEFAULT NULL,
  nome varchar(100) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  sesso varchar(20) DEFAULT NULL,
  datanascita date DEFAULT NULL,
  comunenascita varchar(100) DEFAULT NULL,
  codicefiscale varchar(20) DEFAULT NULL,
  indirizzoresidenza varchar(100) DEFAULT NULL,
  presso varchar(50) DEFAULT NULL,
  cap varchar(20) DEFAULT NULL,
  comuneresidenza varchar(100) DEFAULT NULL,
  provinciaresidenza varchar(20) DEFAULT NULL,
  nazionalita varchar(20) DEFAULT NULL,
  telefono varchar(50) DEFAULT NULL,
  cellulare varchar(50) DEFAULT NULL,
  email varchar(100) DEFAULT NULL,
  iban varchar(50) DEFAULT NULL,
  ProvinciaNascita varchar(20) DEFAULT NULL
);

CREATE TABLE appobilancio (
  ID int DEFAULT NULL
);

CREATE TABLE apposorteggio (
  ANNO int DEFAULT NULL,
  GARA int DEFAULT NULL,
  NSORTEGGIO int DEFAULT NULL,
  POS varchar(50) DEFAULT NULL,
  TIRATORE varchar(50) DEFAULT NULL,
  CAT varchar(50) DEFAULT NULL,
  TESSERA varchar(20) DEFAULT NULL
);

CREATE TABLE batterie (
  ID int NOT NULL AUTO_INCREMENT,
  idgara int DEFAULT NULL,
  GRUPPO int DEFAULT NULL,
  Tipo int DEFAULT NULL,
  npiattelli int DEFAULT NULL,
  CampoFisico int DEFAULT NULL,
  Anno int DEFAULT 0,
  giorno int DEFAULT 0,
  Campo int DEFAULT 0,
  Batteria int DEFAULT 0,
  Squadra int DEFAULT 0,
  Stato int DEFAULT 0,
  manuale int DEFAULT 0,
  flag_stato int DEFAULT 0,
  aggiornata int DEFAULT 0,
  consuntivata int DEFAULT 0,
  AcqBox int DEFAULT 0,
  MaxComponenti int DEFAULT 0,
  Gara varchar(50) DEFAULT NULL,
  Statino varchar(50) DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL,
  Tipo_Serie varchar(20) DEFAULT NULL,
  orario varchar(8) DEFAULT NULL,
  data date DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  DesTabellone varchar(100) DEFAULT NULL,
  matpom char(1) DEFAULT NULL,
  PRIMARY KEY (ID)
);

CREATE TABLE batterie_posizione (
  ID int NOT NULL AUTO_INCREMENT,
  idBatteria int DEFAULT NULL,
  Posizione int DEFAULT 0,
  Progressivo int DEFAULT 0,
  reiscrizione int DEFAULT 0,
  pettorale int DEFAULT 0,
  buoni int DEFAULT 0,
  zeri int DEFAULT 0,
  Piattelli1 varchar(50) DEFAULT NULL,
  Piattelli2 varchar(50) DEFAULT NULL,
  Stato varchar(50) DEFAULT NULL,
  Macchina varchar(50) DEFAULT NULL,
  PRIMARY KEY (ID)
);

CREATE TABLE batterie_posizione_log (
  anno int DEFAULT NULL,
  Buoni int DEFAULT NULL,
  Campo int DEFAULT NULL,
  gara int DEFAULT NULL,
  Pettorale int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  Squadra int DEFAULT NULL,
  Zeri int DEFAULT NULL,
  DataOra datetime DEFAULT NULL,
  Operazione varchar(20) DEFAULT NULL,
  Piattelli1 varchar(255) DEFAULT NULL,
  Piattelli2 varchar(255) DEFAULT NULL,
  Serie varchar(5) DEFAULT NULL
);

CREATE TABLE batteriecommento (
  anno int DEFAULT NULL,
  gara int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  IDGARA int DEFAULT NULL,
  orario varchar(8) DEFAULT NULL,
  Riga varchar(50) DEFAULT NULL
);

CREATE TABLE batterieonline (
  anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  Campo int DEFAULT NULL,
  Batteria int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  Codice_Societa varchar(20) DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL,
  DataCorr date DEFAULT NULL,
  Giorno int DEFAULT 0,
  Squadra int DEFAULT 0,
  Impegni int DEFAULT 0,
  FlagSospesa int DEFAULT 0,
  Orario varchar(8) DEFAULT NULL,
  Des_Gruppo varchar(100) DEFAULT NULL,
  BattChiusa varchar(50) DEFAULT NULL
);

-- pos insert n=3 @PiuGare.xaml.cs:573: <dd>|'<Safe>'|<xxx>
CREATE TABLE classificaconfigurazionerisultati (
  Col1 varchar(100) DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

CREATE TABLE classifiche_importate_riga (
  ID int DEFAULT NULL,
  Classifica int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL,
  Valore int DEFAULT NULL
);

CREATE TABLE classifiche_importate_testata (
  ID int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  TotaleQualifica int DEFAULT NULL,
  TotaleFinale int DEFAULT NULL,
  Classifica varchar(50) DEFAULT NULL,
  Tiratore varchar(50) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  PRIMARY KEY (ID)
);

CREATE TABLE classifiche_squadra_importate_riga (
  ID int DEFAULT NULL,
  Classifica int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL,
  Valore int DEFAULT NULL
);

CREATE TABLE classifiche_squadra_importate_testata (
  ID int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  TotaleQualifica int DEFAULT NULL,
  TotaleFinale int DEFAULT NULL,
  Classifica varchar(50) DEFAULT NULL,
  Squadra varchar(50) DEFAULT NULL,
  Tiratore varchar(50) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  CategoriaSquadra varchar(20) DEFAULT NULL,
  PRIMARY KEY (ID)
);

CREATE TABLE classificheconfigurazione (
  id int NOT NULL AUTO_INCREMENT,
  DataOra date DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  CategoriaSquadra varchar(20) DEFAULT NULL,
  TipoClassifica varchar(20) DEFAULT NULL,
  NSerie varchar(50) DEFAULT NULL,
  NGareDaConsiderare varchar(50) DEFAULT NULL,
  ClassiSpeciali varchar(50) DEFAULT NULL,
  Fucili varchar(50) DEFAULT NULL,
  Cartucce varchar(50) DEFAULT NULL,
  StessaDataRisultatoMigliore varchar(50) DEFAULT NULL,
  RotturaPerCatQua varchar(50) DEFAULT NULL,
  PrendeRisultatoPrimaIscrizione varchar(50) DEFAULT NULL,
  EscludiFuoriRegione varchar(50) DEFAULT NULL,
  EscludiNumeroInferioreGare varchar(50) DEFAULT NULL,
  ModalitaClassifica varchar(50) DEFAULT NULL,
  FuciliECartucce varchar(50) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=3 @PiuGare.xaml.cs:563: <dd>|<g>|<g>
CREATE TABLE classificheconfigurazionegare (
  Col1 varchar(100) DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

-- pos insert n=11 @MainWindow.xaml.cs:242 (+1): <tProgramma_id>|<tGruppo_Gruppo>|<x>|<t1_Progressivo>|<
CREATE TABLE classifichestatiche (
  idgara int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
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

-- pos insert n=6 @MainWindow.xaml.cs:266 (+1): <tProgramma_id>|<tGruppo_Gruppo>|<x>|<f>|<t1>|true
CREATE TABLE classifichestatichedettaglio (
  idgara int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL,
  Col6 varchar(100) DEFAULT NULL
);

-- pos insert n=10 @MainWindow.xaml.cs:360 (+1): <tProgramma_id>|'<Safe>'|'<Safe>'|<t1_Posizione>|<t1_To
CREATE TABLE classifichestatichesquadra (
  idgara int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL,
  Col6 varchar(100) DEFAULT NULL,
  Col7 varchar(100) DEFAULT NULL,
  Col8 varchar(100) DEFAULT NULL,
  Col9 varchar(100) DEFAULT NULL,
  Col10 varchar(100) DEFAULT NULL
);

-- pos insert n=13 @MainWindow.xaml.cs:382 (+1): <tProgramma_id>|'<Safe>'|'<Safe>'|<t1_Posizione>|<x>|<t
CREATE TABLE classifichestatichesquadratiratori (
  idgara int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL,
  Col6 varchar(100) DEFAULT NULL,
  Col7 varchar(100) DEFAULT NULL,
  Col8 varchar(100) DEFAULT NULL,
  Col9 varchar(100) DEFAULT NULL,
  Col10 varchar(100) DEFAULT NULL,
  Col11 varchar(100) DEFAULT NULL,
  Col12 varchar(100) DEFAULT NULL,
  Col13 varchar(100) DEFAULT NULL
);

-- pos insert n=10 @MainWindow.xaml.cs:404 (+1): <tProgramma_id>|'<Safe>'|'<Safe>'|<t1_Posizione>|<x>|<t
CREATE TABLE classifichestatichesquadratiratoridettaglio (
  idgara int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL,
  Col6 varchar(100) DEFAULT NULL,
  Col7 varchar(100) DEFAULT NULL,
  Col8 varchar(100) DEFAULT NULL,
  Col9 varchar(100) DEFAULT NULL,
  Col10 varchar(100) DEFAULT NULL
);

-- pos insert n=5 @AllineaQuariza.xaml.cs:358 (+1): '<x>'|'<x>'|'<x>'|'<x>'|<valoreCorporate>
CREATE TABLE competitiontype (
  id int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL
);

-- pos insert n=5 @ImportaIscrittiDaGestGare.xaml.cs:634 (+5): <dt>|0|<j>|<NumeroSql>|<NumeroSql>
CREATE TABLE criteri_catqua_gruppi (
  IdCriterio int DEFAULT NULL,
  IDCriterioTestata int DEFAULT NULL,
  IDGruppo int DEFAULT NULL,
  Minimo int DEFAULT 0,
  Massimo int DEFAULT 0
);

-- pos insert n=5 @ImportaIscrittiDaGestGare.xaml.cs:641 (+13): <dt>|0|'<TestoSql>'|''|<j>
CREATE TABLE criteri_catqua_righe (
  IdCriterio int DEFAULT 0,
  IDCriterioTestata int DEFAULT NULL,
  Categoria varchar(10) DEFAULT NULL,
  Qualifica varchar(10) DEFAULT NULL,
  IDGruppo int DEFAULT NULL
);

-- pos insert n=5 @ImportaIscrittiDaGestGare.xaml.cs:626 (+2): <dt>|0|0|6|'IMPORTATODAGG'
CREATE TABLE criteri_catqua_testata (
  IdCriterio int DEFAULT NULL,
  IdCriterioTestata int NOT NULL AUTO_INCREMENT,
  Minimo int DEFAULT NULL,
  Massimo int DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  PRIMARY KEY (IdCriterioTestata)
);

CREATE TABLE criterisquadre (
  id int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  N_Componenti int DEFAULT NULL,
  TotMinimoQua int DEFAULT NULL,
  AccettaNumeroInferiore int DEFAULT NULL,
  SoloQualifiche int DEFAULT NULL,
  Flag_Inferiore char(1) DEFAULT NULL,
  SoloCategorie char(1) DEFAULT NULL,
  N_Jolly int DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL,
  PRIMARY KEY (id)
);

CREATE TABLE criterisquadreprefissate (
  id int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  IDCriterio int DEFAULT NULL,
  N_Componenti int DEFAULT NULL,
  AccettaCategorieInferiori int DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=5 @Programma.cs:433 (+1): (SelectIDfromgestgaredb|<IdTestata>|<dtgruppicriteripre
CREATE TABLE criterisquadreprefissate_catqua (
  IDCriterio int DEFAULT 0,
  IDTestata int DEFAULT NULL,
  IDGruppo int DEFAULT NULL,
  Categoria varchar(10) DEFAULT NULL,
  Qualifica varchar(10) DEFAULT NULL
);

-- pos insert n=5 @Programma.cs:421 (+1): (SelectIDfromgestgaredb|<IdTestata>|<dtgruppicriteripre
CREATE TABLE criterisquadreprefissate_gruppi (
  IDCriterio int DEFAULT NULL,
  IDTestata int DEFAULT NULL,
  IDGruppo int DEFAULT NULL,
  Minimo int DEFAULT 0,
  Massimo int DEFAULT 0
);

-- pos insert n=3 @Programma.cs:413: (SelectIDfromgestgaredb|<IdTestata>|'<Safe>'
CREATE TABLE criterisquadreprefissate_testata (
  IDCriterio int DEFAULT NULL,
  IDTestata int DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL
);

CREATE TABLE errori (
  DataOra date DEFAULT NULL,
  Procedura varchar(50) DEFAULT NULL,
  Modulo varchar(50) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  idErrori int DEFAULT NULL
);

CREATE TABLE eventi (
  campo int DEFAULT NULL,
  codice varchar(20) DEFAULT NULL,
  ID int DEFAULT NULL,
  idGara int DEFAULT NULL,
  TIPO int DEFAULT NULL
);

CREATE TABLE finali (
  CODICE varchar(20) DEFAULT NULL,
  DESCRIZIONE varchar(100) DEFAULT NULL,
  IDENTIFICATIVO varchar(50) DEFAULT NULL,
  NSTEP varchar(50) DEFAULT NULL,
  NTIRATORI varchar(50) DEFAULT NULL,
  SPECIALITA varchar(20) DEFAULT NULL
);

CREATE TABLE finalifasi (
  CODICEFINALE varchar(20) DEFAULT NULL,
  FASE varchar(50) DEFAULT NULL
);

CREATE TABLE gruppi (
  id int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Tipo char(1) DEFAULT NULL,
  TipoFinale char(1) DEFAULT NULL,
  Online char(1) DEFAULT NULL,
  Gruppo int DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL,
  DATA date DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=3 @ImportaIscrittiDaGestGare.xaml.cs:324 (+4): <dtUlt>|'<TestoSql>'|'<x>'
CREATE TABLE gruppi_catqua (
  idgruppi int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

-- pos insert n=4 @Utilita.3.xaml.cs:401: '<sp>'|'<datada>'|<gara>|<x>
CREATE TABLE gruppi_id_fitav (
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  id int DEFAULT NULL
);

CREATE TABLE gruppisquadre (
  id int NOT NULL AUTO_INCREMENT,
  idgara int DEFAULT NULL,
  anno int DEFAULT NULL,
  gara int DEFAULT NULL,
  pettorale_iniziale int DEFAULT NULL,
  gruppo int DEFAULT 0,
  squadra_iniziale int DEFAULT 0,
  Isc2Giorno int DEFAULT 0,
  descrizione varchar(100) DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=3 @ImportaIscrittiDaGestGare.xaml.cs:463 (+1): <dt>|'<TestoSql>'|'<x>'
CREATE TABLE gruppisquadre_catqua (
  idgruppisquadre int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

-- pos insert n=3 @ImportaIscrittiDaGestGare.xaml.cs:469 (+1): <dt>|<j>|<NumeroSql>
CREATE TABLE gruppisquadre_dett (
  IDGRUPPISQUADRE int DEFAULT NULL,
  N_Componenti int DEFAULT 0,
  N_SQUADRE int DEFAULT 0
);

-- pos insert n=3 @ImportaIscrittiDaGestGare.xaml.cs:480 (+1): <dt>|<NumeroSql>|<NumeroSql>
CREATE TABLE gruppisquadre_giorni (
  idgruppisquadre int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

-- pos insert n=6 @Programma.5.xaml.cs:443 (+1): <Anno>|<Gara>|'<dtCategorie>'|''|<dtCategorie>|<x>
CREATE TABLE importiiscrizioni (
  Anno int DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Gara int DEFAULT NULL,
  Importo_Iscrizione decimal(10,2) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL
);

CREATE TABLE impostazioni (
  AbilStaRicevute varchar(50) DEFAULT NULL,
  IscrStatino varchar(50) DEFAULT NULL,
  Logo varchar(50) DEFAULT NULL,
  Cap varchar(20) DEFAULT NULL,
  Codice_Societa varchar(20) DEFAULT NULL,
  CodiceFiscale varchar(20) DEFAULT NULL,
  Nazionalita varchar(20) DEFAULT NULL,
  Provincia varchar(20) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  TipoStaRicevute varchar(20) DEFAULT NULL,
  Data_Fine date DEFAULT NULL,
  Data_Inizio date DEFAULT NULL,
  Denominazione1 varchar(100) DEFAULT NULL,
  Indirizzo varchar(100) DEFAULT NULL,
  Indirizzo_Email varchar(100) DEFAULT NULL,
  Localita varchar(100) DEFAULT NULL,
  Nome1 varchar(100) DEFAULT NULL,
  Nome_Societa varchar(100) DEFAULT NULL,
  Individuale char(1) DEFAULT NULL,
  Squadre_Prefissate char(1) DEFAULT NULL,
  StampeGiochi int DEFAULT 0
);

CREATE TABLE impostazioni_interfacce (
  ELFIPAPORTASERIALE varchar(50) DEFAULT NULL,
  CENTRALINAINUSO varchar(50) DEFAULT NULL,
  SERVEREP varchar(50) DEFAULT NULL,
  TOTALECAMPI int DEFAULT 0,
  AvvioAutomaticoInterfaccia int DEFAULT 0,
  BalleriniFrequenza int DEFAULT 0,
  BalleriniTimeOutConsuntiva int DEFAULT 0,
  MULTIPULLFREQUENZA int DEFAULT 0,
  ELFIPABATTERIE int DEFAULT NULL,
  ELFIPAFREQUENZA int DEFAULT NULL
);

-- pos insert n=4 @GestioneCentraline.xaml.cs:1296: <n2>|<n>|<x>|'N'
CREATE TABLE inviobatteriaelfipa (
  batteria int DEFAULT NULL,
  Campo int DEFAULT NULL,
  idgara int DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL
);

CREATE TABLE iscrizioni (
  id int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Criteri_Squadra int DEFAULT NULL,
  BibNumber int DEFAULT NULL,
  Calibro int DEFAULT NULL,
  Pettorale_Pre int DEFAULT NULL,
  Progressivo int DEFAULT 0,
  Reiscrizione int DEFAULT 0,
  Importo_Iscrizione int DEFAULT 0,
  GIORNOISC int DEFAULT 0,
  EscludeReintegro int DEFAULT 0,
  ImpegnoManuale int DEFAULT 0,
  IMPORTO_FINALI int DEFAULT 0,
  SCONTO_SOCI int DEFAULT 0,
  Cognome_Nome varchar(100) DEFAULT NULL,
  IndirizzoEmail varchar(100) DEFAULT NULL,
  RagioneSociale varchar(100) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  Sesso varchar(20) DEFAULT NULL,
  Cat_Squadra varchar(20) DEFAULT NULL,
  Codice varchar(20) DEFAULT NULL,
  Codice_Regione_Tessera varchar(20) DEFAULT NULL,
  Nazione varchar(20) DEFAULT NULL,
  Tipo_Tessera varchar(20) DEFAULT NULL,
  Data_Nascita date DEFAULT NULL,
  Importo_Rif_Reintegro decimal(10,2) DEFAULT NULL,
  Importo_Servizio_Campo decimal(10,2) DEFAULT NULL,
  Fucile decimal(10,2) DEFAULT NULL,
  Societa decimal(10,2) DEFAULT NULL,
  Cartucce varchar(50) DEFAULT NULL,
  Squadra varchar(50) DEFAULT NULL,
  Regione varchar(50) DEFAULT NULL,
  Status varchar(50) DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  GruppoSorteggio char(1) DEFAULT NULL,
  DataNascita date DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=2 @ImportaIscrittiDaGestGare.xaml.cs:424 (+2): <dtLastIscrizioni>|'<TestoSql>'
CREATE TABLE iscrizioni_classifichespeciali (
  classifica_speciale varchar(50) DEFAULT NULL,
  idIscrizioni int DEFAULT NULL
);

-- pos insert n=3 @iscrizioni.7.xaml.cs:97 (+1): <tabellaId>|'<Safe>'|'<Safe>'
CREATE TABLE iscrizioni_cognome_nome (
  Col1 varchar(100) DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

CREATE TABLE iscrizioni_giorni (
  idIscrizioni int DEFAULT NULL,
  Id int DEFAULT NULL,
  Giorno int DEFAULT 0,
  N_Squadra int DEFAULT 0,
  N_Posizione int DEFAULT 0,
  Pettorale int DEFAULT 0,
  Specifica char(1) DEFAULT NULL
);

-- pos insert n=1 @IOL.xaml.cs:51 (+1): '<MainWindow>'
CREATE TABLE licenzaiol (
  Col1 varchar(100) DEFAULT NULL
);

CREATE TABLE log_consuntivazione (
  Anno int DEFAULT NULL,
  fatto char(1) DEFAULT NULL,
  Gara int DEFAULT NULL
);

CREATE TABLE nomi (
  N_CAMPO int DEFAULT NULL,
  BATTERIA int DEFAULT NULL,
  GARA int DEFAULT NULL,
  GIORNO int DEFAULT NULL,
  N_PIATTELLI int DEFAULT NULL,
  PETTORALE int DEFAULT NULL,
  SQUADRA int DEFAULT NULL,
  DATA date DEFAULT NULL,
  CODATLETA varchar(50) DEFAULT NULL,
  DISC varchar(50) DEFAULT NULL,
  Discipline varchar(50) DEFAULT NULL,
  NAZ varchar(50) DEFAULT NULL,
  desgara varchar(100) DEFAULT NULL,
  NOME varchar(100) DEFAULT NULL,
  FLAG char(1) DEFAULT NULL,
  SERIE varchar(20) DEFAULT NULL,
  Sesso varchar(20) DEFAULT NULL
);

-- pos insert n=3 @ComposizioneSquadre.6.xaml.cs:727 (+1): <anno>|<gara>|'<Safe>'
CREATE TABLE odt_json (
  anno int DEFAULT NULL,
  gara int DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

CREATE TABLE ordinetiro (
  Giorno int DEFAULT 0,
  ID int DEFAULT NULL,
  IdGara int DEFAULT NULL,
  MATPOM char(1) DEFAULT NULL,
  Ora_Inizio varchar(8) DEFAULT NULL
);

CREATE TABLE ordinetiro_squadre (
  CAMPO int DEFAULT NULL,
  IDORDINETIRO int DEFAULT NULL,
  PROGRESSIVO int DEFAULT NULL,
  SQUADRA int DEFAULT NULL
);

CREATE TABLE premi (
  id int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT 0,
  Numero_Premi int DEFAULT 0,
  Consolazione int DEFAULT 0,
  GruppoPremioRiservato int DEFAULT 0,
  NumeroPremiRiservato int DEFAULT 0,
  Importo_Lordo_Riservati int DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL,
  Importo_Lordo decimal(10,2) DEFAULT NULL,
  Ritenuta_Acconto decimal(10,2) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL,
  Ripartizione_Percentuale char(1) DEFAULT NULL,
  ContaReiscritti char(1) DEFAULT NULL,
  Tipo char(1) DEFAULT NULL,
  Riservato char(1) DEFAULT NULL,
  Giorno char(1) DEFAULT NULL,
  TipoFinale varchar(20) DEFAULT NULL,
  ClaSpe varchar(50) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=3 @ImportazioneMassiva.GestGare.xaml.cs:378: <dtid>|'<Tables>'|'<x>'
CREATE TABLE premi_catqua (
  Categoria varchar(20) DEFAULT NULL,
  IdPremi int DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

-- pos insert n=3 @FinePremi.xaml.cs:82 (+3): (selectidfromgestgaredb|NOW()|'C'
CREATE TABLE premi_consuntivati (
  DataOra datetime DEFAULT NULL,
  idpremio int DEFAULT NULL,
  Operazione char(1) DEFAULT NULL
);

-- pos insert n=4 @ImportazioneMassiva.GestGare.xaml.cs:362: <dtid>|<p>|<Tables>|<Tables>
CREATE TABLE premi_importi (
  IdPremi int DEFAULT NULL,
  ImportoPremio decimal(10,2) DEFAULT NULL,
  NumeroPremi int DEFAULT 0,
  Progressivo int DEFAULT NULL
);

-- pos insert n=2 @Programma.4.xaml.cs:245: <dt>|'<x>'
CREATE TABLE premi_serie (
  IdPremio int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL
);

CREATE TABLE priorita_campi (
  IDGARA int DEFAULT NULL,
  GRUPPO int DEFAULT NULL,
  SEQUENZA int DEFAULT NULL,
  Priorita int DEFAULT 0
);

CREATE TABLE programma (
  id int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT 0,
  Gara int DEFAULT 0,
  GaraOK int DEFAULT 0,
  Piattelli_Ind int DEFAULT 0,
  Numero_Zeri int DEFAULT 0,
  PiattelliSerie int DEFAULT 0,
  Annullata int DEFAULT 0,
  GaraFederale int DEFAULT 0,
  Gara_Fitav varchar(50) DEFAULT NULL,
  Regione varchar(50) DEFAULT NULL,
  Maggioranza varchar(50) DEFAULT NULL,
  Gara_Abbinata1 varchar(50) DEFAULT NULL,
  Gara_Abbinata2 varchar(50) DEFAULT NULL,
  Massimo_Class_Speciali varchar(50) DEFAULT NULL,
  Serie_Clas varchar(50) DEFAULT NULL,
  Gara_Maggioranza varchar(50) DEFAULT NULL,
  FinaleCampIt varchar(50) DEFAULT NULL,
  ZeriElica varchar(50) DEFAULT NULL,
  ElicaSingola varchar(50) DEFAULT NULL,
  ElicaDoppietto varchar(50) DEFAULT NULL,
  ElicaTripletto varchar(50) DEFAULT NULL,
  FitascPosiz varchar(50) DEFAULT NULL,
  ClassInternaz varchar(50) DEFAULT NULL,
  MolteSquadre varchar(50) DEFAULT NULL,
  ClassUpDate varchar(50) DEFAULT NULL,
  AcqBox_Aggiornamento varchar(50) DEFAULT NULL,
  DistanziaEl varchar(50) DEFAULT NULL,
  RegoleFinali varchar(50) DEFAULT NULL,
  Giorni varchar(50) DEFAULT NULL,
  TA2Colpi varchar(50) DEFAULT NULL,
  FUNuova varchar(50) DEFAULT NULL,
  IscIol varchar(50) DEFAULT NULL,
  SudClaGru_Abilitato varchar(50) DEFAULT NULL,
  SudClaGru_Serie varchar(50) DEFAULT NULL,
  SudClaGru_A varchar(50) DEFAULT NULL,
  SudClaGru_B varchar(50) DEFAULT NULL,
  SudClaGru_Finale varchar(50) DEFAULT NULL,
  CampoAN varchar(50) DEFAULT NULL,
  ClassificaPresunta varchar(50) DEFAULT NULL,
  MixedTeam_Iscr1 varchar(50) DEFAULT NULL,
  MixedTeam_Rei1 varchar(50) DEFAULT NULL,
  MixedTeam_Iscr2 varchar(50) DEFAULT NULL,
  MixedTeam_Rei2 varchar(50) DEFAULT NULL,
  Training varchar(50) DEFAULT NULL,
  AnnoTraining varchar(50) DEFAULT NULL,
  AltraSocieta varchar(50) DEFAULT NULL,
  Logo varchar(50) DEFAULT NULL,
  PinFineGara varchar(50) DEFAULT NULL,
  Coordinatore varchar(50) DEFAULT NULL,
  Classificazione varchar(50) DEFAULT NULL,
  nGruppoSorteggio varchar(50) DEFAULT NULL,
  SCONTO_SOCI varchar(50) DEFAULT NULL,
  SocietaImportata varchar(50) DEFAULT NULL,
  Denominazione1 varchar(100) DEFAULT NULL,
  Denominazione2 varchar(100) DEFAULT NULL,
  Nome_Societa varchar(100) DEFAULT NULL,
  Localita varchar(100) DEFAULT NULL,
  Indirizzo_EMail varchar(100) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Codice_Societa varchar(20) DEFAULT NULL,
  Provincia varchar(20) DEFAULT NULL,
  Tipo_Consuntivazione varchar(20) DEFAULT NULL,
  Cap varchar(20) DEFAULT NULL,
  CodiceFiscale varchar(20) DEFAULT NULL,
  CodiceEvento varchar(20) DEFAULT NULL,
  Data_Inizio date DEFAULT NULL,
  Data_Fine date DEFAULT NULL,
  Tipo_Competizione char(1) DEFAULT NULL,
  Gara_Scorrere char(1) DEFAULT NULL,
  Individuale char(1) DEFAULT NULL,
  Squadre_Prefissate char(1) DEFAULT NULL,
  Squadre_Non_Prefissate char(1) DEFAULT NULL,
  Sorteggio char(1) DEFAULT NULL,
  Premi_Netti char(1) DEFAULT NULL,
  Isc_2Giorno char(1) DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  PartGio char(1) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL,
  Importo_Iscrizione decimal(10,2) DEFAULT NULL,
  Importo_Abbonamento decimal(10,2) DEFAULT NULL,
  Importo_Cauzione decimal(10,2) DEFAULT NULL,
  Importo_Rif_Reintegro decimal(10,2) DEFAULT NULL,
  Importo_Rif_Reint_Abb decimal(10,2) DEFAULT NULL,
  Importo_Reiscrizione decimal(10,2) DEFAULT NULL,
  Importo_Servizio_Campo decimal(10,2) DEFAULT NULL,
  Importo_Iscriz_Abb decimal(10,2) DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  Piattelli_Squ int DEFAULT NULL,
  N_Campi int DEFAULT NULL,
  Numero_Giurie int DEFAULT NULL,
  Fitasc int DEFAULT NULL,
  StatinoFitasc int DEFAULT NULL,
  TriplettoPC int DEFAULT NULL,
  DoppiettoPC int DEFAULT NULL,
  NomiBattPC int DEFAULT NULL,
  Durata_Serie int DEFAULT NULL,
  Versione int DEFAULT NULL,
  BibNumber int DEFAULT NULL,
  MixedTeam int DEFAULT NULL,
  ShootingData int DEFAULT NULL,
  OrariOnLine int DEFAULT NULL,
  GaraSG int DEFAULT NULL,
  GaraImportata int DEFAULT NULL,
  SequenzaCampiClass int DEFAULT NULL,
  FlagZeriElica char(1) DEFAULT NULL,
  FlagFineGara char(1) DEFAULT NULL,
  FlagReiClass char(1) DEFAULT NULL,
  Data_Ultimo_Agg date DEFAULT NULL,
  Ora_Ultimo_Agg varchar(8) DEFAULT NULL,
  PRIMARY KEY (id)
) ENGINE=MyISAM;

CREATE TABLE programma2 (
  Anno int DEFAULT 0,
  Gara int DEFAULT 0,
  IOLPagamento int DEFAULT 0,
  IOLPedana int DEFAULT NULL,
  IOLChiusura int DEFAULT NULL,
  Massimo int DEFAULT NULL,
  NumeroMassimoIscrizioni int DEFAULT NULL,
  MassimoIscrittiSocietaBatteria int DEFAULT NULL,
  NumeroMassimoIscrittiOra int DEFAULT NULL,
  IOLINIZIO date DEFAULT NULL,
  IOLFine date DEFAULT NULL,
  IOLCancMod date DEFAULT NULL,
  IOLEmail varchar(50) DEFAULT NULL,
  CompetitionCode varchar(50) DEFAULT NULL,
  Acconto decimal(10,2) DEFAULT NULL,
  OraInizioIscrizioni varchar(8) DEFAULT NULL,
  OraFineIscrizioni varchar(8) DEFAULT NULL
);

-- pos insert n=4 @ImportaIscrittiDaGestGare.xaml.cs:267 (+1): <dtId>|<i>|<NumeroSql>|NULL
CREATE TABLE programma_campi (
  Campo int DEFAULT 0,
  idprogramma int DEFAULT NULL,
  Priorita int DEFAULT NULL,
  Sequenza int DEFAULT NULL
);

-- pos insert n=7 @ProgrammaOrariCampi.xaml.cs:189: <idgara>|'<cGiorno>'|<sequenzaCampo>|'<cbOrarioInizio>'
CREATE TABLE programma_campi_orari (
  Durata varchar(50) DEFAULT NULL,
  DurataPrimaBatteria varchar(50) DEFAULT NULL,
  DurataTraSerie varchar(50) DEFAULT NULL,
  Giorno date DEFAULT NULL,
  idprogramma int DEFAULT NULL,
  OrarioInizio varchar(8) DEFAULT NULL,
  SequenzaCampo int DEFAULT NULL
);

-- pos insert n=2 @ImportaIscrittiDaGestGare.xaml.cs:277 (+2): <dtId>|'<TestoSql>'
CREATE TABLE programma_categorie (
  idProgramma int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL
);

-- pos insert n=2 @adeguaclassifichespeciali.xaml.cs:48: (selectidfromgestgaredb|'<EscapeSql>'
CREATE TABLE programma_claspeciali (
  claspeciale varchar(50) DEFAULT NULL,
  idprogramma int DEFAULT NULL
);

CREATE TABLE programma_finegara (
  IDGARA int DEFAULT NULL,
  ANNO int DEFAULT NULL,
  GARA int DEFAULT NULL,
  FLAGFINEGARA char(1) DEFAULT NULL,
  ORAEVENTO varchar(8) DEFAULT NULL,
  COORDINATORE varchar(50) DEFAULT NULL
);

-- pos insert n=5 @ImportaIscrittiDaGestGare.xaml.cs:297 (+1): <dtId>|<i>|'<TestoSql>'|NULL|NULL
CREATE TABLE programma_giorni (
  Giorno int DEFAULT NULL,
  IdProgramma int DEFAULT NULL,
  Numero_Serie int DEFAULT NULL,
  Col4 varchar(100) DEFAULT NULL,
  Col5 varchar(100) DEFAULT NULL
);

-- pos insert n=2 @ImportaIscrittiDaGestGare.xaml.cs:287 (+2): <dtId>|'<TestoSql>'
CREATE TABLE programma_qualifiche (
  idprogramma int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL
);

CREATE TABLE progressivi (
  Anno int DEFAULT NULL,
  ricevuteIscrizioni varchar(50) DEFAULT NULL
);

CREATE TABLE ricevuteiscrizioni (
  Anno int DEFAULT NULL,
  Progressivo int DEFAULT NULL
);

-- pos insert n=48 @Premi.xaml.cs:380: YEAR(NOW())|<id>|'S'|NOW()|<anno>|<gara>|(SelectCodice_
CREATE TABLE ricevutepremi (
  Anno int DEFAULT NULL,
  AnnoGara int DEFAULT NULL,
  CodiceFiscale varchar(20) DEFAULT NULL,
  Cognome varchar(100) DEFAULT NULL,
  ComuneNascita varchar(100) DEFAULT NULL,
  ComuneResidenza varchar(100) DEFAULT NULL,
  DataGara date DEFAULT NULL,
  DataNascita date DEFAULT NULL,
  DenominazioneGara varchar(100) DEFAULT NULL,
  DescrizioneGruppo varchar(100) DEFAULT NULL,
  EMail varchar(100) DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  IBAN varchar(50) DEFAULT NULL,
  Imponibile decimal(10,2) DEFAULT NULL,
  ImportoPremio decimal(10,2) DEFAULT NULL,
  Imposta decimal(10,2) DEFAULT NULL,
  IndirizzoResidenza varchar(100) DEFAULT NULL,
  Nome varchar(100) DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  ProgressivoIscrizione varchar(50) DEFAULT NULL,
  ProvinciaNascita varchar(20) DEFAULT NULL,
  ProvinciaResidenza varchar(20) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL,
  ReiscrizioneIscrizione varchar(50) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Telefono varchar(50) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Tipo char(1) DEFAULT NULL,
  Col30 varchar(100) DEFAULT NULL,
  Col31 varchar(100) DEFAULT NULL,
  Col32 varchar(100) DEFAULT NULL,
  Col33 varchar(100) DEFAULT NULL,
  Col34 varchar(100) DEFAULT NULL,
  Col35 varchar(100) DEFAULT NULL,
  Col36 varchar(100) DEFAULT NULL,
  Col37 varchar(100) DEFAULT NULL,
  Col38 varchar(100) DEFAULT NULL,
  Col39 varchar(100) DEFAULT NULL,
  Col40 varchar(100) DEFAULT NULL,
  Col41 varchar(100) DEFAULT NULL,
  Col42 varchar(100) DEFAULT NULL,
  Col43 varchar(100) DEFAULT NULL,
  Col44 varchar(100) DEFAULT NULL,
  Col45 varchar(100) DEFAULT NULL,
  Col46 varchar(100) DEFAULT NULL,
  Col47 varchar(100) DEFAULT NULL,
  Col48 varchar(100) DEFAULT NULL
);

CREATE TABLE risultati (
  anno int DEFAULT 0,
  BATTERIA int DEFAULT 0,
  FLAG int DEFAULT 0,
  gara int DEFAULT 0,
  giorno int DEFAULT 0,
  id int DEFAULT 0,
  N_CAMPO int DEFAULT 0,
  Pettorale int DEFAULT 0,
  Posizione int DEFAULT 0,
  Piattelli int DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL,
  sp varchar(50) DEFAULT NULL
);

CREATE TABLE schemipedane (
  IDGARA int DEFAULT NULL,
  ANNO int DEFAULT NULL,
  GARA int DEFAULT NULL,
  CAMPO int DEFAULT NULL,
  SCHEMAMAB varchar(50) DEFAULT NULL
);

CREATE TABLE seqimpostata (
  id int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  SequenzaCampiClass int DEFAULT 0,
  GruppiCampi int DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=4 @ImportazioneMassiva.GestGare.xaml.cs:430: <dtid>|<nu>|<n_seq>|(selectSequenzafromgestg
CREATE TABLE seqimpostata_sequenza (
  Grupposequenza varchar(50) DEFAULT NULL,
  Id_SeqImpostata int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  sequenza int DEFAULT NULL
);

CREATE TABLE sequenzacampi (
  id int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  N_Serie int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  idGara int DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=3 @ImportaIscrittiDaGestGare.xaml.cs:359 (+1): <dtId2>|<j>|<NumeroSql>
CREATE TABLE sequenzacampi_dett (
  id_sequenzacampi int DEFAULT NULL,
  Col2 varchar(100) DEFAULT NULL,
  Col3 varchar(100) DEFAULT NULL
);

-- pos insert n=3 @Classifiche.xaml.cs:748 (+59): <Idstampa>|<i>|'<Safe>'
CREATE TABLE stamperiga (
  Id int DEFAULT 0,
  Progressivo int DEFAULT NULL,
  Stampa text DEFAULT NULL
);

CREATE TABLE stampetestata (
  id int NOT NULL AUTO_INCREMENT,
  Descrizione varchar(100) DEFAULT NULL,
  TipoFunzione varchar(20) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- pos insert n=1 @GestioneCentraline.xaml.cs:603: <n>
CREATE TABLE svuotacampo (
  Col1 varchar(100) DEFAULT NULL
);

-- pos insert n=2 @Tabelle.xaml.cs:614: '<EscapeSql>'|'<EscapeSql>'
CREATE TABLE tabcartucce (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- pos insert n=3 @Tabelle.xaml.cs:596 (+1): '<EscapeSql>'|'<EscapeSql>'|'<EscapeSql>'
CREATE TABLE tabcategorie (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  Sequenza int DEFAULT NULL
);

-- pos insert n=2 @Tabelle.xaml.cs:620: '<EscapeSql>'|'<EscapeSql>'
CREATE TABLE tabcatsquadre (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- pos insert n=2 @Tabelle.xaml.cs:605: '<EscapeSql>'|'<EscapeSql>'
CREATE TABLE tabclaspeciali (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- pos insert n=2 @Tabelle.xaml.cs:611: '<EscapeSql>'|'<EscapeSql>'
CREATE TABLE tabfucili (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- pos insert n=2 @Tabelle.xaml.cs:617: '<EscapeSql>'|'<EscapeSql>'
CREATE TABLE tabnazioni (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- pos insert n=3 @Tabelle.xaml.cs:602 (+1): '<EscapeSql>'|'<EscapeSql>'|'<i>'
CREATE TABLE tabqualifiche (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  Sequenza int DEFAULT NULL
);

CREATE TABLE tabschemi (
  Altezza varchar(50) DEFAULT NULL,
  Gradi_Destra varchar(50) DEFAULT NULL,
  Gradi_Sinistra varchar(50) DEFAULT NULL,
  Macchina varchar(50) DEFAULT NULL,
  Schema int DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL
);

CREATE TABLE tabspecialita (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  Durata_Serie varchar(50) DEFAULT NULL,
  Piattelli int DEFAULT NULL,
  Sequenza int DEFAULT NULL
);

CREATE TABLE tabstatus (
  Codice varchar(20) DEFAULT NULL,
  DesBreve varchar(100) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

CREATE TABLE tabtipotessera (
  Descrizione varchar(100) DEFAULT NULL
);

CREATE TABLE to_microplus (
  Anno int DEFAULT NULL,
  Buoni int DEFAULT NULL,
  Campo int DEFAULT NULL,
  Gara int DEFAULT NULL,
  IDPosizione int DEFAULT NULL,
  Piattelli int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  BibNo varchar(50) DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL
);

CREATE TABLE tracking (
  ANNO int DEFAULT NULL,
  GARA int DEFAULT NULL,
  IDGARA int DEFAULT NULL,
  GIORNO int DEFAULT 0,
  COMPOSIZIONE_SQUADRE int DEFAULT 0,
  SORTEGGIO int DEFAULT 0,
  ORDINE_TIRO int DEFAULT 0,
  Gruppi int DEFAULT 0,
  iscrizioni int DEFAULT 0,
  Premi int DEFAULT 0,
  Programma int DEFAULT 0
);

-- pos insert n=6 @Stampe.6.xaml.cs:819 (+3): <anno>|<gara>|'<EscapeSqlText>'|1|'<EscapeSqlText>'|'<E
CREATE TABLE ufficialigara (
  Anno int DEFAULT NULL,
  campo int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  Nome varchar(100) DEFAULT NULL,
  Progre varchar(50) DEFAULT NULL
);

CREATE TABLE versioningstampe (
  ID int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  gara int DEFAULT NULL,
  stampa varchar(100) DEFAULT NULL,
  note varchar(100) DEFAULT NULL,
  dataora date DEFAULT NULL,
  versione int DEFAULT 0,
  PRIMARY KEY (ID)
);

-- pos insert n=3 @Classifiche.xaml.cs:733 (+5): <Idversioning>|<i>|'<Safe>'
CREATE TABLE versioningstamperiga (
  ID int DEFAULT 0,
  Progressivo int DEFAULT 0,
  Testo text DEFAULT NULL
);
-- Entries of one competition by team (Squadra, first column) and category (one column per category of the
-- competition, named by its code); DB.EseguiPivotIscrizioni calls it, the callers add the totals.
DELIMITER $$
CREATE PROCEDURE sp_pivot_iscrizioni(IN pAnno INT, IN pGara INT)
BEGIN
  SELECT GROUP_CONCAT(DISTINCT CONCAT('COUNT(CASE WHEN Categoria = ', QUOTE(Categoria), ' THEN 1 END) AS `',
                                      REPLACE(Categoria, '`', '``'), '`') ORDER BY Categoria SEPARATOR ', ')
    INTO @colonne
    FROM iscrizioni WHERE Anno = pAnno AND Gara = pGara AND Categoria <> '';
  SET @pivot = CONCAT('SELECT Squadra', IFNULL(CONCAT(', ', @colonne), ''),
                      ' FROM iscrizioni WHERE Anno = ', pAnno, ' AND Gara = ', pGara,
                      ' GROUP BY Squadra ORDER BY Squadra');
  PREPARE stmt FROM @pivot;
  EXECUTE stmt;
  DEALLOCATE PREPARE stmt;
END$$
DELIMITER ;
