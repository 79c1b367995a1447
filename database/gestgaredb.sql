-- Database gestgaredb: the competitions (programme, entries, squads, scores, rankings, prizes, prints).
-- Written from the code's SQL: positional inserts fix column count and order.
DROP DATABASE IF EXISTS gestgaredb;
CREATE DATABASE gestgaredb;
USE gestgaredb;

CREATE TABLE abilitazionecampi (
  campo int DEFAULT NULL,
  abilitato int DEFAULT 0,
  campoint int DEFAULT NULL,
  SOSPENSIONE int DEFAULT 0
);

CREATE TABLE aggiornamentoanates (
  DataAggiornamento varchar(50) DEFAULT NULL
);

-- insert ignore with the columns of the imported table (Tabelle.xaml.cs:668)
CREATE TABLE anagrafica (
  tipotessera varchar(20) DEFAULT NULL,
  cognome varchar(100) DEFAULT NULL,
  nome varchar(100) DEFAULT NULL,
  Tessera varchar(20) NOT NULL,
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
  ProvinciaNascita varchar(20) DEFAULT NULL,
  PRIMARY KEY (Tessera)
);

CREATE TABLE appobilancio (
  ID int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  VoceBilancio varchar(100) DEFAULT NULL,
  Numero decimal(10,2) DEFAULT 0,
  Entrate decimal(10,2) DEFAULT 0,
  Uscite decimal(10,2) DEFAULT 0,
  Differenza decimal(10,2) DEFAULT 0
);

CREATE TABLE apposorteggio (
  ANNO int DEFAULT NULL,
  GARA int DEFAULT NULL,
  NSORTEGGIO int DEFAULT NULL,
  POS varchar(50) DEFAULT NULL,
  TIRATORE varchar(50) DEFAULT NULL,
  CAT varchar(50) DEFAULT NULL,
  TESSERA varchar(20) DEFAULT NULL,
  QUA varchar(20) DEFAULT NULL
);

CREATE TABLE batterie (
  ID int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT 0,
  Gara int DEFAULT NULL,
  giorno int DEFAULT 0,
  Campo int DEFAULT 0,
  Batteria int DEFAULT 0,
  Squadra int DEFAULT 0,
  Serie varchar(20) DEFAULT NULL,
  orario varchar(8) DEFAULT NULL,
  data date DEFAULT NULL,
  matpom char(1) DEFAULT NULL,
  manuale int DEFAULT 0,
  CampoFisico int DEFAULT NULL,
  consuntivata int DEFAULT 0,
  flag_stato int DEFAULT 0,
  GRUPPO int DEFAULT NULL,
  npiattelli int DEFAULT NULL,
  Stato int DEFAULT 0,
  aggiornata int DEFAULT 0,
  Tipo int DEFAULT NULL,
  AcqBox int DEFAULT 0,
  MaxComponenti int DEFAULT 0,
  Statino varchar(50) DEFAULT NULL,
  Tipo_Serie varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  DesTabellone varchar(100) DEFAULT NULL,
  PRIMARY KEY (ID)
);

CREATE TABLE batterie_posizione (
  ID int NOT NULL AUTO_INCREMENT,
  IdBatteria int DEFAULT NULL,
  Posizione int DEFAULT 0,
  Progressivo int DEFAULT 0,
  reiscrizione int DEFAULT 0,
  pettorale int DEFAULT 0,
  Piattelli1 varchar(50) DEFAULT NULL,
  Piattelli2 varchar(50) DEFAULT NULL,
  buoni int DEFAULT 0,
  zeri int DEFAULT 0,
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

-- select * is read by position: 3 = orario, 4 = text (Stampe.VisualizzaSequenza.cs)
CREATE TABLE batteriecommento (
  anno int DEFAULT NULL,
  gara int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  orario varchar(8) DEFAULT NULL,
  Riga varchar(255) DEFAULT NULL,
  IDGARA int DEFAULT NULL
);

-- Programma.PremiRiservati publishes the squads with on duplicate key: the key of gestgareiol.batterie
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
  BattChiusa varchar(50) DEFAULT NULL,
  PRIMARY KEY (Codice_Societa, anno, Gara, DataCorr, Campo, Batteria)
);

