#pragma warning disable 1591

namespace GestGareC_View {
    
    
    /// <summary>
    /// Iscrizioni
    /// </summary>
    public partial class Iscrizioni : System.Windows.Controls.Page, GestGareC_Controller.Interface1, System.Windows.Markup.IComponentConnector {
        
        
        internal System.Windows.Controls.Label lAnno1;
        
        
        internal System.Windows.Controls.Label lGara1;
        
        
        internal System.Windows.Controls.Label lSpecialità;
        
        
        internal System.Windows.Controls.Label lAnno;
        
        
        internal System.Windows.Controls.Label lGara;
        
        
        internal System.Windows.Controls.Label lSpecialita;
        
        
        internal System.Windows.Controls.Label lIdProgramma;
        
        
        #line 23 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TabControl tabcontrol;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TabItem tabIscrizioni;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelSquadra;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cSquadra;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelCatSquadra;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCatSquadra;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tDesCatSquadra;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCognomeNome;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCognome_Nome;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCategoria;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lQualifica;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bNuovo;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bMemorizza;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cCategoria;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cQualifica;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lProgressivo1;
        
        #line default
        #line hidden
        
        
        #line 61 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lProgressivo;
        
        #line default
        #line hidden
        
        
        #line 62 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lPettorale1;
        
        #line default
        #line hidden
        
        
        #line 63 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lPettorale;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bImpegnoIndietro;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bImpegnoAvanti;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelRei;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tReiscrizione;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lTessera;
        
        #line default
        #line hidden
        
        
        #line 70 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tTessera;
        
        #line default
        #line hidden
        
        
        #line 71 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lFucile;
        
        #line default
        #line hidden
        
        
        #line 72 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cFucile;
        
        #line default
        #line hidden
        
        
        #line 73 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCartucce;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cCartucce;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCalibro;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCalibro;
        
        #line default
        #line hidden
        
        
        #line 77 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lIscrizione;
        
        #line default
        #line hidden
        
        
        #line 78 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tIscrizione;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lSconto;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lSocio;
        
        #line default
        #line hidden
        
        
        #line 81 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tScontoSoci;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lServizio;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tServizioCampo;
        
        #line default
        #line hidden
        
        
        #line 84 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bCancella;
        
        #line default
        #line hidden
        
        
        #line 85 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lDatadiNascita;
        
        #line default
        #line hidden
        
        
        #line 86 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DatePicker dtpDataNascita;
        
        #line default
        #line hidden
        
        
        #line 87 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lEmail;
        
        #line default
        #line hidden
        
        
        #line 88 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tEmail;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lSesso;
        
        #line default
        #line hidden
        
        
        #line 90 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cSesso;
        
        #line default
        #line hidden
        
        
        #line 91 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lSocietà;
        
        #line default
        #line hidden
        
        
        #line 92 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCodiceSocieta;
        
        #line default
        #line hidden
        
        
        #line 93 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNomeSocieta;
        
        #line default
        #line hidden
        
        
        #line 103 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCodReg;
        
        #line default
        #line hidden
        
        
        #line 104 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lRegione;
        
        #line default
        #line hidden
        
        
        #line 105 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tRegione;
        
        #line default
        #line hidden
        
        
        #line 119 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas canvasScorrere;
        
        #line default
        #line hidden
        
        
        #line 120 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lSquadra;
        
        #line default
        #line hidden
        
        
        #line 121 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lPosizione;
        
        #line default
        #line hidden
        
        
        #line 122 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNSquadra;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNPosizione;
        
        #line default
        #line hidden
        
        
        #line 124 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button chiudiSquadra;
        
        #line default
        #line hidden
        
        
        #line 125 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button situazioneSquadre;
        
        #line default
        #line hidden
        
        
        #line 126 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bCambioPosizione;
        
        #line default
        #line hidden
        
        
        #line 128 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgFiltroTiratori;
        
        #line default
        #line hidden
        
        
        #line 129 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bImportaGestGare;
        
        #line default
        #line hidden
        
        
        #line 130 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cStatus;
        
        #line default
        #line hidden
        
        
        #line 131 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas canvasOpzioni;
        
        #line default
        #line hidden
        
        
        #line 132 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.RadioButton rbMattino;
        
        #line default
        #line hidden
        
        
        #line 133 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.RadioButton rbPomeriggio;
        
        #line default
        #line hidden
        
        
        #line 136 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.CheckBox chIsc2g;
        
        #line default
        #line hidden
        
        
        #line 137 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tIscG1M;
        
        #line default
        #line hidden
        
        
        #line 138 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label l1Giorno;
        
        #line default
        #line hidden
        
        
        #line 139 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelMattina;
        
        #line default
        #line hidden
        
        
        #line 140 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tIscG1P;
        
        #line default
        #line hidden
        
        
        #line 141 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelPomeriggio;
        
        #line default
        #line hidden
        
        
        #line 142 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tIscG2M;
        
        #line default
        #line hidden
        
        
        #line 143 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label label2giorno;
        
        #line default
        #line hidden
        
        
        #line 144 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tIscG2P;
        
        #line default
        #line hidden
        
        
        #line 145 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lProgressivo_Last;
        
        #line default
        #line hidden
        
        
        #line 146 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bRei;
        
        #line default
        #line hidden
        
        
        #line 147 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cGruppoSorteggio;
        
        #line default
        #line hidden
        
        
        #line 148 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lGS;
        
        #line default
        #line hidden
        
        
        #line 149 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelMax;
        
