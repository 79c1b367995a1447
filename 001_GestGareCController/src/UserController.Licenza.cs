using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GestGareC_Controller
{
    // Licenza dell'installazione: codice di licenza, chiave di attivazione e scadenza del periodo di prova,
    // conservati cifrati su questo computer.
    public partial class UserController
    {
        // segreto del fornitore per le chiavi di attivazione e cifratura dei file di licenza: non è in questo codice,
        // al suo posto c'è il segnaposto; finché resta il segnaposto GenerateActivationKey restituisce null e nessun
        // codice di attivazione viene accettato
        const string chiaveLicenza = "LICENSE_KEY_PLACEHOLDER";

        static string CartellaLicenza
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GestGare25"); }
        }

        void SalvaLicenza(string file, string valore)
        {
            Directory.CreateDirectory(CartellaLicenza);
            File.WriteAllText(Path.Combine(CartellaLicenza, file), cripta(valore, chiaveLicenza));
        }

        // null se non memorizzato, vuoto o non decifrabile (decripta dà "")
        string CaricaLicenza(string file)
        {
            string percorso = Path.Combine(CartellaLicenza, file);
            if (!File.Exists(percorso)) return null;
            string valore = decripta(File.ReadAllText(percorso), chiaveLicenza);
            if (valore == "") return null;
            return valore;
        }

        // codice di licenza di questa installazione: XXXX-XXXX-XXXX-XXXX
        public string GenerateLicenseKey()
        {
            string s = Guid.NewGuid().ToString("N").ToUpper().Substring(0, 16);
            return s.Substring(0, 4) + "-" + s.Substring(4, 4) + "-" + s.Substring(8, 4) + "-" + s.Substring(12, 4);
        }

        public void SaveEncryptedLicense(string licenseKey)
        {
            SalvaLicenza("licenza.key", licenseKey);
        }

        public string LoadEncryptedLicense()
        {
            return CaricaLicenza("licenza.key");
        }

        // chiave di attivazione del codice di licenza: 12 caratteri A-Z 0-9 a gruppi di 4 (XXXX-XXXX-XXXX);
        // null senza il segreto del fornitore
        public string GenerateActivationKey(string licenseKey)
        {
            if (chiaveLicenza == "LICENSE_KEY_PLACEHOLDER") return null;
            const string alfabeto = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] h = new HMACSHA256(Encoding.UTF8.GetBytes(chiaveLicenza)).ComputeHash(Encoding.UTF8.GetBytes(licenseKey ?? ""));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 12; i++)
            {
                if (i > 0 && i % 4 == 0) sb.Append('-');
                sb.Append(alfabeto[h[i] % alfabeto.Length]);
            }
            return sb.ToString();
        }

        public void SaveEncryptedLicenseHS(string activationKey)
        {
            SalvaLicenza("licenzahs.key", activationKey);
        }

        public string LoadEncryptedLicenseHS()
        {
            return CaricaLicenza("licenzahs.key");
        }

        // scadenza del periodo di prova (yyyy-MM-dd)
        public void SaveEncryptedLicense15GG(string scadenza)
        {
            SalvaLicenza("scadenza.key", scadenza);
        }

        public string LoadEncryptedScadenza()
        {
            return CaricaLicenza("scadenza.key");
        }
    }
}