-- values: id of classificheconfigurazione, the first 8 columns of the ranking, its last column (PiuGare.xaml.cs)
CREATE TABLE classificaconfigurazionerisultati (
  IdConfigurazione int DEFAULT NULL,
  C1 varchar(100) DEFAULT NULL,
  C2 varchar(100) DEFAULT NULL,
  C3 varchar(100) DEFAULT NULL,
  C4 varchar(100) DEFAULT NULL,
  C5 varchar(100) DEFAULT NULL,
  C6 varchar(100) DEFAULT NULL,
  C7 varchar(100) DEFAULT NULL,
  C8 varchar(100) DEFAULT NULL,
  Totale decimal(10,2) DEFAULT NULL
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

CREATE TABLE classificheconfigurazionegare (
  IdConfigurazione int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL
);

-- positional inserts in MainWindow.xaml.cs (static rankings)
CREATE TABLE classifichestatiche (
  idgara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  TotaleQualifica int DEFAULT NULL,
  SerieA varchar(255) DEFAULT NULL,
  Step1 int DEFAULT NULL,
  Step2 int DEFAULT NULL,
  Step3 int DEFAULT NULL,
  Step4 int DEFAULT NULL,
  Step5 int DEFAULT NULL,
  TotaleFinale int DEFAULT NULL,
  SerieB varchar(255) DEFAULT NULL,
  Flag tinyint(1) DEFAULT NULL
);

CREATE TABLE classifichestatichedettaglio (
  idgara int DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  Posizione int DEFAULT NULL,
  Serie int DEFAULT NULL,
  Valore int DEFAULT NULL,
  Flag tinyint(1) DEFAULT NULL
);

CREATE TABLE classifichestatichesquadra (
  idgara int DEFAULT NULL,
  Categoria varchar(50) DEFAULT NULL,
  Squadra varchar(100) DEFAULT NULL,
  Posizione int DEFAULT NULL,
  Totale int DEFAULT NULL,
  ShootIn int DEFAULT NULL,
  Step1 int DEFAULT NULL,
  Step2 int DEFAULT NULL,
  Step3 int DEFAULT NULL,
  TotaleFinale int DEFAULT NULL,
  ShootOff int DEFAULT NULL,
  Flag tinyint(1) DEFAULT NULL
);

CREATE TABLE classifichestatichesquadratiratori (
  idgara int DEFAULT NULL,
  Categoria varchar(50) DEFAULT NULL,
  Squadra varchar(100) DEFAULT NULL,
  Posizione int DEFAULT NULL,
  PosizioneInSquadra int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  Totale int DEFAULT NULL,
  ShootIn int DEFAULT NULL,
  Step1 int DEFAULT NULL,
  Step2 int DEFAULT NULL,
  Step3 int DEFAULT NULL,
  TotaleFinale int DEFAULT NULL,
  ShootOff int DEFAULT NULL,
  Flag tinyint(1) DEFAULT NULL
);

CREATE TABLE classifichestatichesquadratiratoridettaglio (
  idgara int DEFAULT NULL,
  Categoria varchar(50) DEFAULT NULL,
  Squadra varchar(100) DEFAULT NULL,
  Posizione int DEFAULT NULL,
  PosizioneInSquadra int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  Serie varchar(20) DEFAULT NULL,
  Valore int DEFAULT NULL,
  Flag tinyint(1) DEFAULT NULL
);

CREATE TABLE competitiontype (
  id varchar(20) NOT NULL,
  descrizione varchar(100) DEFAULT NULL,
  tipo varchar(50) DEFAULT NULL,
  stato varchar(50) DEFAULT NULL,
  corporate varchar(10) DEFAULT NULL,
  PRIMARY KEY (id)
);

-- positional insert of 5 values (ImportaIscrittiDaGestGare.xaml.cs)
CREATE TABLE criteri_catqua_gruppi (
  IdCriterio int DEFAULT NULL,
  IDCriterioTestata int DEFAULT NULL,
  IDGruppo int DEFAULT NULL,
  Minimo int DEFAULT 0,
  Massimo int DEFAULT 0
);

-- positional insert of 5 values (ImportaIscrittiDaGestGare.xaml.cs)
CREATE TABLE criteri_catqua_righe (
  IDCriterio int DEFAULT 0,
  IDCriterioTestata int DEFAULT NULL,
  Categoria varchar(10) DEFAULT NULL,
  Qualifica varchar(10) DEFAULT NULL,
  IDGruppo int DEFAULT NULL
);

CREATE TABLE criteri_catqua_testata (
  IdCriterio int DEFAULT NULL,
  IdCriterioTestata int DEFAULT NULL,
  Minimo int DEFAULT NULL,
  Massimo int DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- the flags are written as TRUE/FALSE and read back with Convert.ToBoolean (Programma.ScriviGara.cs, Programma.LeggiGara.cs)
CREATE TABLE criterisquadre (
  Id int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  N_Componenti int DEFAULT NULL,
  Flag_Inferiore tinyint(1) DEFAULT 0,
  SoloCategorie char(1) DEFAULT NULL,
  TotMinimoQua int DEFAULT NULL,
  N_Jolly int DEFAULT 0,
  AccettaNumeroInferiore tinyint(1) DEFAULT 0,
  SoloQualifiche tinyint(1) DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL,
  PRIMARY KEY (Id)
);

CREATE TABLE criterisquadreprefissate (
  ID int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  IDCriterio int DEFAULT NULL,
  N_Componenti int DEFAULT NULL,
  AccettaCategorieInferiori int DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  PRIMARY KEY (ID)
);

-- positional insert of 5 values (Programma.cs)
CREATE TABLE criterisquadreprefissate_catqua (
  IDCriterio int DEFAULT 0,
  IDTestata int DEFAULT NULL,
  IDGruppo int DEFAULT NULL,
  Categoria varchar(10) DEFAULT NULL,
  Qualifica varchar(10) DEFAULT NULL
);

-- positional insert of 5 values (Programma.cs)
CREATE TABLE criterisquadreprefissate_gruppi (
  IDCriterio int DEFAULT NULL,
  IDTestata int DEFAULT NULL,
  IDGruppo int DEFAULT NULL,
  Minimo int DEFAULT 0,
  Massimo int DEFAULT 0
);

-- positional insert of 3 values (Programma.cs)
CREATE TABLE criterisquadreprefissate_testata (
  IDCriterio int DEFAULT NULL,
  IDTestata int DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL
);

CREATE TABLE errori (
  idErrori int NOT NULL AUTO_INCREMENT,
  DataOra datetime DEFAULT NULL,
  Modulo varchar(100) DEFAULT NULL,
  Procedura varchar(100) DEFAULT NULL,
  Descrizione text DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  PRIMARY KEY (idErrori)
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
  FASE varchar(50) DEFAULT NULL,
  Piattelli int DEFAULT 0,
  TiratoridaEscludere int DEFAULT 0
);

-- select * is read by position: 5 = Gruppo, 6 = Descrizione (Classifiche.xaml.cs)
CREATE TABLE gruppi (
  id int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Tipo char(1) DEFAULT NULL,
  Gruppo int DEFAULT 0,
  Descrizione varchar(100) DEFAULT NULL,
  TipoFinale char(1) DEFAULT NULL,
  Online char(1) DEFAULT NULL,
  GruppoPriorita int DEFAULT 0,
  PRIMARY KEY (id)
);

CREATE TABLE gruppi_catqua (
  IdGruppi int DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

-- id = group id of the federation (Utilita.ImportaGareFidis.cs)
CREATE TABLE gruppi_id_fitav (
  id varchar(50) DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Gruppo int DEFAULT NULL
);

CREATE TABLE gruppisquadre (
  id int NOT NULL AUTO_INCREMENT,
  idgara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  pettorale_iniziale int DEFAULT NULL,
  gruppo int DEFAULT 0,
  squadra_iniziale int DEFAULT 0,
  Isc2Giorno int DEFAULT 0,
  descrizione varchar(100) DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  PRIMARY KEY (id)
);

CREATE TABLE gruppisquadre_catqua (
  idgruppisquadre int DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

CREATE TABLE gruppisquadre_dett (
  idGruppisquadre int DEFAULT NULL,
  N_Componenti int DEFAULT 0,
  N_SQUADRE int DEFAULT 0
);

CREATE TABLE gruppisquadre_giorni (
  idGruppiSquadre int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  Numero_Serie int DEFAULT NULL
);

CREATE TABLE importiiscrizioni (
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  Importo_Iscrizione decimal(10,2) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL
);

-- one settings row (Rec = 1), written from the columns of Impostazioni.xaml.cs bMemorizza_Click
CREATE TABLE impostazioni (
  Rec int NOT NULL,
  Codice_Societa varchar(20) DEFAULT NULL,
  Nome1 varchar(100) DEFAULT NULL,
  Nome2 varchar(100) DEFAULT NULL,
  Indirizzo varchar(100) DEFAULT NULL,
  CAP varchar(20) DEFAULT NULL,
  Localita varchar(100) DEFAULT NULL,
  Provincia varchar(20) DEFAULT NULL,
  CodiceFiscale varchar(20) DEFAULT NULL,
  PartitaIVA varchar(20) DEFAULT NULL,
  Nazionalita varchar(20) DEFAULT NULL,
  Logo varchar(255) DEFAULT NULL,
  Statino_Prefincato char(1) DEFAULT NULL,
  LogoStatino char(1) DEFAULT NULL,
  Statini_Pagina int DEFAULT NULL,
  IscrStatino int DEFAULT NULL,
  IscrCopieStatino int DEFAULT NULL,
  AggiornareClassificaMinuti int DEFAULT NULL,
  StampeOris char(1) DEFAULT NULL,
  ElfipaTxt_Csv char(1) DEFAULT NULL,
  AbilIdShooting char(1) DEFAULT NULL,
  MinutiCalcoloPremiRiservati int DEFAULT NULL,
  ModoEstrazioneClassifica char(1) DEFAULT NULL,
  AbilStampaStatino char(1) DEFAULT NULL,
  FormatoData varchar(20) DEFAULT NULL,
  Indirizzo_Email varchar(100) DEFAULT NULL,
  Telefono varchar(50) DEFAULT NULL,
  AbilStaRicevute int DEFAULT NULL,
  TipoStaRicevute char(1) DEFAULT NULL,
  Lingua int DEFAULT NULL,
  Nome_Societa varchar(100) DEFAULT NULL,
  Denominazione1 varchar(100) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  Data_Inizio date DEFAULT NULL,
  Data_Fine date DEFAULT NULL,
  Individuale char(1) DEFAULT NULL,
  Squadre_Prefissate char(1) DEFAULT NULL,
  StampeGiochi int DEFAULT 0,
  PRIMARY KEY (Rec)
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

CREATE TABLE inviobatteriaelfipa (
  idgara int DEFAULT NULL,
  batteria int DEFAULT NULL,
  Campo int DEFAULT NULL,
  Inviata char(1) DEFAULT NULL
);

CREATE TABLE iscrizioni (
  id int NOT NULL AUTO_INCREMENT,
  IdGara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Progressivo int DEFAULT 0,
  Reiscrizione int DEFAULT 0,
  Codice varchar(20) DEFAULT NULL,
  Pettorale_Pre int DEFAULT NULL,
  Cognome_Nome varchar(100) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  Tipo_Tessera varchar(20) DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL,
  Importo_Iscrizione decimal(10,2) DEFAULT 0,
  Importo_Rif_Reintegro decimal(10,2) DEFAULT NULL,
  Fucile varchar(20) DEFAULT NULL,
  Cartucce varchar(50) DEFAULT NULL,
  Calibro varchar(20) DEFAULT NULL,
  Importo_Servizio_Campo decimal(10,2) DEFAULT NULL,
  Squadra varchar(50) DEFAULT NULL,
  Cat_Squadra varchar(20) DEFAULT NULL,
  Data_Nascita date DEFAULT NULL,
  Societa varchar(20) DEFAULT NULL,
  GIORNOISC int DEFAULT 0,
  Sesso varchar(20) DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  Criteri_Squadra int DEFAULT NULL,
  GruppoSorteggio varchar(20) DEFAULT NULL,
  IndirizzoEmail varchar(100) DEFAULT NULL,
  BibNumber int DEFAULT NULL,
  EscludeReintegro int DEFAULT 0,
  ImpegnoManuale int DEFAULT 0,
  IMPORTO_FINALI int DEFAULT 0,
  SCONTO_SOCI int DEFAULT 0,
  Codice_Regione_Tessera varchar(20) DEFAULT NULL,
  Nazione varchar(20) DEFAULT NULL,
  Status varchar(50) DEFAULT NULL,
  PRIMARY KEY (id)
);

CREATE TABLE iscrizioni_classifichespeciali (
  idIscrizioni int DEFAULT NULL,
  classifica_speciale varchar(50) DEFAULT NULL
);

CREATE TABLE iscrizioni_cognome_nome (
  idIscrizioni int DEFAULT NULL,
  Cognome varchar(100) DEFAULT NULL,
  Nome varchar(100) DEFAULT NULL
);

CREATE TABLE iscrizioni_giorni (
  id int NOT NULL AUTO_INCREMENT,
  idIscrizioni int DEFAULT NULL,
  Giorno int DEFAULT 0,
  N_Squadra int DEFAULT 0,
  N_Posizione int DEFAULT 0,
  Pettorale int DEFAULT 0,
  Specifica char(1) DEFAULT NULL,
  PRIMARY KEY (id)
);

CREATE TABLE licenzaiol (
  Licenza varchar(255) DEFAULT NULL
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

CREATE TABLE odt_json (
  anno int DEFAULT NULL,
  gara int DEFAULT NULL,
  json longtext DEFAULT NULL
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
  Id int NOT NULL AUTO_INCREMENT,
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
  PRIMARY KEY (Id)
);

CREATE TABLE premi_catqua (
  IdPremi int DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

CREATE TABLE premi_consuntivati (
  idpremio int DEFAULT NULL,
  DataOra datetime DEFAULT NULL,
  Operazione char(1) DEFAULT NULL
);

CREATE TABLE premi_importi (
  IdPremi int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  NumeroPremi int DEFAULT 0,
  ImportoPremio decimal(10,2) DEFAULT NULL
);

CREATE TABLE premi_serie (
  IdPremio int DEFAULT NULL,
  Serie varchar(50) DEFAULT NULL
);

CREATE TABLE priorita_campi (
  idGara int DEFAULT NULL,
  GRUPPO int DEFAULT NULL,
  SEQUENZA int DEFAULT NULL,
  Priorita int DEFAULT 0
);

CREATE TABLE programma (
  Id int NOT NULL AUTO_INCREMENT,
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
  Reintegro char(1) DEFAULT NULL,
  Importo_Iscrizione decimal(10,2) DEFAULT NULL,
  Importo_Abbonamento decimal(10,2) DEFAULT NULL,
  Importo_Cauzione decimal(10,2) DEFAULT NULL,
  Importo_Rif_Reintegro decimal(10,2) DEFAULT NULL,
  Importo_Rif_Reint_Abb decimal(10,2) DEFAULT NULL,
  Importo_Reiscrizione decimal(10,2) DEFAULT NULL,
  Importo_Servizio_Campo decimal(10,2) DEFAULT NULL,
  Importo_Iscriz_Abb decimal(10,2) DEFAULT NULL,
  QuotaPremio decimal(10,2) DEFAULT NULL,
  Reiscrizione char(1) DEFAULT NULL,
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
  MakeaBreak int DEFAULT 0,
  Data_Ultimo_Agg date DEFAULT NULL,
  Ora_Ultimo_Agg varchar(8) DEFAULT NULL,
  PRIMARY KEY (Id)
) ENGINE=MyISAM;

-- Programma.IscrizioniOnline saves the online set-up with on duplicate key: one row a competition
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
  OraFineIscrizioni varchar(8) DEFAULT NULL,
  PRIMARY KEY (Anno, Gara)
);

CREATE TABLE programma_campi (
  IdProgramma int DEFAULT NULL,
  Sequenza int DEFAULT NULL,
  Campo int DEFAULT 0,
  Priorita int DEFAULT NULL
);

CREATE TABLE programma_campi_orari (
  idprogramma int DEFAULT NULL,
  Giorno date DEFAULT NULL,
  SequenzaCampo int DEFAULT NULL,
  OrarioInizio varchar(8) DEFAULT NULL,
  Durata decimal(10,2) DEFAULT NULL,
  DurataPrimaBatteria decimal(10,2) DEFAULT NULL,
  DurataTraSerie decimal(10,2) DEFAULT NULL
);

CREATE TABLE programma_categorie (
  IdProgramma int DEFAULT NULL,
  Categoria varchar(20) DEFAULT NULL
);

CREATE TABLE programma_claspeciali (
  idprogramma int DEFAULT NULL,
  claspeciale varchar(50) DEFAULT NULL
);

CREATE TABLE programma_finegara (
  IDGARA int DEFAULT NULL,
  ANNO int DEFAULT NULL,
  GARA int DEFAULT NULL,
  FLAGFINEGARA char(1) DEFAULT NULL,
  ORAEVENTO varchar(8) DEFAULT NULL,
  COORDINATORE varchar(50) DEFAULT NULL
);

CREATE TABLE programma_giorni (
  IdProgramma int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  Numero_Serie int DEFAULT NULL,
  Data date DEFAULT NULL,
  Orario varchar(8) DEFAULT NULL
);

CREATE TABLE programma_qualifiche (
  IdProgramma int DEFAULT NULL,
  Qualifica varchar(20) DEFAULT NULL
);

CREATE TABLE progressivi (
  Anno int DEFAULT NULL,
  ricevuteIscrizioni varchar(50) DEFAULT NULL
);

CREATE TABLE ricevuteiscrizioni (
  Anno int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Societa varchar(100) DEFAULT NULL,
  Indirizzo varchar(100) DEFAULT NULL,
  CAP varchar(20) DEFAULT NULL,
  Localita varchar(100) DEFAULT NULL,
  Provincia varchar(20) DEFAULT NULL,
  CFSocieta varchar(20) DEFAULT NULL,
  Data date DEFAULT NULL,
  Cognome_Nome varchar(100) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  CF varchar(20) DEFAULT NULL,
  Iscrizione decimal(10,2) DEFAULT 0,
  DataGara date DEFAULT NULL,
  Totale decimal(10,2) DEFAULT 0,
  ServizioCampo decimal(10,2) DEFAULT 0
);

-- column order: Premi.xaml.cs positional insert and the import of Tabelle.xaml.cs
CREATE TABLE ricevutepremi (
  Anno int NOT NULL,
  Progressivo int NOT NULL,
  Tipo char(1) NOT NULL,
  Data datetime DEFAULT NULL,
  AnnoGara int DEFAULT NULL,
  Gara int DEFAULT NULL,
  CodSocieta varchar(20) DEFAULT NULL,
  Societa varchar(100) DEFAULT NULL,
  Indirizzo varchar(100) DEFAULT NULL,
  CAP varchar(20) DEFAULT NULL,
  Localita varchar(100) DEFAULT NULL,
  Provincia varchar(20) DEFAULT NULL,
  Nazione varchar(50) DEFAULT NULL,
  CFSocieta varchar(20) DEFAULT NULL,
  Cognome varchar(100) DEFAULT NULL,
  Nome varchar(100) DEFAULT NULL,
  Tessera varchar(20) DEFAULT NULL,
  TipoTessera varchar(20) DEFAULT NULL,
  DataNascita date DEFAULT NULL,
  ComuneNascita varchar(100) DEFAULT NULL,
  ProvinciaNascita varchar(20) DEFAULT NULL,
  ComuneResidenza varchar(100) DEFAULT NULL,
  IndirizzoResidenza varchar(100) DEFAULT NULL,
  Presso varchar(100) DEFAULT NULL,
  ProvinciaResidenza varchar(20) DEFAULT NULL,
  Nazionalita varchar(50) DEFAULT NULL,
  CAPResidenza varchar(20) DEFAULT NULL,
  CodiceFiscale varchar(20) DEFAULT NULL,
  EMail varchar(100) DEFAULT NULL,
  Telefono varchar(50) DEFAULT NULL,
  Cellulare varchar(50) DEFAULT NULL,
  IBAN varchar(50) DEFAULT NULL,
  Specialita varchar(20) DEFAULT NULL,
  DataGara date DEFAULT NULL,
  DenominazioneGara varchar(100) DEFAULT NULL,
  Codice int DEFAULT NULL,
  Reiscrizione int DEFAULT NULL,
  SpecificaPremio varchar(100) DEFAULT NULL,
  Logo varchar(255) DEFAULT NULL,
  ImportoPremio decimal(10,2) DEFAULT NULL,
  Imponibile decimal(10,2) DEFAULT NULL,
  Imposta decimal(10,2) DEFAULT NULL,
  Iscrizione decimal(10,2) DEFAULT NULL,
  Reintegro decimal(10,2) DEFAULT NULL,
  Gruppo int DEFAULT NULL,
  DescrizioneGruppo varchar(100) DEFAULT NULL,
  ProgressivoIscrizione int DEFAULT NULL,
  ReiscrizioneIscrizione int DEFAULT NULL,
  PRIMARY KEY (Anno, Tipo, Progressivo)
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
  Id int NOT NULL AUTO_INCREMENT,
  Idgara int DEFAULT NULL,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  SequenzaCampiClass int DEFAULT 0,
  GruppiCampi int DEFAULT NULL,
  PRIMARY KEY (Id)
);

CREATE TABLE seqimpostata_sequenza (
  Id_SeqImpostata int DEFAULT NULL,
  Grupposequenza int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  sequenza int DEFAULT NULL
);

CREATE TABLE sequenzacampi (
  Id int NOT NULL AUTO_INCREMENT,
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  N_Serie int DEFAULT NULL,
  Giorno int DEFAULT NULL,
  idGara int DEFAULT NULL,
  MatPom char(1) DEFAULT NULL,
  PRIMARY KEY (Id)
);

CREATE TABLE sequenzacampi_dett (
  Id_SequenzaCampi int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
  Campo int DEFAULT NULL
);

-- positional insert of 3 values (Classifiche.xaml.cs)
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

CREATE TABLE svuotacampo (
  Campo int DEFAULT NULL
);

-- positional insert of 2 values (Tabelle.xaml.cs)
CREATE TABLE tabcartucce (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- positional insert of 3 values (Tabelle.xaml.cs)
CREATE TABLE tabcategorie (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  Sequenza int DEFAULT NULL
);

-- positional insert of 2 values (Tabelle.xaml.cs)
CREATE TABLE tabcatsquadre (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- positional insert of 2 values (Tabelle.xaml.cs)
CREATE TABLE tabclaspeciali (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- positional insert of 2 values (Tabelle.xaml.cs)
CREATE TABLE tabfucili (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- positional insert of 2 values (Tabelle.xaml.cs)
CREATE TABLE tabnazioni (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL
);

-- positional insert of 3 values (Tabelle.xaml.cs)
CREATE TABLE tabqualifiche (
  Codice varchar(20) DEFAULT NULL,
  Descrizione varchar(100) DEFAULT NULL,
  Sequenza int DEFAULT NULL
);

CREATE TABLE tabschemi (
  Specialita varchar(20) DEFAULT NULL,
  Schema int DEFAULT NULL,
  Macchina int DEFAULT NULL,
  Gradi_Destra int DEFAULT NULL,
  Gradi_Sinistra int DEFAULT NULL,
  Altezza decimal(10,2) DEFAULT NULL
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
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  idGara int DEFAULT NULL,
  GIORNO int DEFAULT 0,
  COMPOSIZIONE_SQUADRE int DEFAULT 0,
  SORTEGGIO int DEFAULT 0,
  ORDINE_TIRO int DEFAULT 0,
  Gruppi int DEFAULT 0,
  iscrizioni int DEFAULT 0,
  Premi int DEFAULT 0,
  Programma int DEFAULT 0
);

CREATE TABLE ufficialigara (
  Anno int DEFAULT NULL,
  Gara int DEFAULT NULL,
  Giorno varchar(20) DEFAULT NULL,
  Progre int DEFAULT NULL,
  campo varchar(20) DEFAULT NULL,
  Nome varchar(100) DEFAULT NULL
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

CREATE TABLE versioningstamperiga (
  ID int DEFAULT NULL,
  Progressivo int DEFAULT NULL,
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