        #line default
        #line hidden
        
        
        #line 150 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lMaxGS;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelNazione;
        
        #line default
        #line hidden
        
        
        #line 152 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cCodNaz;
        
        #line default
        #line hidden
        
        
        #line 153 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cClassificheSpeciali;
        
        #line default
        #line hidden
        
        
        #line 154 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelCritSqu;
        
        #line default
        #line hidden
        
        
        #line 155 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCritSqu;
        
        #line default
        #line hidden
        
        
        #line 157 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label label_Copy1;
        
        #line default
        #line hidden
        
        
        #line 158 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cbCriterioSquadra;
        
        #line default
        #line hidden
        
        
        #line 160 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bNuovoIscrittoToolBar;
        
        #line default
        #line hidden
        
        
        #line 161 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bMemorizzaIscrittoToolbar;
        
        #line default
        #line hidden
        
        
        #line 162 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bStampaRicevutaToolbar;
        
        #line default
        #line hidden
        
        
        #line 163 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bImportaFileToolbar;
        
        #line default
        #line hidden
        
        
        #line 164 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bCancellaTiratoreToolbar;
        
        #line default
        #line hidden
        
        
        #line 166 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelClaSpeciali;
        
        #line default
        #line hidden
        
        
        #line 167 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.CheckBox chEscludeReintegro;
        
        #line default
        #line hidden
        
        
        #line 168 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCampo;
        
        #line default
        #line hidden
        
        
        #line 169 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lMess;
        
        #line default
        #line hidden
        
        
        #line 170 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lMess_Copy;
        
        #line default
        #line hidden
        
        
        #line 171 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lClaSpe;
        
        #line default
        #line hidden
        
        
        #line 172 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button cercaTiratore;
        
        #line default
        #line hidden
        
        
        #line 173 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lbibNumber;
        
        #line default
        #line hidden
        
        
        #line 174 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tbibNumber;
        
        #line default
        #line hidden
        
        
        #line 178 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TabItem tabIscritti;
        
        #line default
        #line hidden
        
        
        #line 179 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgTiratori;
        
        #line default
        #line hidden
        
        
        #line 180 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCognomeNome1;
        
        #line default
        #line hidden
        
        
        #line 181 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tTiratoreFiltro;
        
        #line default
        #line hidden
        
        
        #line 182 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bFiltra;
        
        #line default
        #line hidden
        
        
        #line 185 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TabItem tabIscrizioniIOL;
        
        #line default
        #line hidden
        
        
        #line 186 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bDownloadCloud;
        
        #line default
        #line hidden
        
        
        #line 187 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bStampaIscrittiIOL;
        
        #line default
        #line hidden
        
        
        #line 188 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgIscrittiOnLine;
        
        #line default
        #line hidden
        
        
        #line 189 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lGiorno;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cGiorno;
        
        #line default
        #line hidden
        
        
        #line 191 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lOrdinediStampa;
        
        #line default
        #line hidden
        
        
        #line 192 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cOrdineStampa;
        
        #line default
        #line hidden
        
        
        #line 193 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lTotaleIscritti;
        
        #line default
        #line hidden
        
        
        #line 194 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lTotaleIscrittiIOL;
        
        #line default
        #line hidden
        
        
        #line 195 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgRiepilogoIOL;
        
        #line default
        #line hidden
        
        
        #line 196 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgRiepilogoIOLxCatQua;
        
        #line default
        #line hidden
        
        
        #line 197 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lFiltro;
        
        #line default
        #line hidden
        
        
        #line 198 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cbFiltroIOL;
        
        #line default
        #line hidden
        
        
        #line 201 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TabItem tabIscrittipermatt_pomegiorno;
        
        #line default
        #line hidden
        
        
        #line 202 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bStampaMatPom;
        
        #line default
        #line hidden
        
        
        #line 203 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgIscrittiMat1;
        
        #line default
        #line hidden
        
        
        #line 204 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgIscrittiPom1;
        
        #line default
        #line hidden
        
        
        #line 205 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgIscrittiMat2;
        
        #line default
        #line hidden
        
        
        #line 206 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgIscrittiPom2;
        
        #line default
        #line hidden
        
        
        #line 207 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lMat1;
        
        #line default
        #line hidden
        
        
        #line 208 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lPom1;
        
        #line default
        #line hidden
        
        
        #line 209 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lMat2;
        
        #line default
        #line hidden
        
        
        #line 210 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lPom2;
        
        #line default
        #line hidden
        
        
        #line 211 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgRiepilogo1;
        
        #line default
        #line hidden
        
        
        #line 212 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgRiepilogo2;
        
        #line default
        #line hidden
        
        
        #line 213 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgRiepilogo3;
        
        #line default
        #line hidden
        
        
        #line 214 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.DataGrid dgRiepilogo4;
        
        #line default
        #line hidden
        
        
        #line 217 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TabItem TabIscritticasualipertest;
        
        #line default
        #line hidden
        
        
        #line 219 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bGeneraIscrittiCasuali;
        
        #line default
        #line hidden
        
        
        #line 221 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lNiscrittidagenerare;
        
        #line default
        #line hidden
        
        
        #line 223 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNIscrittiCasuali;
        
        #line default
        #line hidden
        
        
        #line 224 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCategoria1;
        
        #line default
        #line hidden
        
        
        #line 225 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lQualifica1;
        
        #line default
        #line hidden
        
        
        #line 226 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cCategoria_Test;
        
        #line default
        #line hidden
        
        
        #line 227 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.ComboBox cQualifica_Test;
        
        #line default
        #line hidden
        
        
        #line 228 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lMessaggio27;
        
