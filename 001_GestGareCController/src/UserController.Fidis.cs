/*
 * Converts JSON text from the federal API into model arrays or objects with Newtonsoft.Json, and
 * serializes individual rankings, team rankings and shooting orders back to JSON. It also writes a
 * batch file that runs mysqldump with the host, port, user and password of the connection in use.
 * All the list readers share Elenco, so each accepts either a bare array or an object that wraps
 * one.
 */
using GestGareC_Model;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GestGareC_Controller
{
    // Messaggi JSON dell'API federale (FIDIS) e backup del database
    public partial class UserController
    {
        // elenco di una risposta: l'array stesso o il primo array dell'oggetto risposta
        static T[] Elenco<T>(string json)
        {
            JToken t = JToken.Parse(json);
            if (t.Type != JTokenType.Array)
                t = t.Children<JProperty>().Select(p => p.Value).FirstOrDefault(v => v.Type == JTokenType.Array) ?? new JArray(t);
            return t.ToObject<T[]>();
        }

        public AuthResponse login(string json)
        {
            return JsonConvert.DeserializeObject<AuthResponse>(json);
        }

        public AsdInfo[] getAsd(string json)
        {
            return Elenco<AsdInfo>(json);
        }

        public CompetitionType[] getCompetitionType(string json)
        {
            return Elenco<CompetitionType>(json);
        }

        public Comune[] getComuni(string json)
        {
            return Elenco<Comune>(json);
        }

        public Provincia[] getProvince(string json)
        {
            return Elenco<Provincia>(json);
        }

        public Response[] getMembers(string json)
        {
            return Elenco<Response>(json);
        }

        public IEnumerable<Competition> getCompetition(string json)
        {
            return Elenco<Competition>(json);
        }

        public string json_individuale(Root classifica)
        {
            return JsonConvert.SerializeObject(classifica);
        }

        public string json_squadra(RootSq classifica)
        {
            return JsonConvert.SerializeObject(classifica);
        }

        public string json_odt(OdtApi ordine)
        {
            return JsonConvert.SerializeObject(ordine);
        }

        // comando che scrive su standard output il dump del database con la connessione in uso
        public string chiamata_backup(string database, string mysqldump)
        {
            MySqlConnectionStringBuilder cs = new MySqlConnectionStringBuilder(glo.connectionString);
            string comando = cartellaBase + "Backup/backup_" + database + ".bat";
            // The Backup folder is created first so that writing the batch file does not fail on a
            // fresh install.
            Directory.CreateDirectory(cartellaBase + "Backup");
            // The file is rewritten on every call, and the caller runs the returned path. Percent
            // signs in the password are doubled because cmd expands %...% inside batch files, so a
            // password such as a%b reaches mysqldump intact.
            File.WriteAllText(comando, "@echo off\r\n\"" + mysqldump + "\" --host=" + cs.Server + " --port=" + cs.Port + " --user=" + cs.UserID +
                " --password=" + cs.Password.Replace("%", "%%") + " " + database + "\r\n");
            return comando;
        }
    }
}
