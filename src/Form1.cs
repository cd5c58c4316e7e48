/*
 * Reads settings from a text file when the form loads, then on each timer tick copies every row of
 * the local GPSTABLE to a web service and deletes it locally. The settings decide the service
 * URLs, connection strings and tick interval; the timer is started only when the settings file is
 * read without error. Each transfer checks the service first, then deletes the rows inside a local
 * transaction while building one semicolon-joined batch of INSERT statements. The batch is sent,
 * and the deletes are committed only after the send returns. The Uzak checkbox chooses the
 * external or internal service URL.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Threading;
using GPSAktarma.WS;
using System.IO;

namespace GPSAktarma
{
    public class Form1 : Form
    {
        private System.Windows.Forms.Timer timer1;
        private Label lblSayi;
        private ListBox lsStatus;
        private CheckBox chkUzak;
        private Button btnGizle;
        private Button btnKapat;

        /// <summary>
        /// Local SQL CE database that aktarWebService reads rows from and deletes rows in.
        /// </summary>
        public string connStr = @"Data Source= \Program Files\NorveliaCE\GPSDB.sdf";
        public string sscesaUzak = "http://203.0.113.10/norvelia35/sqlcesa35.dll";
        public string sscesa = "http://192.168.1.51/norvelia35/sqlcesa35.dll";
        /// <summary>
        /// Set to sscesa on load, and switched to sscesaUzak on any tick where chkUzak is checked.
        /// </summary>
        public string sscesaKullanilacak = "http://192.168.1.51/norvelia35/sqlcesa35.dll";
        public string webServisIcUrl = "http://192.168.1.51/NorveliaWs/service1.asmx";
        public string webServisDisUrl = "http://203.0.113.10/NorveliaWs/service1.asmx";
        /// <summary>
        /// Passed unchanged as the first argument of veriTransferEt with each batch.
        /// </summary>
        public string webServisBaglantiCumlesi = "server=192.168.1.100;database=NORVELIA2011;uid=sa;pwd=<password>";
        /// <summary>
        /// Folder where Form1_Load looks for GPSAYAR.TXT; the settings file's sixth line replaces
        /// it.
        /// </summary>
        public string dbYeri = "\\Program Files\\NorveliaCE\\";
        public string sqlConString = "Provider=SQLOLEDB.1;Password=<password>;Persist Security Info=True;User ID=sa;Initial Catalog=ALLELIA2011;Data Source=192.168.1.51";
        public string sqlConStringNorvelia = "Provider=SQLOLEDB.1;Password=<password>;Persist Security Info=True;User ID=sa;Initial Catalog=NORVELIA;Data Source=192.168.1.51";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Checked after every tick; with its default of false each tick calls Show, so a form
        /// hidden with btnGizle comes back at the next tick.
        /// </summary>
        public static bool formGizlensinmi = false;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Settings are read one per line in this order: port, grid state, minutes factor, sscesa,
        /// sscesaUzak, dbYeri, sqlConString, sqlConStringNorvelia, internal URL, external URL,
        /// service connection string. If the file is missing or fails to parse, the timer is never
        /// enabled, so no transfer runs.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (File.Exists(dbYeri + "\\GPSAYAR.TXT"))
            {
                lsStatus.Items.Add("Ayar dosyası Okundu");
                TextReader file = null;
                
                try
                {
                    Application.DoEvents();
                    file = new StreamReader(dbYeri + "\\GPSAYAR.TXT");
                    // These defaults are replaced at once by ReadLine; a short file gives null,
                    // which makes int.Parse throw and sends control to the catch.
                    string portno = "8";
                    string gridState = "1";
                    string sure = "5";

                    portno = file.ReadLine();
                    gridState = file.ReadLine();
                    sure = file.ReadLine();
                    sscesa = file.ReadLine();
                    sscesaUzak = file.ReadLine();
                    sscesaKullanilacak = sscesa;
                    dbYeri = file.ReadLine();
                    sqlConString = file.ReadLine();
                    sqlConStringNorvelia = file.ReadLine();
                    webServisIcUrl = file.ReadLine();
                    webServisDisUrl = file.ReadLine();
                    webServisBaglantiCumlesi = file.ReadLine();
                    // Interval in milliseconds is sure × 1000 × 600; for sure "5" that is
                    // 3,000,000 ms, or 50 minutes.
                    timer1.Interval = int.Parse(sure) * 1000 * 600;
                    timer1.Enabled = true;
                    // Strips a prefix such as "COM8" to "8"; the value is only shown in the status
                    // list.
                    portno = portno.Replace("COM", "");
                    portno = portno.Replace("GPD", "");


                    lsStatus.Items.Add("Port No:" + portno);
                    lsStatus.Items.Add("Sure:" + sure);
                    lsStatus.Items.Add("sscesa:" + sscesa);
                    lsStatus.Items.Add("sscesauzak:" + sscesaUzak);
                    lsStatus.Items.Add("sscesakullanilacak:" + sscesaKullanilacak);
                    lsStatus.Items.Add("dbyeri:" + dbYeri);
                    lsStatus.Items.Add("ConStr:" + sqlConString);
                    lsStatus.Items.Add("ConstrNorvelia:" + sqlConStringNorvelia);
                    lsStatus.Items.Add("WS İç Url:" + webServisIcUrl);
                    lsStatus.Items.Add("WS Dış Url:" + webServisDisUrl);
                    lsStatus.Items.Add("WS Cumle:" + webServisBaglantiCumlesi);
                    lsStatus.Items.Add("Aktarım Suresi:" + timer1.Interval.ToString());
                    file.Close();

                    
                }
                catch
                {
                    // Fields assigned before the failing line keep their new values, while the
                    // timer stays disabled.
                    if (file != null)
                    {
                        file.Close();
                    }
                    lsStatus.Items.Add("AYAR DOSYASI OKUNAMADI");
                }
            }
            else
            {
                lsStatus.Items.Add("AYAR DOSYASI BULUNAMADI");
            }
        }

        /// <summary>
        /// Unchecking chkUzak later does not restore sscesaKullanilacak here; aktarWebService
        /// checks the box again to pick the URL.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (chkUzak.Checked == true)
            {
                sscesaKullanilacak = sscesaUzak; 
            }
            aktarWebService();

            if (formGizlensinmi == true)
            {
                this.Hide();
            }
            else
            {
                this.Show();
            }
        }

        public void aktarWebService()
        {
            lsStatus.Items.Clear();
            lsStatus.Items.Add("Bağlantı test ediliyor..");
           
            Service1 service = new Service1();

            if (chkUzak.Checked == true)
            {
                service.Url = webServisDisUrl;
            }
            else
            {
                service.Url = webServisIcUrl;
            }

            // Any exception from baglantiTesti counts as no connection, so nothing is transferred
            // and the timer keeps running to retry.
            bool baglantiVar = false;
            try
            {
                baglantiVar = service.baglantiTesti();
            }
            catch
            {
            }

            if (baglantiVar == true)
            {
                // Stops ticks during the transfer, because Application.DoEvents in the loop could
                // otherwise run timer1_Tick again inside this method.
                timer1.Enabled = false;
                lsStatus.Items.Add("Bağlantı kuruldu...");

                var conn = new SqlCeConnection(connStr);

                try
                {
                    conn.Open();
                    // The deletes and the read share one transaction, so they are kept only when
                    // Commit below is reached.
                    var tran = conn.BeginTransaction();
                    lsStatus.Items.Add("Aktarıma başlandı...");
                    var sql = "SELECT * FROM GPSTABLE";
                    var command = new SqlCeCommand(sql, conn);
                    command.Transaction = tran;
                    var reader = command.ExecuteReader();
                    // Row counter shown in lblSayi, starting at 1 for the first row.
                    int i = 1;
                    String dizi = "";

                    while (reader.Read())
                    {
                        Application.DoEvents();
                        lblSayi.Text = i.ToString();

                        // Each value is turned into a quoted string with single quotes doubled;
                        // for example, O'K becomes 'O''K'.
                        var sql2 = "INSERT INTO GPSTABLE (ENLEM,BOYLAM,TERMINAL,ZAMAN)" +
                                    "VALUES('" + reader["ENLEM"].ToString().Replace("'", "''") + "','" + reader["BOYLAM"].ToString().Replace("'", "''") + "','" + reader["TERMINAL"].ToString().Replace("'", "''") + "','" + reader["ZAMAN"].ToString().Replace("'", "''") + "')";

                        // Removes the row just read, by its ID, while the reader is still open on
                        // the same table.
                        var sql3 = "DELETE FROM GPSTABLE WHERE ID=@ID";
                        var command3 = new SqlCeCommand(sql3, conn);
                        command3.Transaction = tran;
                        command3.Parameters.AddWithValue("@ID", reader["ID"]);
                        command3.ExecuteNonQuery();

                        // Two rows give "INSERT ...;INSERT ...;"; with no rows, dizi stays empty
                        // and is still sent.
                        dizi = dizi + sql2 + ";";
                        i++;
                    }

                    reader.Close();

                    lsStatus.Items.Add("Toplu aktarım başladı..." + DateTime.Now.ToLongTimeString());
                    // If this throws, Commit is skipped, the catch closes the connection and the
                    // timer is enabled again.
                    service.veriTransferEt(webServisBaglantiCumlesi, dizi);
                    tran.Commit();
                    conn.Close();
                    lsStatus.Items.Add("Toplu aktarım bitti..." + DateTime.Now.ToLongTimeString());
                    timer1.Enabled = true;
                }
                catch
                {
                    lsStatus.Items.Add("AKTARIM YAPILAMADI");
                    conn.Close();
                    timer1.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Hides the window only; the timer keeps running.
        /// </summary>
        private void btnGizle_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Disables the timer first so no tick starts a transfer while the application shuts down.
        /// </summary>
        private void btnKapat_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            Application.Exit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// chkUzak starts checked, so transfers use the external URL unless the user unchecks it;
        /// the timer interval is set only by Form1_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.timer1 = new System.Windows.Forms.Timer();
            this.lblSayi = new Label();
            this.lsStatus = new ListBox();
            this.chkUzak = new CheckBox();
            this.btnGizle = new Button();
            this.btnKapat = new Button();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // lblSayi
            // 
            this.lblSayi.Location = new Point(137, 250);
            this.lblSayi.Name = "lblSayi";
            this.lblSayi.Size = new Size(100, 20);
            this.lblSayi.Text = "0";
            this.lblSayi.TextAlign = ContentAlignment.TopRight;
            // 
            // lsStatus
            // 
            this.lsStatus.Location = new Point(3, 3);
            this.lsStatus.Name = "lsStatus";
            this.lsStatus.Size = new Size(234, 242);
            this.lsStatus.TabIndex = 1;
            // 
            // chkUzak
            // 
            this.chkUzak.Checked = true;
            this.chkUzak.CheckState = CheckState.Checked;
            this.chkUzak.Location = new Point(3, 250);
            this.chkUzak.Name = "chkUzak";
            this.chkUzak.Size = new Size(74, 20);
            this.chkUzak.TabIndex = 2;
            this.chkUzak.Text = "Uzak";
            // 
            // btnGizle
            // 
            this.btnGizle.Location = new Point(5, 271);
            this.btnGizle.Name = "btnGizle";
            this.btnGizle.Size = new Size(72, 20);
            this.btnGizle.TabIndex = 3;
            this.btnGizle.Text = "gizle";
            this.btnGizle.Click += new EventHandler(this.btnGizle_Click);
            // 
            // btnKapat
            // 
            this.btnKapat.Location = new Point(163, 271);
            this.btnKapat.Name = "btnKapat";
            this.btnKapat.Size = new Size(72, 20);
            this.btnKapat.TabIndex = 4;
            this.btnKapat.Text = "Kapat";
            this.btnKapat.Click += new EventHandler(this.btnKapat_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 294);
            this.Controls.Add(this.btnKapat);
            this.Controls.Add(this.btnGizle);
            this.Controls.Add(this.chkUzak);
            this.Controls.Add(this.lsStatus);
            this.Controls.Add(this.lblSayi);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
         
    }
}