        #line default
        #line hidden
        
        
        #line 229 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lISCRITTI_INDIVIDUALI;
        
        #line default
        #line hidden
        
        
        #line 231 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bEliminaIscritti;
        
        #line default
        #line hidden
        
        
        #line 235 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas gbMixedTeam;
        
        #line default
        #line hidden
        
        
        #line 236 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label labelMixedTeam;
        
        #line default
        #line hidden
        
        
        #line 237 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bGeneraMixedTeam;
        
        #line default
        #line hidden
        
        
        #line 238 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lNcoppiedagenerare;
        
        #line default
        #line hidden
        
        
        #line 239 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tCoppieMixedTeam;
        
        #line default
        #line hidden
        
        
        #line 240 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label label_Copy;
        
        #line default
        #line hidden
        
        
        #line 241 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lCat;
        
        #line default
        #line hidden
        
        
        #line 245 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas CanvasSquadreNonPrefissate;
        
        #line default
        #line hidden
        
        
        #line 246 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bGeneraIscrittiSquadre;
        
        #line default
        #line hidden
        
        
        #line 247 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lNiscrittidagenerare2;
        
        #line default
        #line hidden
        
        
        #line 248 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lISCRITTICONSQUADRENONPREFISSATE;
        
        #line default
        #line hidden
        
        
        #line 249 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNIscrittiSquadreNP;
        
        #line default
        #line hidden
        
        
        #line 250 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lNsquadre;
        
        #line default
        #line hidden
        
        
        #line 251 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNSquadre;
        
        #line default
        #line hidden
        
        
        #line 252 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas CanvasSquadrePrefissate;
        
        #line default
        #line hidden
        
        
        #line 253 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lISCRITTICONSQUADREPREFISSATE;
        
        #line default
        #line hidden
        
        
        #line 254 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bGeneraIscrittiSquadrePre;
        
        #line default
        #line hidden
        
        
        #line 255 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lNsquadredagenerare;
        
        #line default
        #line hidden
        
        
        #line 256 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNIscrittiCasualiSquadrePre;
        
        #line default
        #line hidden
        
        
        #line 257 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Label lNcomponentisquadra;
        
        #line default
        #line hidden
        
        
        #line 258 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.TextBox tNComponentiSquadraPre;
        
        #line default
        #line hidden
        
        
        #line 262 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.CheckBox chNazioni;
        
        #line default
        #line hidden
        
        
        #line 264 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas CvMatPom;
        
        #line default
        #line hidden
        
        
        #line 265 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.RadioButton rbMattino1;
        
        #line default
        #line hidden
        
        
        #line 266 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.RadioButton rbPome1;
        
        #line default
        #line hidden
        
        
        #line 267 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Canvas CvIsc2g;
        
        #line default
        #line hidden
        
        
        #line 268 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.RadioButton rb1giorno;
        
        #line default
        #line hidden
        
        
        #line 269 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.RadioButton rb2giorno;
        
        #line default
        #line hidden
        
        
        #line 270 "..\..\iscrizioni.xaml"
        internal System.Windows.Controls.Button bGeneraIscrittiAnonimi;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/GestGareC_View;component/iscrizioni.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\iscrizioni.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((GestGareC_View.Iscrizioni)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Page_Loaded);
            return;
            case 2:
            this.lAnno1 = ((System.Windows.Controls.Label)(target));
            return;
            case 3:
            this.lGara1 = ((System.Windows.Controls.Label)(target));
            return;
            case 4:
            this.lSpecialità = ((System.Windows.Controls.Label)(target));
            return;
            case 5:
            this.lAnno = ((System.Windows.Controls.Label)(target));
            return;
            case 6:
            this.lGara = ((System.Windows.Controls.Label)(target));
            return;
            case 7:
            this.lSpecialita = ((System.Windows.Controls.Label)(target));
            return;
            case 8:
            this.lIdProgramma = ((System.Windows.Controls.Label)(target));
            return;
            case 9:
            this.tabcontrol = ((System.Windows.Controls.TabControl)(target));
            
            #line 23 "..\..\iscrizioni.xaml"
            this.tabcontrol.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabControl_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 10:
            this.tabIscrizioni = ((System.Windows.Controls.TabItem)(target));
            return;
            case 11:
            this.labelSquadra = ((System.Windows.Controls.Label)(target));
            return;
            case 12:
            this.cSquadra = ((System.Windows.Controls.ComboBox)(target));
            
            #line 37 "..\..\iscrizioni.xaml"
            this.cSquadra.LostFocus += new System.Windows.RoutedEventHandler(this.cSquadra_Lostfocus);
            
            #line default
            #line hidden
            
            #line 37 "..\..\iscrizioni.xaml"
            this.cSquadra.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cSquadra_SelectionChanged_1);
            
            #line default
            #line hidden
            return;
            case 13:
            this.labelCatSquadra = ((System.Windows.Controls.Label)(target));
            return;
            case 14:
            this.tCatSquadra = ((System.Windows.Controls.TextBox)(target));
            
