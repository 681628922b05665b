namespace netLog
{
    public partial class f_netLog
    {
        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.b_Sysinit = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.b_WerteUpdaten = new System.Windows.Forms.Button();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.b_MitDatenBankVerbinden = new System.Windows.Forms.Button();
            this.b_DatenbankBefehlAusführen = new System.Windows.Forms.Button();
            this.rtb_DatenBankBefehl = new System.Windows.Forms.RichTextBox();
            this.b_TCPListenerAktivieren = new System.Windows.Forms.Button();
            this.b_WerteZyklischLesen = new System.Windows.Forms.Button();
            this.b_DatenAusDatenbankHolen = new System.Windows.Forms.Button();
            this.b_TimeServerAbfragen = new System.Windows.Forms.Button();
            this.l_ServerZeit = new System.Windows.Forms.Label();
            this.l_RechnerZeit = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.uc_BaumStruktur1 = new uiModulBaumStruktur.uc_BaumStruktur();
            this.button3 = new System.Windows.Forms.Button();
            this.cb_Sprache = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.l_MACAdresse = new System.Windows.Forms.Label();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.b_UserManagement = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tss_Fortschrittsbalken = new System.Windows.Forms.ToolStripProgressBar();
            this.tssl_StatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.ls_ZeitServer = new System.Windows.Forms.Label();
            this.ls_MACAdresse = new System.Windows.Forms.Label();
            this.tssl_AufzeichnungsStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.tsmi_Sprache = new System.Windows.Forms.ToolStripMenuItem();
            this.tscb_Sprache = new System.Windows.Forms.ToolStripComboBox();
            this.sucheNeuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiVirtuellerKanalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.l_ZeitServer = new System.Windows.Forms.Label();
            this.tsmiSpezialFunktionenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_AutomatischeModulsuche = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_AutomatischKenndatenLesen = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiNetzwerkFunktionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_Datenbank = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_DatenbankÄndern = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // b_Sysinit
            // 
            this.b_Sysinit.Location = new System.Drawing.Point(354, 3);
            this.b_Sysinit.Name = "b_Sysinit";
            this.b_Sysinit.Size = new System.Drawing.Size(120, 23);
            this.b_Sysinit.TabIndex = 10;
            this.b_Sysinit.Text = "Sysinit";
            this.b_Sysinit.UseVisualStyleBackColor = true;
            this.b_Sysinit.Visible = false;
            this.b_Sysinit.Click += new System.EventHandler(this.button1_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(3, 88);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(230, 21);
            this.comboBox1.TabIndex = 0;
            // 
            // richTextBox1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.richTextBox1, 2);
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Location = new System.Drawing.Point(3, 159);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(740, 263);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = "";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(606, 60);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(120, 17);
            this.progressBar1.TabIndex = 20;
            this.progressBar1.Visible = false;
            // 
            // b_WerteUpdaten
            // 
            this.b_WerteUpdaten.Location = new System.Drawing.Point(480, 3);
            this.b_WerteUpdaten.Name = "b_WerteUpdaten";
            this.b_WerteUpdaten.Size = new System.Drawing.Size(120, 23);
            this.b_WerteUpdaten.TabIndex = 11;
            this.b_WerteUpdaten.Text = "Werte updaten";
            this.b_WerteUpdaten.UseVisualStyleBackColor = true;
            this.b_WerteUpdaten.Visible = false;
            this.b_WerteUpdaten.Click += new System.EventHandler(this.button2_Click);
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new System.Drawing.Point(239, 88);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(230, 21);
            this.comboBox2.TabIndex = 1;
            // 
            // b_MitDatenBankVerbinden
            // 
            this.b_MitDatenBankVerbinden.Location = new System.Drawing.Point(606, 3);
            this.b_MitDatenBankVerbinden.Name = "b_MitDatenBankVerbinden";
            this.b_MitDatenBankVerbinden.Size = new System.Drawing.Size(120, 23);
            this.b_MitDatenBankVerbinden.TabIndex = 12;
            this.b_MitDatenBankVerbinden.Text = "Mit Datenbank verbinden";
            this.b_MitDatenBankVerbinden.UseVisualStyleBackColor = true;
            this.b_MitDatenBankVerbinden.Visible = false;
            this.b_MitDatenBankVerbinden.Click += new System.EventHandler(this.button3_Click);
            // 
            // b_DatenbankBefehlAusführen
            // 
            this.b_DatenbankBefehlAusführen.Location = new System.Drawing.Point(354, 30);
            this.b_DatenbankBefehlAusführen.Name = "b_DatenbankBefehlAusführen";
            this.b_DatenbankBefehlAusführen.Size = new System.Drawing.Size(120, 23);
            this.b_DatenbankBefehlAusführen.TabIndex = 13;
            this.b_DatenbankBefehlAusführen.Text = "Befehl ausführen";
            this.b_DatenbankBefehlAusführen.UseVisualStyleBackColor = true;
            this.b_DatenbankBefehlAusführen.Visible = false;
            this.b_DatenbankBefehlAusführen.Click += new System.EventHandler(this.button4_Click);
            // 
            // rtb_DatenBankBefehl
            // 
            this.rtb_DatenBankBefehl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtb_DatenBankBefehl.Font = new System.Drawing.Font("Courier New", 9F);
            this.rtb_DatenBankBefehl.Location = new System.Drawing.Point(3, 428);
            this.rtb_DatenBankBefehl.Name = "rtb_DatenBankBefehl";
            this.rtb_DatenBankBefehl.Size = new System.Drawing.Size(367, 173);
            this.rtb_DatenBankBefehl.TabIndex = 2;
            this.rtb_DatenBankBefehl.Text = "";
            // 
            // b_TCPListenerAktivieren
            // 
            this.b_TCPListenerAktivieren.Location = new System.Drawing.Point(480, 30);
            this.b_TCPListenerAktivieren.Name = "b_TCPListenerAktivieren";
            this.b_TCPListenerAktivieren.Size = new System.Drawing.Size(120, 23);
            this.b_TCPListenerAktivieren.TabIndex = 14;
            this.b_TCPListenerAktivieren.Text = "TCP-Listener aktivieren";
            this.b_TCPListenerAktivieren.UseVisualStyleBackColor = true;
            this.b_TCPListenerAktivieren.Visible = false;
            this.b_TCPListenerAktivieren.Click += new System.EventHandler(this.button5_Click);
            // 
            // b_WerteZyklischLesen
            // 
            this.b_WerteZyklischLesen.Location = new System.Drawing.Point(3, 118);
            this.b_WerteZyklischLesen.Name = "b_WerteZyklischLesen";
            this.b_WerteZyklischLesen.Size = new System.Drawing.Size(150, 25);
            this.b_WerteZyklischLesen.TabIndex = 2;
            this.b_WerteZyklischLesen.Text = "Aufzeichnung starten";
            this.b_WerteZyklischLesen.UseVisualStyleBackColor = true;
            this.b_WerteZyklischLesen.Click += new System.EventHandler(this.button6_Click);
            // 
            // b_DatenAusDatenbankHolen
            // 
            this.b_DatenAusDatenbankHolen.Location = new System.Drawing.Point(606, 30);
            this.b_DatenAusDatenbankHolen.Name = "b_DatenAusDatenbankHolen";
            this.b_DatenAusDatenbankHolen.Size = new System.Drawing.Size(120, 23);
            this.b_DatenAusDatenbankHolen.TabIndex = 15;
            this.b_DatenAusDatenbankHolen.Text = "Daten holen";
            this.b_DatenAusDatenbankHolen.UseVisualStyleBackColor = true;
            this.b_DatenAusDatenbankHolen.Visible = false;
            this.b_DatenAusDatenbankHolen.Click += new System.EventHandler(this.button7_Click);
            // 
            // b_TimeServerAbfragen
            // 
            this.b_TimeServerAbfragen.Location = new System.Drawing.Point(315, 118);
            this.b_TimeServerAbfragen.Name = "b_TimeServerAbfragen";
            this.b_TimeServerAbfragen.Size = new System.Drawing.Size(150, 25);
            this.b_TimeServerAbfragen.TabIndex = 4;
            this.b_TimeServerAbfragen.Text = "Zeitserver abfragen";
            this.b_TimeServerAbfragen.UseVisualStyleBackColor = true;
            this.b_TimeServerAbfragen.Click += new System.EventHandler(this.b_TimeServerAbfragen_Click);
            // 
            // l_ServerZeit
            // 
            this.l_ServerZeit.AutoSize = true;
            this.l_ServerZeit.Location = new System.Drawing.Point(3, 66);
            this.l_ServerZeit.Name = "l_ServerZeit";
            this.l_ServerZeit.Size = new System.Drawing.Size(0, 13);
            this.l_ServerZeit.TabIndex = 26;
            // 
            // l_RechnerZeit
            // 
            this.l_RechnerZeit.AutoSize = true;
            this.l_RechnerZeit.Location = new System.Drawing.Point(3, 46);
            this.l_RechnerZeit.Name = "l_RechnerZeit";
            this.l_RechnerZeit.Size = new System.Drawing.Size(0, 13);
            this.l_RechnerZeit.TabIndex = 25;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(354, 57);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 23);
            this.button1.TabIndex = 16;
            this.button1.Text = "Fehlerbericht testen";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(480, 57);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(120, 23);
            this.button2.TabIndex = 17;
            this.button2.Text = "Test";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Visible = false;
            this.button2.Click += new System.EventHandler(this.button2_Click_1);
            // 
            // uc_BaumStruktur1
            // 
            this.uc_BaumStruktur1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uc_BaumStruktur1.Location = new System.Drawing.Point(0, 0);
            this.uc_BaumStruktur1.Name = "uc_BaumStruktur1";
            this.uc_BaumStruktur1.Size = new System.Drawing.Size(250, 654);
            this.uc_BaumStruktur1.TabIndex = 0;
            this.uc_BaumStruktur1.evh_SchnittstelleAngeklickt += new uiModulBaumStruktur.SchnittstelleAngeklicktEventHandler(this.uc_BaumStruktur1_evh_SchnittstelleAngeklickt);
            this.uc_BaumStruktur1.evh_ModulAngeklickt += new uiModulBaumStruktur.ModulAngeklicktEventHandler(this.uc_BaumStruktur1_evh_ModulAngeklickt);
            this.uc_BaumStruktur1.evh_KnotenAngeklickt += new uiModulBaumStruktur.KnotenAngeklicktEventHandler(this.uc_BaumStruktur1_evh_KnotenAngeklickt);
            this.uc_BaumStruktur1.evh_KanalAngeklickt += new uiModulBaumStruktur.KanalAngeklicktEventHandler(this.uc_BaumStruktur1_evh_KanalAngeklickt);
            this.uc_BaumStruktur1.evh_SchaltAusgangAngeklickt += new uiModulBaumStruktur.SchaltAusgangAngeklicktEventHandler(this.uc_BaumStruktur1_evh_SchaltAusgangAngeklickt);
            this.uc_BaumStruktur1.evh_SchaltModulAngeklickt += new uiModulBaumStruktur.SchaltModulAngeklicktEventHandler(this.uc_BaumStruktur1_evh_SchaltModulAngeklickt);
            this.uc_BaumStruktur1.evh_VirtuellenKanalAngeklickt += new uiModulBaumStruktur.VirtuellenKanalAngeklicktEventHandler(this.uc_BaumStruktur1_evh_VirtuellenKanalAngeklickt);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(159, 118);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(150, 25);
            this.button3.TabIndex = 3;
            this.button3.Text = "Code testen";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click_1);
            // 
            // cb_Sprache
            // 
            this.cb_Sprache.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Sprache.FormattingEnabled = true;
            this.cb_Sprache.Location = new System.Drawing.Point(480, 88);
            this.cb_Sprache.Name = "cb_Sprache";
            this.cb_Sprache.Size = new System.Drawing.Size(120, 21);
            this.cb_Sprache.TabIndex = 18;
            this.cb_Sprache.Visible = false;
            this.cb_Sprache.SelectedIndexChanged += new System.EventHandler(this.cb_Sprache_SelectedIndexChanged);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(606, 88);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(120, 20);
            this.textBox1.TabIndex = 19;
            this.textBox1.Visible = false;
            // 
            // l_MACAdresse
            // 
            this.l_MACAdresse.AutoSize = true;
            this.l_MACAdresse.Location = new System.Drawing.Point(110, 6);
            this.l_MACAdresse.Name = "l_MACAdresse";
            this.l_MACAdresse.Size = new System.Drawing.Size(10, 13);
            this.l_MACAdresse.TabIndex = 22;
            this.l_MACAdresse.Text = "-";
            // 
            // richTextBox2
            // 
            this.richTextBox2.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox2.Font = new System.Drawing.Font("Courier New", 9F);
            this.richTextBox2.Location = new System.Drawing.Point(376, 428);
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.ReadOnly = true;
            this.richTextBox2.Size = new System.Drawing.Size(367, 173);
            this.richTextBox2.TabIndex = 3;
            this.richTextBox2.Text = "";
            this.richTextBox2.WordWrap = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.richTextBox1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.rtb_DatenBankBefehl, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.richTextBox2, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 156F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(746, 654);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Controls.Add(this.ls_MACAdresse);
            this.panel1.Controls.Add(this.l_MACAdresse);
            this.panel1.Controls.Add(this.ls_ZeitServer);
            this.panel1.Controls.Add(this.l_ZeitServer);
            this.panel1.Controls.Add(this.l_RechnerZeit);
            this.panel1.Controls.Add(this.l_ServerZeit);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.comboBox2);
            this.panel1.Controls.Add(this.b_WerteZyklischLesen);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.b_TimeServerAbfragen);
            this.panel1.Controls.Add(this.b_UserManagement);
            this.panel1.Controls.Add(this.b_Sysinit);
            this.panel1.Controls.Add(this.b_WerteUpdaten);
            this.panel1.Controls.Add(this.b_MitDatenBankVerbinden);
            this.panel1.Controls.Add(this.b_DatenbankBefehlAusführen);
            this.panel1.Controls.Add(this.b_TCPListenerAktivieren);
            this.panel1.Controls.Add(this.b_DatenAusDatenbankHolen);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.cb_Sprache);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(740, 150);
            this.panel1.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.uc_BaumStruktur1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Size = new System.Drawing.Size(1000, 654);
            this.splitContainer1.Panel1MinSize = 250;
            this.splitContainer1.Panel2MinSize = 250;
            this.splitContainer1.SplitterDistance = 250;
            this.splitContainer1.TabIndex = 1;
            // 
            // b_UserManagement
            // 
            this.b_UserManagement.Location = new System.Drawing.Point(471, 118);
            this.b_UserManagement.Name = "b_UserManagement";
            this.b_UserManagement.Size = new System.Drawing.Size(150, 25);
            this.b_UserManagement.TabIndex = 5;
            this.b_UserManagement.Text = "Benutzerkonten";
            this.b_UserManagement.UseVisualStyleBackColor = true;
            this.b_UserManagement.Click += new System.EventHandler(this.b_UserManagement_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tss_Fortschrittsbalken,
            this.tssl_StatusText,
            this.tssl_AufzeichnungsStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 678);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1000, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tss_Fortschrittsbalken
            // 
            this.tss_Fortschrittsbalken.Name = "tss_Fortschrittsbalken";
            this.tss_Fortschrittsbalken.Size = new System.Drawing.Size(100, 16);
            this.tss_Fortschrittsbalken.Visible = false;
            // 
            // tssl_StatusText
            // 
            this.tssl_StatusText.Name = "tssl_StatusText";
            this.tssl_StatusText.Size = new System.Drawing.Size(885, 17);
            this.tssl_StatusText.Spring = true;
            this.tssl_StatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ls_ZeitServer
            // 
            this.ls_ZeitServer.AutoSize = true;
            this.ls_ZeitServer.Location = new System.Drawing.Point(3, 26);
            this.ls_ZeitServer.Name = "ls_ZeitServer";
            this.ls_ZeitServer.Size = new System.Drawing.Size(56, 13);
            this.ls_ZeitServer.TabIndex = 23;
            this.ls_ZeitServer.Text = "Zeitserver";
            // 
            // ls_MACAdresse
            // 
            this.ls_MACAdresse.AutoSize = true;
            this.ls_MACAdresse.Location = new System.Drawing.Point(3, 6);
            this.ls_MACAdresse.Name = "ls_MACAdresse";
            this.ls_MACAdresse.Size = new System.Drawing.Size(69, 13);
            this.ls_MACAdresse.TabIndex = 21;
            this.ls_MACAdresse.Text = "MAC-Adresse";
            // 
            // tssl_AufzeichnungsStatus
            // 
            this.tssl_AufzeichnungsStatus.Name = "tssl_AufzeichnungsStatus";
            this.tssl_AufzeichnungsStatus.Size = new System.Drawing.Size(100, 17);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi_Sprache,
            this.tsmi_Datenbank,
            this.sucheNeuToolStripMenuItem,
            this.tsmiVirtuellerKanalToolStripMenuItem,
            this.tsmiSpezialFunktionenToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1000, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tsmi_Sprache
            // 
            this.tsmi_Sprache.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tscb_Sprache});
            this.tsmi_Sprache.Name = "tsmi_Sprache";
            this.tsmi_Sprache.Size = new System.Drawing.Size(61, 20);
            this.tsmi_Sprache.Text = "Sprache";
            // 
            // tscb_Sprache
            // 
            this.tscb_Sprache.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscb_Sprache.Name = "tscb_Sprache";
            this.tscb_Sprache.Size = new System.Drawing.Size(150, 23);
            this.tscb_Sprache.SelectedIndexChanged += new System.EventHandler(this.tscb_Sprache_SelectedIndexChanged);
            // 
            // sucheNeuToolStripMenuItem
            // 
            this.sucheNeuToolStripMenuItem.Name = "sucheNeuToolStripMenuItem";
            this.sucheNeuToolStripMenuItem.Size = new System.Drawing.Size(73, 20);
            this.sucheNeuToolStripMenuItem.Text = "Suche neu";
            this.sucheNeuToolStripMenuItem.Click += new System.EventHandler(this.sucheNeuToolStripMenuItem_Click);
            // 
            // tsmiVirtuellerKanalToolStripMenuItem
            // 
            this.tsmiVirtuellerKanalToolStripMenuItem.Name = "tsmiVirtuellerKanalToolStripMenuItem";
            this.tsmiVirtuellerKanalToolStripMenuItem.Size = new System.Drawing.Size(100, 20);
            this.tsmiVirtuellerKanalToolStripMenuItem.Text = "Virtueller Kanal";
            this.tsmiVirtuellerKanalToolStripMenuItem.Click += new System.EventHandler(this.tsmiVirtuellerKanalToolStripMenuItem_Click);
            // 
            // l_ZeitServer
            // 
            this.l_ZeitServer.AutoSize = true;
            this.l_ZeitServer.Location = new System.Drawing.Point(110, 26);
            this.l_ZeitServer.Name = "l_ZeitServer";
            this.l_ZeitServer.Size = new System.Drawing.Size(10, 13);
            this.l_ZeitServer.TabIndex = 24;
            this.l_ZeitServer.Text = "-";
            // 
            // tsmiSpezialFunktionenToolStripMenuItem
            // 
            this.tsmiSpezialFunktionenToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi_AutomatischeModulsuche,
            this.tsmi_AutomatischKenndatenLesen,
            this.tsmiNetzwerkFunktionToolStripMenuItem,
            this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem});
            this.tsmiSpezialFunktionenToolStripMenuItem.Name = "tsmiSpezialFunktionenToolStripMenuItem";
            this.tsmiSpezialFunktionenToolStripMenuItem.Size = new System.Drawing.Size(112, 20);
            this.tsmiSpezialFunktionenToolStripMenuItem.Text = "Spezialfunktionen";
            // 
            // tsmi_AutomatischeModulsuche
            // 
            this.tsmi_AutomatischeModulsuche.CheckOnClick = true;
            this.tsmi_AutomatischeModulsuche.Name = "tsmi_AutomatischeModulsuche";
            this.tsmi_AutomatischeModulsuche.Size = new System.Drawing.Size(250, 22);
            this.tsmi_AutomatischeModulsuche.Text = "Automatische Modulsuche";
            // 
            // tsmi_AutomatischKenndatenLesen
            // 
            this.tsmi_AutomatischKenndatenLesen.CheckOnClick = true;
            this.tsmi_AutomatischKenndatenLesen.Name = "tsmi_AutomatischKenndatenLesen";
            this.tsmi_AutomatischKenndatenLesen.Size = new System.Drawing.Size(250, 22);
            this.tsmi_AutomatischKenndatenLesen.Text = "Automatischer Parametercheck";
            // 
            // tsmiNetzwerkFunktionToolStripMenuItem
            // 
            this.tsmiNetzwerkFunktionToolStripMenuItem.CheckOnClick = true;
            this.tsmiNetzwerkFunktionToolStripMenuItem.Name = "tsmiNetzwerkFunktionToolStripMenuItem";
            this.tsmiNetzwerkFunktionToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
            this.tsmiNetzwerkFunktionToolStripMenuItem.Text = "Netzwerkfunktion";
            // 
            // tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem
            // 
            this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.CheckOnClick = true;
            this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Name = "tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem";
            this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
            this.tsmiZyklusZeitÜberschrittenMeldungToolStripMenuItem.Text = "Zykluszeit-Überschreitung melden";
            // 
            // tsmi_Datenbank
            // 
            this.tsmi_Datenbank.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi_DatenbankÄndern});
            this.tsmi_Datenbank.Name = "tsmi_Datenbank";
            this.tsmi_Datenbank.Size = new System.Drawing.Size(75, 20);
            this.tsmi_Datenbank.Text = "Datenbank";
            // 
            // tsmi_DatenbankÄndern
            // 
            this.tsmi_DatenbankÄndern.Name = "tsmi_DatenbankÄndern";
            this.tsmi_DatenbankÄndern.Size = new System.Drawing.Size(200, 22);
            this.tsmi_DatenbankÄndern.Text = "Datenbankverbindung";
            this.tsmi_DatenbankÄndern.Click += new System.EventHandler(this.tsmi_DatenbankÄndern_Click);
            // 
            // f_netLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "f_netLog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Datensammler";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.f_netLog_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.priv_KeyDown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
