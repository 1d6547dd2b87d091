/*
 * The host's side of the engine: its database login (from stubs/settings.env, written by the
 * setup), storing files as attachments the way the accounting system does, and the data of the
 * checks it sends.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using IxriZa;

namespace Example
{
    public static class Host
    {
        private static Dictionary<string, string> settings;

        /// <summary>
        /// The setup's settings: ZALVARIO_SETTINGS names the file, else stubs/settings.env is
        /// looked for above the program's folder.
        /// </summary>
        public static string Setting(string name)
        {
            if (settings == null)
            {
                string file = Environment.GetEnvironmentVariable("ZALVARIO_SETTINGS");
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); file == null && dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "stubs", "settings.env"))) file = Path.Combine(dir.FullName, "stubs", "settings.env");
                settings = File.ReadAllLines(file).Where(l => l.Contains("=") && !l.StartsWith("#", StringComparison.Ordinal))
                    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1).Trim());
            }
            return settings[name];
        }

        public static bool Login(ElravioMain engine)
        {
            return engine.SetCredentials(Setting("ZALVARIO_SYSTEMDB"), Setting("ZALVARIO_COMPANYDB"),
                Setting("ZALVARIO_DSN"), Setting("ZALVARIO_USER"), Setting("ZALVARIO_PASSWORD"));
        }

        /// <summary>
        /// Stores a file in the company database's attachment table under a new id.
        /// </summary>
        public static string Attach(string file)
        {
            string id = Guid.NewGuid().ToString().ToLowerInvariant();
            string connection = string.Format("Dsn={0};UID={1};PWD={2};database={3};", Setting("ZALVARIO_DSN"),
                Setting("ZALVARIO_USER"), Setting("ZALVARIO_PASSWORD"), Setting("ZALVARIO_COMPANYDB"));
            using (var conn = new OdbcConnection(connection))
            using (var cmd = new OdbcCommand("INSERT INTO coAttachmentItems (Attachment_ID, fileName, BinaryBlob) VALUES (?, ?, ?)", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@fileName", Path.GetFileName(file));
                cmd.Parameters.AddWithValue("@blob", File.ReadAllBytes(file));
                cmd.ExecuteNonQuery();
            }
            return id;
        }

        /// <summary>
        /// Sends one check: payee, number, amount, date and memo, and stubLines rows of paid documents.
        /// </summary>
        public static void SendCheck(ElravioMain engine, int queue, int checkId, string payee, string amount, int stubLines)
        {
            engine.BeginCheck(queue, checkId);
            engine.SendAmountFormat("$", true, false, 2, ".", ",", "-", true, true);
            engine.SendCategory("General Information");
            engine.SendFieldValue("Payee Name", payee);
            engine.SendFieldValue("Check Number", (1000 + checkId).ToString());
            engine.SendFieldValue("Check Amount", amount);
            engine.SendFieldDateValue("Check Date", "7", "4", "2026");
            engine.SendFieldValue("Memo Word Wrapping", "Payment for the invoices listed on the stub below, with thanks from " + payee);
            engine.SendFieldValue("MICR", "C00" + (1000 + checkId) + "C A123456789A 987654321C");
            engine.SendCategory("Stub Information");
            for (int i = 1; i <= stubLines; i++)
            {
                engine.SendFieldValue("Document Number", "INV-" + checkId + "-" + i);
                engine.SendFieldDateValue("Document Date", "6", i.ToString(), "2026");
                engine.SendFieldValue("Amount Paid", (i * 10 + 0.5m).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The two checks the example prints: the second has more stub lines than one page holds.
        /// </summary>
        public static void SendTwoChecks(ElravioMain engine, int queue)
        {
            SendCheck(engine, queue, 1, "Acme Supply Co", "1234.5", 3);
            SendCheck(engine, queue, 2, "Northwind Traders", "98765.43", 30);
        }
    }
}
