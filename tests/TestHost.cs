using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Global;

namespace FindAlike.Tests
{
    /// <summary>A fresh copy of the template database, and a clean start for Common's cached state.</summary>
    public static class TestHost
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "findalike-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>The installer's part, as the start does it.</summary>
        static TestHost() => OfficeHost.Program.Install();

        public static string Template => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FindAlike_Load.vdb5");

        /// <summary>A new file name in the tests' folder.</summary>
        public static string NewPath(string ext)
        {
            Directory.CreateDirectory(Dir);
            return Path.Combine(Dir, Guid.NewGuid().ToString("N") + ext);
        }

        public static string NewDatabase()
        {
            string file = NewPath(".vdb5");
            File.Copy(Template, file);
            return "Data Source='" + file + "'";
        }

        /// <summary>Common as a newly loaded add-in has it, no connection open; the registry names a new database, as a user's has from an earlier run.</summary>
        public static string FreshAddin()
        {
            string conn = NewDatabase();
            Common.ConfigVDB.Clear();
            Common.bDataSetCreated = false;
            Common.sEnv = Common.sEnvNetwork = "";
            Common.LocalConnectionVDB.Close();
            Common.NetworkConnectionVDB.Close();
            Common.AppNameKey.SetValue("LocalConnection", conn);
            Common.AppNameKey.SetValue("NetworkConnection", conn);
            return conn;
        }

        /// <summary>The first column of a query whose values are given as the parameters @p0, @p1, ...</summary>
        public static List<object> Column(string conn, string sql, params object[] values)
        {
            var rows = new List<object>();
            using (var db = new VistaDB.Provider.VistaDBConnection(conn))
            {
                db.Open();
                var cmd = new VistaDB.Provider.VistaDBCommand(sql, db);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) rows.Add(reader.GetValue(0));
            }
            return rows;
        }

        /// <summary>Points Common at a new local database, as SetConnections does.</summary>
        public static string UseNewDatabase()
        {
            string conn = FreshAddin();
            Common.sEnv = Common.sEnvNetwork = conn;
            Common.bLocalVista = Common.bNetworkVista = true;
            Common.LocalConnectionVDB.ConnectionString = conn;
            Common.NetworkConnectionVDB.ConnectionString = conn;
            Common.LocalConnectionVDB.Open();
            Common.NetworkConnectionVDB.Open();
            return conn;
        }
    }

    /// <summary>The library's own trial path: a database given the 30-day demo, issued once a machine.</summary>
    public static class Licensed
    {
        static string demoDatabase;

        /// <summary>Points Common at a copy of the database that holds the demo.</summary>
        public static string UseDatabase()
        {
            if (demoDatabase == null)
            {
                string conn = TestHost.UseNewDatabase();
                var lbl = new Label();
                var details = new Dictionary<string, string>();
                Common.CallingProgram = "FindAlike";
                Dialogs.Run(() => Common.DatabaseConnection(conn, "NetworkConnection", ref lbl, ref details));
                demoDatabase = Common.GetDbFromConnection(conn);
            }
            string copy = Common.GetDbFromConnection(TestHost.UseNewDatabase());
            File.Copy(demoDatabase, copy, true);
            return Common.sEnv;
        }
    }

    /// <summary>
    /// Answers the message boxes that the code under test shows, and keeps their texts. A Windows
    /// Forms timer on the calling thread ticks inside the box's modal loop.
    /// </summary>
    public static class Dialogs
    {
        public static List<string> Run(Action action, params DialogResult[] answers)
        {
            var seen = new List<string>();
            int next = 0;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
                    {
                        if (f.GetType().FullName != "System.Windows.Forms.MessageBox+MessageBoxForm") continue;
                        seen.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.DialogResult = next < answers.Length ? answers[next++] : DialogResult.OK;
                    }
                    // Other dialogs (BuyLicense) are closed, as their OK does.
                    foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
                        if (f.Modal && f.GetType().FullName != "System.Windows.Forms.MessageBox+MessageBoxForm")
                        {
                            seen.Add(f.Text + ": " + f.Controls["lblStatus"]?.Text);
                            f.Close();
                        }
                };
                timer.Start();
                action();
            }
            return seen;
        }

        static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form f in forms) yield return f;
        }
    }
}