            #line 39 "..\..\iscrizioni.xaml"
            this.tCatSquadra.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tCatSquadra_TextChanged);
            
            #line default
            #line hidden
            return;
            case 15:
            this.tDesCatSquadra = ((System.Windows.Controls.TextBox)(target));
            return;
            case 16:
            this.lCognomeNome = ((System.Windows.Controls.Label)(target));
            return;
            case 17:
            this.tCognome_Nome = ((System.Windows.Controls.TextBox)(target));
            
            #line 48 "..\..\iscrizioni.xaml"
            this.tCognome_Nome.KeyDown += new System.Windows.Input.KeyEventHandler(this.tCognome_Nome_KeyDown);
            
            #line default
            #line hidden
            
            #line 48 "..\..\iscrizioni.xaml"
            this.tCognome_Nome.KeyUp += new System.Windows.Input.KeyEventHandler(this.tCognome_Nome_KeyUp);
            
            #line default
            #line hidden
            
            #line 48 "..\..\iscrizioni.xaml"
            this.tCognome_Nome.GotFocus += new System.Windows.RoutedEventHandler(this.tCognome_Nome_GotFocus);
            
            #line default
            #line hidden
            
            #line 48 "..\..\iscrizioni.xaml"
            this.tCognome_Nome.LostFocus += new System.Windows.RoutedEventHandler(this.tCognome_Nome_LostFocus);
            
            #line default
            #line hidden
            
            #line 48 "..\..\iscrizioni.xaml"
            this.tCognome_Nome.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tCognome_Nome_TextChanged);
            
            #line default
            #line hidden
            return;
            case 18:
            this.lCategoria = ((System.Windows.Controls.Label)(target));
            return;
            case 19:
            this.lQualifica = ((System.Windows.Controls.Label)(target));
            return;
            case 20:
            this.bNuovo = ((System.Windows.Controls.Button)(target));
            
            #line 53 "..\..\iscrizioni.xaml"
            this.bNuovo.Click += new System.Windows.RoutedEventHandler(this.NuovoIscritto);
            
            #line default
            #line hidden
            return;
            case 21:
            this.bMemorizza = ((System.Windows.Controls.Button)(target));
            
            #line 55 "..\..\iscrizioni.xaml"
            this.bMemorizza.Click += new System.Windows.RoutedEventHandler(this._02_ScriviIscrizioni);
            
            #line default
            #line hidden
            return;
            case 22:
            this.cCategoria = ((System.Windows.Controls.ComboBox)(target));
            
            #line 56 "..\..\iscrizioni.xaml"
            this.cCategoria.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            
            #line 56 "..\..\iscrizioni.xaml"
            this.cCategoria.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cCategoria_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 23:
            this.cQualifica = ((System.Windows.Controls.ComboBox)(target));
            
            #line 58 "..\..\iscrizioni.xaml"
            this.cQualifica.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cCategoria_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 24:
            this.lProgressivo1 = ((System.Windows.Controls.Label)(target));
            return;
            case 25:
            this.lProgressivo = ((System.Windows.Controls.Label)(target));
            return;
            case 26:
            this.lPettorale1 = ((System.Windows.Controls.Label)(target));
            return;
            case 27:
            this.lPettorale = ((System.Windows.Controls.Label)(target));
            return;
            case 28:
            this.bImpegnoIndietro = ((System.Windows.Controls.Button)(target));
            
            #line 64 "..\..\iscrizioni.xaml"
            this.bImpegnoIndietro.Click += new System.Windows.RoutedEventHandler(this.bImpegnoIndietro_Click);
            
            #line default
            #line hidden
            return;
            case 29:
            this.bImpegnoAvanti = ((System.Windows.Controls.Button)(target));
            
            #line 65 "..\..\iscrizioni.xaml"
            this.bImpegnoAvanti.Click += new System.Windows.RoutedEventHandler(this.bImpegnoAvanti_Click);
            
            #line default
            #line hidden
            return;
            case 30:
            this.labelRei = ((System.Windows.Controls.Label)(target));
            return;
            case 31:
            this.tReiscrizione = ((System.Windows.Controls.TextBox)(target));
            
            #line 68 "..\..\iscrizioni.xaml"
            this.tReiscrizione.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            return;
            case 32:
            this.lTessera = ((System.Windows.Controls.Label)(target));
            return;
            case 33:
            this.tTessera = ((System.Windows.Controls.TextBox)(target));
            
            #line 70 "..\..\iscrizioni.xaml"
            this.tTessera.GotFocus += new System.Windows.RoutedEventHandler(this.tCognome_Nome_GotFocus);
            
            #line default
            #line hidden
            
            #line 70 "..\..\iscrizioni.xaml"
            this.tTessera.LostFocus += new System.Windows.RoutedEventHandler(this.tCognome_Nome_LostFocus);
            
            #line default
            #line hidden
            
            #line 70 "..\..\iscrizioni.xaml"
            this.tTessera.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tTessera_TextChanged);
            
            #line default
            #line hidden
            return;
            case 34:
            this.lFucile = ((System.Windows.Controls.Label)(target));
            return;
            case 35:
            this.cFucile = ((System.Windows.Controls.ComboBox)(target));
            
            #line 72 "..\..\iscrizioni.xaml"
            this.cFucile.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            return;
            case 36:
            this.lCartucce = ((System.Windows.Controls.Label)(target));
            return;
            case 37:
            this.cCartucce = ((System.Windows.Controls.ComboBox)(target));
            
            #line 74 "..\..\iscrizioni.xaml"
            this.cCartucce.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            return;
            case 38:
            this.lCalibro = ((System.Windows.Controls.Label)(target));
            return;
            case 39:
            this.tCalibro = ((System.Windows.Controls.TextBox)(target));
            
            #line 76 "..\..\iscrizioni.xaml"
            this.tCalibro.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            return;
            case 40:
            this.lIscrizione = ((System.Windows.Controls.Label)(target));
            return;
            case 41:
            this.tIscrizione = ((System.Windows.Controls.TextBox)(target));
            
            #line 78 "..\..\iscrizioni.xaml"
            this.tIscrizione.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            return;
            case 42:
            this.lSconto = ((System.Windows.Controls.Label)(target));
            return;
            case 43:
            this.lSocio = ((System.Windows.Controls.Label)(target));
            return;
            case 44:
            this.tScontoSoci = ((System.Windows.Controls.TextBox)(target));
            return;
            case 45:
            this.lServizio = ((System.Windows.Controls.Label)(target));
            return;
            case 46:
            this.tServizioCampo = ((System.Windows.Controls.TextBox)(target));
            
            #line 83 "..\..\iscrizioni.xaml"
            this.tServizioCampo.GotFocus += new System.Windows.RoutedEventHandler(this.tReiscrizione_GotFocus);
            
            #line default
            #line hidden
            return;
            case 47:
            this.bCancella = ((System.Windows.Controls.Button)(target));
            
            #line 84 "..\..\iscrizioni.xaml"
            this.bCancella.Click += new System.Windows.RoutedEventHandler(this.bCancella_Click);
            
            #line default
            #line hidden
            return;
            case 48:
            this.lDatadiNascita = ((System.Windows.Controls.Label)(target));
            return;
            case 49:
            this.dtpDataNascita = ((System.Windows.Controls.DatePicker)(target));
            return;
            case 50:
            this.lEmail = ((System.Windows.Controls.Label)(target));
            return;
            case 51:
            this.tEmail = ((System.Windows.Controls.TextBox)(target));
            return;
            case 52:
            this.lSesso = ((System.Windows.Controls.Label)(target));
            return;
            case 53:
            this.cSesso = ((System.Windows.Controls.ComboBox)(target));
            
            #line 90 "..\..\iscrizioni.xaml"
            this.cSesso.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cCategoria_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 54:
            this.lSocietà = ((System.Windows.Controls.Label)(target));
            return;
            case 55:
            this.tCodiceSocieta = ((System.Windows.Controls.TextBox)(target));
            
            #line 92 "..\..\iscrizioni.xaml"
            this.tCodiceSocieta.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tCodiceSocieta_TextChanged);
            
            #line default
            #line hidden
            return;
            case 56:
            this.tNomeSocieta = ((System.Windows.Controls.TextBox)(target));
            return;
            case 57:
            this.tCodReg = ((System.Windows.Controls.TextBox)(target));
            
            #line 103 "..\..\iscrizioni.xaml"
            this.tCodReg.LostFocus += new System.Windows.RoutedEventHandler(this.tCodReg_LostFocus);
            
            #line default
            #line hidden
            return;
            case 58:
            this.lRegione = ((System.Windows.Controls.Label)(target));
            return;
            case 59:
            this.tRegione = ((System.Windows.Controls.TextBox)(target));
            return;
            case 60:
            this.canvasScorrere = ((System.Windows.Controls.Canvas)(target));
            return;
            case 61:
            this.lSquadra = ((System.Windows.Controls.Label)(target));
            return;
            case 62:
            this.lPosizione = ((System.Windows.Controls.Label)(target));
            return;
            case 63:
            this.tNSquadra = ((System.Windows.Controls.TextBox)(target));
            return;
            case 64:
            this.tNPosizione = ((System.Windows.Controls.TextBox)(target));
            
            #line 123 "..\..\iscrizioni.xaml"
            this.tNPosizione.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tNPosizione_TextChanged);
            
            #line default
            #line hidden
            return;
            case 65:
            this.chiudiSquadra = ((System.Windows.Controls.Button)(target));
            
            #line 124 "..\..\iscrizioni.xaml"
            this.chiudiSquadra.Click += new System.Windows.RoutedEventHandler(this.bChiudiSquadra);
            
            #line default
            #line hidden
            return;
            case 66:
            this.situazioneSquadre = ((System.Windows.Controls.Button)(target));
            
            #line 125 "..\..\iscrizioni.xaml"
            this.situazioneSquadre.Click += new System.Windows.RoutedEventHandler(this.bSituazioneSquadre);
            
            #line default
            #line hidden
            return;
            case 67:
            this.bCambioPosizione = ((System.Windows.Controls.Button)(target));
            
            #line 126 "..\..\iscrizioni.xaml"
            this.bCambioPosizione.Click += new System.Windows.RoutedEventHandler(this.bCambioPosizione_Click);
            
            #line default
            #line hidden
            return;
            case 68:
            this.dgFiltroTiratori = ((System.Windows.Controls.DataGrid)(target));
            
            #line 128 "..\..\iscrizioni.xaml"
            this.dgFiltroTiratori.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.dgFiltroTiratori_MouseDoubleClick);
            
            #line default
            #line hidden
            
            #line 128 "..\..\iscrizioni.xaml"
            this.dgFiltroTiratori.LoadingRow += new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(this.dgTiratori_LoadingRow);
            
            #line default
            #line hidden
            return;
            case 69:
            this.bImportaGestGare = ((System.Windows.Controls.Button)(target));
            
            #line 129 "..\..\iscrizioni.xaml"
            this.bImportaGestGare.Click += new System.Windows.RoutedEventHandler(this.bImportaGestGare_Click);
            
            #line default
            #line hidden
            return;
            case 70:
            this.cStatus = ((System.Windows.Controls.ComboBox)(target));
            
            #line 130 "..\..\iscrizioni.xaml"
            this.cStatus.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cCategoria_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 71:
            this.canvasOpzioni = ((System.Windows.Controls.Canvas)(target));
            return;
            case 72:
            this.rbMattino = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 73:
            this.rbPomeriggio = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 74:
            this.chIsc2g = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 75:
            this.tIscG1M = ((System.Windows.Controls.TextBox)(target));
            return;
            case 76:
            this.l1Giorno = ((System.Windows.Controls.Label)(target));
            return;
            case 77:
            this.labelMattina = ((System.Windows.Controls.Label)(target));
            return;
            case 78:
            this.tIscG1P = ((System.Windows.Controls.TextBox)(target));
            return;
            case 79:
            this.labelPomeriggio = ((System.Windows.Controls.Label)(target));
            return;
            case 80:
            this.tIscG2M = ((System.Windows.Controls.TextBox)(target));
            return;
            case 81:
            this.label2giorno = ((System.Windows.Controls.Label)(target));
            return;
            case 82:
            this.tIscG2P = ((System.Windows.Controls.TextBox)(target));
            return;
            case 83:
            this.lProgressivo_Last = ((System.Windows.Controls.Label)(target));
            return;
            case 84:
            this.bRei = ((System.Windows.Controls.Button)(target));
            
            #line 146 "..\..\iscrizioni.xaml"
            this.bRei.Click += new System.Windows.RoutedEventHandler(this.bReiscrizione);
            
            #line default
            #line hidden
            return;
            case 85:
            this.cGruppoSorteggio = ((System.Windows.Controls.ComboBox)(target));
            
            #line 147 "..\..\iscrizioni.xaml"
            this.cGruppoSorteggio.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cGruppoSorteggio_SelectionChanged);
            
            #line default
            #line hidden
            
            #line 147 "..\..\iscrizioni.xaml"
            this.cGruppoSorteggio.LostFocus += new System.Windows.RoutedEventHandler(this.cGruppoSorteggio_LostFocus);
            
            #line default
            #line hidden
            return;
            case 86:
            this.lGS = ((System.Windows.Controls.Label)(target));
            return;
            case 87:
            this.labelMax = ((System.Windows.Controls.Label)(target));
            return;
            case 88:
            this.lMaxGS = ((System.Windows.Controls.Label)(target));
            return;
            case 89:
            this.labelNazione = ((System.Windows.Controls.Label)(target));
            return;
            case 90:
            this.cCodNaz = ((System.Windows.Controls.ComboBox)(target));
            
            #line 152 "..\..\iscrizioni.xaml"
            this.cCodNaz.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.cCodNaz_DataContextChanged);
            
            #line default
            #line hidden
            return;
            case 91:
            this.cClassificheSpeciali = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 92:
            this.labelCritSqu = ((System.Windows.Controls.Label)(target));
            return;
            case 93:
            this.tCritSqu = ((System.Windows.Controls.TextBox)(target));
            return;
            case 94:
            this.label_Copy1 = ((System.Windows.Controls.Label)(target));
            return;
            case 95:
            this.cbCriterioSquadra = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 96:
            this.bNuovoIscrittoToolBar = ((System.Windows.Controls.Button)(target));
            
            #line 160 "..\..\iscrizioni.xaml"
            this.bNuovoIscrittoToolBar.Click += new System.Windows.RoutedEventHandler(this.NuovoIscritto);
            
            #line default
            #line hidden
            return;
            case 97:
            this.bMemorizzaIscrittoToolbar = ((System.Windows.Controls.Button)(target));
            
            #line 161 "..\..\iscrizioni.xaml"
            this.bMemorizzaIscrittoToolbar.Click += new System.Windows.RoutedEventHandler(this._02_ScriviIscrizioni);
            
            #line default
            #line hidden
            return;
            case 98:
            this.bStampaRicevutaToolbar = ((System.Windows.Controls.Button)(target));
            
            #line 162 "..\..\iscrizioni.xaml"
            this.bStampaRicevutaToolbar.Click += new System.Windows.RoutedEventHandler(this.bStampaRicevuta_Click);
            
            #line default
            #line hidden
            return;
            case 99:
            this.bImportaFileToolbar = ((System.Windows.Controls.Button)(target));
            
            #line 163 "..\..\iscrizioni.xaml"
            this.bImportaFileToolbar.Click += new System.Windows.RoutedEventHandler(this.bImportaFileToolbar_Click);
            
            #line default
            #line hidden
            return;
            case 100:
            this.bCancellaTiratoreToolbar = ((System.Windows.Controls.Button)(target));
            
            #line 164 "..\..\iscrizioni.xaml"
            this.bCancellaTiratoreToolbar.Click += new System.Windows.RoutedEventHandler(this.bCancella_Click);
            
            #line default
            #line hidden
            return;
            case 101:
            this.labelClaSpeciali = ((System.Windows.Controls.Label)(target));
            return;
            case 102:
            this.chEscludeReintegro = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 103:
            this.lCampo = ((System.Windows.Controls.Label)(target));
            return;
            case 104:
            this.lMess = ((System.Windows.Controls.Label)(target));
            return;
            case 105:
            this.lMess_Copy = ((System.Windows.Controls.Label)(target));
            return;
            case 106:
            this.lClaSpe = ((System.Windows.Controls.Label)(target));
            return;
            case 107:
            this.cercaTiratore = ((System.Windows.Controls.Button)(target));
            
            #line 172 "..\..\iscrizioni.xaml"
            this.cercaTiratore.Click += new System.Windows.RoutedEventHandler(this.cercaTiratore_Click);
            
            #line default
            #line hidden
            return;
            case 108:
            this.lbibNumber = ((System.Windows.Controls.Label)(target));
            return;
            case 109:
            this.tbibNumber = ((System.Windows.Controls.TextBox)(target));
            return;
            case 110:
            this.tabIscritti = ((System.Windows.Controls.TabItem)(target));
            return;
            case 111:
            this.dgTiratori = ((System.Windows.Controls.DataGrid)(target));
            
            #line 179 "..\..\iscrizioni.xaml"
            this.dgTiratori.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.dgTiratori_MouseDoubleClick);
            
            #line default
            #line hidden
            
            #line 179 "..\..\iscrizioni.xaml"
            this.dgTiratori.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.dgTiratori_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 112:
            this.lCognomeNome1 = ((System.Windows.Controls.Label)(target));
            return;
            case 113:
            this.tTiratoreFiltro = ((System.Windows.Controls.TextBox)(target));
            return;
            case 114:
            this.bFiltra = ((System.Windows.Controls.Button)(target));
            
            #line 182 "..\..\iscrizioni.xaml"
            this.bFiltra.Click += new System.Windows.RoutedEventHandler(this.bFiltra_Click);
            
            #line default
            #line hidden
            return;
            case 115:
            this.tabIscrizioniIOL = ((System.Windows.Controls.TabItem)(target));
            return;
            case 116:
            this.bDownloadCloud = ((System.Windows.Controls.Button)(target));
            
            #line 186 "..\..\iscrizioni.xaml"
            this.bDownloadCloud.Click += new System.Windows.RoutedEventHandler(this.bDownloadCloud_Click);
            
            #line default
            #line hidden
            return;
            case 117:
            this.bStampaIscrittiIOL = ((System.Windows.Controls.Button)(target));
            
            #line 187 "..\..\iscrizioni.xaml"
            this.bStampaIscrittiIOL.Click += new System.Windows.RoutedEventHandler(this.bStampaIscrittiIOL_Click);
            
            #line default
            #line hidden
            return;
            case 118:
            this.dgIscrittiOnLine = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 119:
            this.lGiorno = ((System.Windows.Controls.Label)(target));
            return;
            case 120:
            this.cGiorno = ((System.Windows.Controls.ComboBox)(target));
            
            #line 190 "..\..\iscrizioni.xaml"
            this.cGiorno.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cGiorno_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 121:
            this.lOrdinediStampa = ((System.Windows.Controls.Label)(target));
            return;
            case 122:
            this.cOrdineStampa = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 123:
            this.lTotaleIscritti = ((System.Windows.Controls.Label)(target));
            return;
            case 124:
            this.lTotaleIscrittiIOL = ((System.Windows.Controls.Label)(target));
            return;
            case 125:
            this.dgRiepilogoIOL = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 126:
            this.dgRiepilogoIOLxCatQua = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 127:
            this.lFiltro = ((System.Windows.Controls.Label)(target));
            return;
            case 128:
            this.cbFiltroIOL = ((System.Windows.Controls.ComboBox)(target));
            
            #line 198 "..\..\iscrizioni.xaml"
            this.cbFiltroIOL.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbFiltroIOL_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 129:
            this.tabIscrittipermatt_pomegiorno = ((System.Windows.Controls.TabItem)(target));
            
            #line 201 "..\..\iscrizioni.xaml"
            this.tabIscrittipermatt_pomegiorno.GotFocus += new System.Windows.RoutedEventHandler(this.IscrittiMatPom_GotFocus);
            
            #line default
            #line hidden
            return;
            case 130:
            this.bStampaMatPom = ((System.Windows.Controls.Button)(target));
            
            #line 202 "..\..\iscrizioni.xaml"
            this.bStampaMatPom.Click += new System.Windows.RoutedEventHandler(this.bStampaMatPom_Click);
            
            #line default
            #line hidden
            return;
            case 131:
            this.dgIscrittiMat1 = ((System.Windows.Controls.DataGrid)(target));
            
            #line 203 "..\..\iscrizioni.xaml"
            this.dgIscrittiMat1.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.dgIscrittiMat1_MouseDoubleClick);
            
            #line default
            #line hidden
            
            #line 203 "..\..\iscrizioni.xaml"
            this.dgIscrittiMat1.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.dgIscrittiMat1_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 132:
            this.dgIscrittiPom1 = ((System.Windows.Controls.DataGrid)(target));
            
            #line 204 "..\..\iscrizioni.xaml"
            this.dgIscrittiPom1.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.dgIscrittiPom1_MouseDoubleClick);
            
            #line default
            #line hidden
            return;
            case 133:
            this.dgIscrittiMat2 = ((System.Windows.Controls.DataGrid)(target));
            
            #line 205 "..\..\iscrizioni.xaml"
            this.dgIscrittiMat2.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.dgIscrittiMat2_MouseDoubleClick);
            
            #line default
            #line hidden
            return;
            case 134:
            this.dgIscrittiPom2 = ((System.Windows.Controls.DataGrid)(target));
            
            #line 206 "..\..\iscrizioni.xaml"
            this.dgIscrittiPom2.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.dgIscrittiPom2_MouseDoubleClick);
            
            #line default
            #line hidden
            return;
            case 135:
            this.lMat1 = ((System.Windows.Controls.Label)(target));
            return;
            case 136:
            this.lPom1 = ((System.Windows.Controls.Label)(target));
            return;
            case 137:
            this.lMat2 = ((System.Windows.Controls.Label)(target));
            return;
            case 138:
            this.lPom2 = ((System.Windows.Controls.Label)(target));
            return;
            case 139:
            this.dgRiepilogo1 = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 140:
            this.dgRiepilogo2 = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 141:
            this.dgRiepilogo3 = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 142:
            this.dgRiepilogo4 = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 143:
            this.TabIscritticasualipertest = ((System.Windows.Controls.TabItem)(target));
            return;
            case 144:
            this.bGeneraIscrittiCasuali = ((System.Windows.Controls.Button)(target));
            
            #line 219 "..\..\iscrizioni.xaml"
            this.bGeneraIscrittiCasuali.Click += new System.Windows.RoutedEventHandler(this.bGeneraIscrittiCasuali_Click);
            
            #line default
            #line hidden
            return;
            case 145:
            this.lNiscrittidagenerare = ((System.Windows.Controls.Label)(target));
            return;
            case 146:
            this.tNIscrittiCasuali = ((System.Windows.Controls.TextBox)(target));
            return;
            case 147:
            this.lCategoria1 = ((System.Windows.Controls.Label)(target));
            return;
            case 148:
            this.lQualifica1 = ((System.Windows.Controls.Label)(target));
            return;
            case 149:
            this.cCategoria_Test = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 150:
            this.cQualifica_Test = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 151:
            this.lMessaggio27 = ((System.Windows.Controls.Label)(target));
            return;
            case 152:
            this.lISCRITTI_INDIVIDUALI = ((System.Windows.Controls.Label)(target));
            return;
            case 153:
            this.bEliminaIscritti = ((System.Windows.Controls.Button)(target));
            
            #line 231 "..\..\iscrizioni.xaml"
            this.bEliminaIscritti.Click += new System.Windows.RoutedEventHandler(this.bEliminaIscrittiTutti);
            
            #line default
            #line hidden
            return;
            case 154:
            this.gbMixedTeam = ((System.Windows.Controls.Canvas)(target));
            return;
            case 155:
            this.labelMixedTeam = ((System.Windows.Controls.Label)(target));
            return;
            case 156:
            this.bGeneraMixedTeam = ((System.Windows.Controls.Button)(target));
            
            #line 237 "..\..\iscrizioni.xaml"
            this.bGeneraMixedTeam.Click += new System.Windows.RoutedEventHandler(this._95_bGeneraMixedTeam);
            
            #line default
            #line hidden
            return;
            case 157:
            this.lNcoppiedagenerare = ((System.Windows.Controls.Label)(target));
            return;
            case 158:
            this.tCoppieMixedTeam = ((System.Windows.Controls.TextBox)(target));
            return;
            case 159:
            this.label_Copy = ((System.Windows.Controls.Label)(target));
            return;
            case 160:
            this.lCat = ((System.Windows.Controls.Label)(target));
            return;
            case 161:
            this.CanvasSquadreNonPrefissate = ((System.Windows.Controls.Canvas)(target));
            return;
            case 162:
            this.bGeneraIscrittiSquadre = ((System.Windows.Controls.Button)(target));
            
            #line 246 "..\..\iscrizioni.xaml"
            this.bGeneraIscrittiSquadre.Click += new System.Windows.RoutedEventHandler(this.bGeneraIscrittiSquadre_Click);
            
            #line default
            #line hidden
            return;
            case 163:
            this.lNiscrittidagenerare2 = ((System.Windows.Controls.Label)(target));
            return;
            case 164:
            this.lISCRITTICONSQUADRENONPREFISSATE = ((System.Windows.Controls.Label)(target));
            return;
            case 165:
            this.tNIscrittiSquadreNP = ((System.Windows.Controls.TextBox)(target));
            return;
            case 166:
            this.lNsquadre = ((System.Windows.Controls.Label)(target));
            return;
            case 167:
            this.tNSquadre = ((System.Windows.Controls.TextBox)(target));
            return;
            case 168:
            this.CanvasSquadrePrefissate = ((System.Windows.Controls.Canvas)(target));
            return;
            case 169:
            this.lISCRITTICONSQUADREPREFISSATE = ((System.Windows.Controls.Label)(target));
            return;
            case 170:
            this.bGeneraIscrittiSquadrePre = ((System.Windows.Controls.Button)(target));
            
            #line 254 "..\..\iscrizioni.xaml"
            this.bGeneraIscrittiSquadrePre.Click += new System.Windows.RoutedEventHandler(this.bGeneraIscrittiSquadrePre_Click);
            
            #line default
            #line hidden
            return;
            case 171:
            this.lNsquadredagenerare = ((System.Windows.Controls.Label)(target));
            return;
            case 172:
            this.tNIscrittiCasualiSquadrePre = ((System.Windows.Controls.TextBox)(target));
            return;
            case 173:
            this.lNcomponentisquadra = ((System.Windows.Controls.Label)(target));
            return;
            case 174:
            this.tNComponentiSquadraPre = ((System.Windows.Controls.TextBox)(target));
            return;
            case 175:
            this.chNazioni = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 176:
            this.CvMatPom = ((System.Windows.Controls.Canvas)(target));
            return;
            case 177:
            this.rbMattino1 = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 178:
            this.rbPome1 = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 179:
            this.CvIsc2g = ((System.Windows.Controls.Canvas)(target));
            return;
            case 180:
            this.rb1giorno = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 181:
            this.rb2giorno = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 182:
            this.bGeneraIscrittiAnonimi = ((System.Windows.Controls.Button)(target));
            
            #line 270 "..\..\iscrizioni.xaml"
            this.bGeneraIscrittiAnonimi.Click += new System.Windows.RoutedEventHandler(this.bGeneraIscrittiAnonimi_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
