/*
 * Drives Form1 end to end: each test writes a settings file, shows the form, and checks its status
 * list, timer, label and databases. Each test works in a fresh temporary folder that is its
 * current directory. A SOAP stub served once per run on a free loopback port makes transfers
 * really cross HTTP into a SQLite file in that folder. The local database is reached through the
 * form's connection string and built from GPSTABLE.sql beside the test binaries. Parallel test
 * runs are turned off because every test changes the process-wide current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GPSAktarma.Tests
{
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// A static initializer runs once for the class, so all tests share one listening stub.
        /// </summary>
        private static readonly string serviceUrl = StartService();
        private readonly string previousFolder = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Field initializers run before the constructor body, so Form1 is built before the current
        /// directory moves to the test folder.
        /// </summary>
        private readonly Form1 form = new Form1();

        public Form1Tests()
        {
            Directory.CreateDirectory(folder);
            // Dispose sets the previous directory back and deletes this folder with all it holds.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            form.Dispose();
            Environment.CurrentDirectory = previousFolder;
            Directory.Delete(folder, true);
        }

        private static string StartService()
        {
            var url = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The thread is a background thread, so the endless Serve loop does not keep the test
            // process alive.
            new Thread(() => WebService.Program.Serve(listener)) { IsBackground = true }.Start();
            return url;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port. Stopping frees it again, so nothing listens
            // there until someone binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The caller owns and disposes the returned open connection. withTable runs the table
        /// script from GPSTABLE.sql.
        /// </summary>
        private static SqliteConnection Database(string connectionString, bool withTable)
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            if (withTable)
            {
                new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GPSTABLE.sql")), connection).ExecuteNonQuery();
            }
            return connection;
        }

        private static string[] Rows(string connectionString)
        {
            using (var connection = Database(connectionString, false))
            {
                // Each row is joined with '|' so it can be compared to localRows as one string.
                // ORDER BY ID keeps insertion order. An example row is "41.01|28.97|T'1|2026-12-13
                // 11:00".
                var reader = new SqliteCommand("SELECT ENLEM || '|' || BOYLAM || '|' || TERMINAL || '|' || ZAMAN FROM GPSTABLE ORDER BY ID", connection).ExecuteReader();
                var rows = new List<string>();
                while (reader.Read())
                {
                    rows.Add(reader.GetString(0));
                }
                return rows.ToArray();
            }
        }

        /// <summary>
        /// Fields are ENLEM|BOYLAM|TERMINAL|ZAMAN. The quote in T'1 must arrive in the central
        /// table unchanged.
        /// </summary>
        private readonly string[] localRows = { "41.01|28.97|T'1|2026-12-13 11:00", "39.93|32.86|T2|2026-12-13 11:01" };

        private string PrepareTransfer(bool uzak, bool centralTable)
        {
            // No listener is bound to this port, so calls to it fail to connect.
            string closedUrl = "http://127.0.0.1:" + FreePort() + "/";
            string central = "Data Source=" + Path.Combine(folder, "central.db");
            // With uzak true, the inner URL is the closed one and the outer URL is the live stub.
            // The transfer can then succeed only if the checked box makes the form use the outer
            // URL.
            WriteSettings("1", uzak ? closedUrl : serviceUrl, uzak ? serviceUrl : closedUrl, central);
            using (var local = Database(form.connStr, true))
            {
                foreach (var row in localRows)
                {
                    var insert = new SqliteCommand("INSERT INTO GPSTABLE (ENLEM,BOYLAM,TERMINAL,ZAMAN) VALUES (@p0,@p1,@p2,@p3)", local);
                    var values = row.Split('|');
                    for (int i = 0; i < values.Length; i++)
                    {
                        insert.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    insert.ExecuteNonQuery();
                }
            }
            // Creates the central file. Without the table, the SQL sent to the service fails there
            // and comes back as a SOAP fault.
            Database(central, centralTable).Dispose();
            form.Show();
            Find<CheckBox>("chkUzak").Checked = uzak;
            return central;
        }

        private T Find<T>(string name) where T : Control
        {
            // Finds only direct children of the form by Name. A missing name yields null.
            return (T)form.Controls[name];
        }

        private Timer FormTimer()
        {
            // Reads the private field timer1 by reflection, so renaming that field breaks these
            // tests.
            return (Timer)typeof(Form1).GetField("timer1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private string[] Status()
        {
            return Find<ListBox>("lsStatus").Items.Cast<string>().ToArray();
        }

        private void WriteSettings(string period, string innerUrl = "http://127.0.0.1:1/ic", string outerUrl = "http://127.0.0.1:1/dis", string central = "Data Source=central")
        {
            // The settings file has eleven lines, in the order the status list reports them.
            // Entries are joined with a backslash.
            File.WriteAllLines(form.dbYeri + "\\GPSAYAR.TXT", new[] { "COM8", "1", period,
                "http://127.0.0.1/a", "http://127.0.0.1/b", form.dbYeri, "Data Source=a", "Data Source=b",
                innerUrl, outerUrl, central });
        }

        [Fact]
        public void Load_lists_the_settings_and_arms_the_timer()
        {
            WriteSettings("2");
            form.Show();

            Assert.True(FormTimer().Enabled);
            Assert.Equal(new[] { "Ayar dosyası Okundu", "Port No:8", "Sure:2", "sscesa:http://127.0.0.1/a",
                "sscesauzak:http://127.0.0.1/b", "sscesakullanilacak:http://127.0.0.1/a", "dbyeri:" + form.dbYeri,
                "ConStr:Data Source=a", "ConstrNorvelia:Data Source=b", "WS İç Url:http://127.0.0.1:1/ic",
                "WS Dış Url:http://127.0.0.1:1/dis", "WS Cumle:Data Source=central", "Aktarım Suresi:1200000" }, Status());
        }

        [Theory]
        [InlineData(null, "AYAR DOSYASI BULUNAMADI")]
        [InlineData("on", "AYAR DOSYASI OKUNAMADI")]
        public void Load_reports_a_missing_or_unreadable_settings_file(string period, string message)
        {
            // A null period writes no settings file. The non-numeric "on" makes the file
            // unreadable.
            if (period != null)
            {
                WriteSettings(period);
            }
            form.Show();

            Assert.Equal(message, Status().Last());
        }

        [Fact]
        public void Gizle_hides_the_window()
        {
            form.Show();
            Find<Button>("btnGizle").PerformClick();

            Assert.False(form.Visible);
        }

        [Fact]
        public void Kapat_stops_the_timer_and_ends_the_message_loop()
        {
            WriteSettings("1");
            bool stuck = false;
            // If the click does not end the loop within ten seconds, the guard closes the form so
            // the test cannot hang, and it records the failure in stuck.
            var guard = new Timer { Interval = 10000 };
            guard.Tick += (sender, e) => { stuck = true; guard.Stop(); form.Close(); };
            // The click happens inside the running message loop, which Application.Run then must
            // leave.
            form.Shown += (sender, e) => { guard.Start(); Find<Button>("btnKapat").PerformClick(); };
            Application.Run(form);
            guard.Dispose();

            Assert.False(stuck);
            Assert.False(FormTimer().Enabled);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Transfer_moves_the_local_rows_to_the_central_database_through_the_chosen_url(bool uzak)
        {
            string central = PrepareTransfer(uzak, true);

            // Called directly rather than waiting for the timer tick.
            form.aktarWebService();

            Assert.Equal(localRows, Rows(central));
            Assert.Empty(Rows(form.connStr));
            // lblSayi is expected to show the count of transferred rows.
            Assert.Equal("2", Find<Label>("lblSayi").Text);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Failed_transfer_keeps_the_local_rows_and_rearms_the_timer(bool unreachable)
        {
            // The central database has no table, so the live inner URL returns a fault.
            PrepareTransfer(false, false);
            // When checked, the form takes the outer URL, which PrepareTransfer(false, …) made the
            // closed one. The call then fails to connect.
            Find<CheckBox>("chkUzak").Checked = unreachable;

            form.aktarWebService();

            // After either failure, the timer runs again and the local rows are left in place.
            Assert.True(FormTimer().Enabled);
            Assert.Equal(localRows, Rows(form.connStr));
            Assert.DoesNotContain(Status(), line => line.StartsWith("Toplu aktarım bitti"));
        }
    }
}
