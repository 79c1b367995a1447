/*
 * Reads and writes a text .ini file directly, with no caching. Every Read rescans the whole file
 * from disk, so a Write is visible to the next Read at once. Write loads all lines, changes or
 * adds one key in memory and rewrites the whole file as UTF-8 without a byte-order mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GestGareC_Model
{
    // File .ini (sezione/chiave/valore) letto e scritto come GetPrivateProfileString /
    // WritePrivateProfileString: sezioni e chiavi senza distinzione di maiuscole.
    public class IniFile
    {
        /// <summary>
        /// Path is fixed at construction and shared by Read and Write.
        /// </summary>
        string Path;

        public IniFile(string IniPath)
        {
            // The path is resolved to a full path once, against the working directory at
            // construction time, so later working-directory changes do not move the file.
            Path = new FileInfo(IniPath).FullName;
        }

        public string Read(string Key, string Section)
        {
            // A missing file returns "", the same as a missing key or section, so callers cannot
            // tell the cases apart.
            if (!File.Exists(Path)) return "";
            bool inSection = false;
            foreach (string riga in File.ReadAllLines(Path))
            {
                string r = riga.Trim();
                if (r.StartsWith("[") && r.EndsWith("]"))
                {
                    // Each header line resets inSection, so keys are matched only until the next
                    // header. A section name repeated later in the file is searched again.
                    inSection = string.Equals(r.Substring(1, r.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int p = r.IndexOf('=');
                // p > 0 requires a non-empty key before '='. Lines without '=' or starting with
                // '=' are skipped, and the first matching key in a matching section wins.
                if (inSection && p > 0 && string.Equals(r.Substring(0, p).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    string v = r.Substring(p + 1).Trim();
                    // One pair of surrounding double quotes is removed: a stored "a b" in quotes
                    // returns a b. A lone quote character is left as it is.
                    if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
                    return v;
                }
            }
            return "";
        }

        public void Write(string Key, string Value, string Section)
        {
            List<string> righe = File.Exists(Path) ? new List<string>(File.ReadAllLines(Path)) : new List<string>();
            // fine starts at the line count, so when the section is the last in the file its block
            // runs to the end.
            int inizio = -1, fine = righe.Count;
            for (int i = 0; i < righe.Count; i++)
            {
                string r = righe[i].Trim();
                if (r.StartsWith("[") && r.EndsWith("]"))
                {
                    // The loop stops at the first header after the matching section, so only the
                    // first occurrence of a repeated section is edited.
                    if (inizio >= 0) { fine = i; break; }
                    if (string.Equals(r.Substring(1, r.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase)) inizio = i;
                }
            }
            if (inizio < 0)
            {
                // A section that is not found is appended at the end of the file with its single
                // key.
                righe.Add("[" + Section + "]");
                righe.Add(Key + "=" + Value);
            }
            else
            {
                int trovata = -1;
                for (int i = inizio + 1; i < fine; i++)
                {
                    int p = righe[i].IndexOf('=');
                    if (p > 0 && string.Equals(righe[i].Substring(0, p).Trim(), Key, StringComparison.OrdinalIgnoreCase)) { trovata = i; break; }
                }
                // A found key line is replaced whole, including any spacing or trailing text it
                // had after the value.
                if (trovata >= 0) righe[trovata] = Key + "=" + Value;
                else
                {
                    // New keys go before the section's trailing blank lines, so the blank line
                    // before the next header stays in place.
                    int ins = fine;
                    while (ins > inizio + 1 && righe[ins - 1].Trim() == "") ins--;
                    righe.Insert(ins, Key + "=" + Value);
                }
            }
            // Values are written as given, without adding quotes, although Read strips quotes it
            // finds.
            File.WriteAllLines(Path, righe.ToArray(), new UTF8Encoding(false));
        }
    }
}
