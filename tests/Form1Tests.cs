using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GPSAktarma;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GPSAktarma.Tests
{
    public class Form1Tests : IDisposable
    {
        private readonly string previousFolder = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Form1 form = new Form1();

        public Form1Tests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            form.Dispose();
            Environment.CurrentDirectory = previousFolder;
            Directory.Delete(folder, true);
        }

        private T Find<T>(string name) where T : Control
        {
            return (T)form.Controls[name];
        }

        private Timer FormTimer()
        {
            return (Timer)typeof(Form1).GetField("timer1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private string[] Status()
        {
            return Find<ListBox>("lsStatus").Items.Cast<string>().ToArray();
        }

        private void WriteSettings(string period, string innerUrl, string outerUrl, string central)
        {
            File.WriteAllLines(form.dbYeri + "\\GPSAYAR.TXT", new[] { "COM8", "1", period,
                "http://127.0.0.1/a", "http://127.0.0.1/b", form.dbYeri, "Data Source=a", "Data Source=b",
                innerUrl, outerUrl, central });
        }

        [Fact]
        public void Load_lists_the_settings_and_arms_the_timer()
        {
            WriteSettings("2", "http://127.0.0.1:1/ic", "http://127.0.0.1:1/dis", "Data Source=central");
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
            if (period != null)
            {
                WriteSettings(period, "http://127.0.0.1:1/ic", "http://127.0.0.1:1/dis", "Data Source=central");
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
            WriteSettings("1", "http://127.0.0.1:1/ic", "http://127.0.0.1:1/dis", "Data Source=central");
            bool stuck = false;
            var guard = new Timer { Interval = 10000 };
            guard.Tick += (sender, e) => { stuck = true; guard.Stop(); form.Close(); };
            form.Shown += (sender, e) => { guard.Start(); Find<Button>("btnKapat").PerformClick(); };
            Application.Run(form);
            guard.Dispose();

            Assert.False(stuck);
            Assert.False(FormTimer().Enabled);
        }
    }
}
