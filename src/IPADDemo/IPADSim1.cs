/*
 * A Windows Forms test form that drives a card and PIN pad through IPADLib to simulate bank and
 * retail transactions, plus signature capture and manual card entry. On load it finds a device
 * with DeviceManager and connects it. It then watches a DeviceMonitor for attach and remove
 * notices. Each simulation is a chain: a button issues a device request, and each completion event
 * picks the next request from the radio buttons, sState and retry_cnt. Completion events are
 * re-invoked onto the UI thread before they touch shared state, which is pp, sState, retry_cnt and
 * sigarea. A run ends in SimDone, which ends the device session and re-enables the buttons.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using IPADLib;

namespace UsbApp
{
    /// <summary>
    /// The form owns at most one connected IPAD in pp at a time; every device request and every
    /// label update goes through its handlers.
    /// </summary>
    public class IPADSim1 : System.Windows.Forms.Form
    {
        private const int ExpectedVersion = 3;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gb_usbinfo;
        private System.Windows.Forms.Label lbl_mfg;
        private System.Windows.Forms.Label lbl_serial;
        private System.Windows.Forms.Label lbl_prod;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button b_start;
        private System.Windows.Forms.Button b_stop;
        private System.Windows.Forms.GroupBox gb_devinfo;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lbl_devstate;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lbl_trk3;
        private System.Windows.Forms.Label lbl_trk2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lbl_trk1;
        private System.Windows.Forms.Label lbl_epb;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lbl_ksn;
        private System.Windows.Forms.RadioButton rb_normal;
        private System.Windows.Forms.RadioButton rb_retry;
        private System.Windows.Forms.RadioButton rb_invalid;
        private System.Windows.Forms.Button b_clear;
        private System.Windows.Forms.GroupBox gb_pinblock;
        private System.Windows.Forms.Label lbl_cardtype;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label lbl_fwversion;
        private Label label27;
        private System.Windows.Forms.RadioButton rb_bank;
        private System.Windows.Forms.RadioButton rb_retail;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.RadioButton rb_declined;
        private System.Windows.Forms.Label lbl_nopinkey;
        private System.Windows.Forms.Label lbl_nomsrkey;
        private System.Windows.Forms.Label lbl_error;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lbl_build;
        private System.Windows.Forms.Label lbl_sessionState;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnReconnect;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label lbl_notauth;
        private System.Windows.Forms.Label lbl_etrk3;
        private System.Windows.Forms.Label lbl_mp1;
        private System.Windows.Forms.Label lbl_msrksn;
        private System.Windows.Forms.Label lbl_etrk2;
        private System.Windows.Forms.Label lbl_etrk1;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gb_sig;
        private System.Windows.Forms.Button b_sigcap;
        private Panel sigpanel;
        private Button b_manual;
        /// <summary>
        /// Off-screen image of the signature, sized to sigpanel's client area in Load. DrawSig and
        /// ClearSig render into it, sigpanel_Paint copies it to the screen, and FormClosed disposes
        /// it.
        /// </summary>
        private Bitmap sigarea;
        /// <summary>
        /// Standard designer disposal; components is the container that owns toolTip1.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout. b_stop starts disabled and btnReconnect starts hidden and disabled.
        /// rb_normal and rb_bank start checked. The four outcome buttons share groupBox5 and the
        /// two mode buttons share groupBox3, so within each group exactly one can be checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IPADSim1));
            this.gb_usbinfo = new System.Windows.Forms.GroupBox();
            this.label19 = new System.Windows.Forms.Label();
            this.lbl_build = new System.Windows.Forms.Label();
            this.lbl_fwversion = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.lbl_serial = new System.Windows.Forms.Label();
            this.lbl_prod = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lbl_mfg = new System.Windows.Forms.Label();
            this.b_start = new System.Windows.Forms.Button();
            this.b_stop = new System.Windows.Forms.Button();
            this.gb_devinfo = new System.Windows.Forms.GroupBox();
            this.lbl_notauth = new System.Windows.Forms.Label();
            this.lbl_sessionState = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lbl_error = new System.Windows.Forms.Label();
            this.lbl_nopinkey = new System.Windows.Forms.Label();
            this.lbl_nomsrkey = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lbl_devstate = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lbl_mp1 = new System.Windows.Forms.Label();
            this.lbl_msrksn = new System.Windows.Forms.Label();
            this.lbl_etrk2 = new System.Windows.Forms.Label();
            this.lbl_etrk1 = new System.Windows.Forms.Label();
            this.lbl_etrk3 = new System.Windows.Forms.Label();
            this.btnReconnect = new System.Windows.Forms.Button();
            this.label16 = new System.Windows.Forms.Label();
            this.lbl_cardtype = new System.Windows.Forms.Label();
            this.lbl_trk3 = new System.Windows.Forms.Label();
            this.lbl_trk2 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lbl_trk1 = new System.Windows.Forms.Label();
            this.b_clear = new System.Windows.Forms.Button();
            this.lbl_epb = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lbl_ksn = new System.Windows.Forms.Label();
            this.rb_normal = new System.Windows.Forms.RadioButton();
            this.rb_retry = new System.Windows.Forms.RadioButton();
            this.rb_invalid = new System.Windows.Forms.RadioButton();
            this.gb_pinblock = new System.Windows.Forms.GroupBox();
            this.rb_bank = new System.Windows.Forms.RadioButton();
            this.rb_retail = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.b_manual = new System.Windows.Forms.Button();
            this.rb_declined = new System.Windows.Forms.RadioButton();
            this.label26 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.gb_sig = new System.Windows.Forms.GroupBox();
            this.sigpanel = new System.Windows.Forms.Panel();
            this.b_sigcap = new System.Windows.Forms.Button();
            this.gb_usbinfo.SuspendLayout();
            this.gb_devinfo.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.gb_pinblock.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.gb_sig.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_usbinfo
            // 
            this.gb_usbinfo.Controls.Add(this.label19);
            this.gb_usbinfo.Controls.Add(this.lbl_build);
            this.gb_usbinfo.Controls.Add(this.lbl_fwversion);
            this.gb_usbinfo.Controls.Add(this.label27);
            this.gb_usbinfo.Controls.Add(this.lbl_serial);
            this.gb_usbinfo.Controls.Add(this.lbl_prod);
            this.gb_usbinfo.Controls.Add(this.label3);
            this.gb_usbinfo.Controls.Add(this.label2);
            this.gb_usbinfo.Controls.Add(this.label1);
            this.gb_usbinfo.Controls.Add(this.lbl_mfg);
            this.gb_usbinfo.ForeColor = System.Drawing.Color.White;
            this.gb_usbinfo.Location = new System.Drawing.Point(12, 9);
            this.gb_usbinfo.Name = "gb_usbinfo";
            this.gb_usbinfo.Size = new System.Drawing.Size(190, 138);
            this.gb_usbinfo.TabIndex = 5;
            this.gb_usbinfo.TabStop = false;
            this.gb_usbinfo.Text = "USB Info";
            this.toolTip1.SetToolTip(this.gb_usbinfo, "Product info from USB descriptors");
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(9, 97);
            this.label19.Margin = new System.Windows.Forms.Padding(3);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(30, 13);
            this.label19.TabIndex = 17;
            this.label19.Text = "Built:";
            // 
            // lbl_build
            // 
            this.lbl_build.AutoSize = true;
            this.lbl_build.ForeColor = System.Drawing.Color.White;
            this.lbl_build.Location = new System.Drawing.Point(57, 96);
            this.lbl_build.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_build.Name = "lbl_build";
            this.lbl_build.Size = new System.Drawing.Size(22, 13);
            this.lbl_build.TabIndex = 16;
            this.lbl_build.Text = "-----";
            // 
            // lbl_fwversion
            // 
            this.lbl_fwversion.AutoSize = true;
            this.lbl_fwversion.ForeColor = System.Drawing.Color.White;
            this.lbl_fwversion.Location = new System.Drawing.Point(57, 78);
            this.lbl_fwversion.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_fwversion.Name = "lbl_fwversion";
            this.lbl_fwversion.Size = new System.Drawing.Size(22, 13);
            this.lbl_fwversion.TabIndex = 15;
            this.lbl_fwversion.Text = "-----";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(9, 78);
            this.label27.Margin = new System.Windows.Forms.Padding(3);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(52, 13);
            this.label27.TabIndex = 14;
            this.label27.Text = "Firmware:";
            // 
            // lbl_serial
            // 
            this.lbl_serial.AutoSize = true;
            this.lbl_serial.ForeColor = System.Drawing.Color.White;
            this.lbl_serial.Location = new System.Drawing.Point(57, 59);
            this.lbl_serial.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_serial.Name = "lbl_serial";
            this.lbl_serial.Size = new System.Drawing.Size(22, 13);
            this.lbl_serial.TabIndex = 13;
            this.lbl_serial.Text = "-----";
            this.toolTip1.SetToolTip(this.lbl_serial, "Unique serial number per device");
            // 
            // lbl_prod
            // 
            this.lbl_prod.AutoSize = true;
            this.lbl_prod.ForeColor = System.Drawing.Color.White;
            this.lbl_prod.Location = new System.Drawing.Point(57, 40);
            this.lbl_prod.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_prod.Name = "lbl_prod";
            this.lbl_prod.Size = new System.Drawing.Size(22, 13);
            this.lbl_prod.TabIndex = 12;
            this.lbl_prod.Text = "-----";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 59);
            this.label3.Margin = new System.Windows.Forms.Padding(3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Serial:";
            this.toolTip1.SetToolTip(this.label3, "Unique serial number per device");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 40);
            this.label2.Margin = new System.Windows.Forms.Padding(3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Prod:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 21);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Mfg:";
            // 
            // lbl_mfg
            // 
            this.lbl_mfg.AutoSize = true;
            this.lbl_mfg.ForeColor = System.Drawing.Color.White;
            this.lbl_mfg.Location = new System.Drawing.Point(57, 21);
            this.lbl_mfg.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_mfg.Name = "lbl_mfg";
            this.lbl_mfg.Size = new System.Drawing.Size(22, 13);
            this.lbl_mfg.TabIndex = 8;
            this.lbl_mfg.Text = "-----";
            // 
            // b_start
            // 
            this.b_start.ForeColor = System.Drawing.Color.Black;
            this.b_start.Location = new System.Drawing.Point(102, 18);
            this.b_start.Name = "b_start";
            this.b_start.Size = new System.Drawing.Size(75, 23);
            this.b_start.TabIndex = 7;
            this.b_start.Text = "Start";
            this.toolTip1.SetToolTip(this.b_start, "Start Transaction Simulation");
            this.b_start.UseVisualStyleBackColor = true;
            this.b_start.Click += new System.EventHandler(this.b_start_Click);
            // 
            // b_stop
            // 
            this.b_stop.Enabled = false;
            this.b_stop.ForeColor = System.Drawing.Color.Black;
            this.b_stop.Location = new System.Drawing.Point(102, 45);
            this.b_stop.Name = "b_stop";
            this.b_stop.Size = new System.Drawing.Size(75, 23);
            this.b_stop.TabIndex = 9;
            this.b_stop.Text = "Cancel";
            this.b_stop.UseVisualStyleBackColor = true;
            this.b_stop.Click += new System.EventHandler(this.b_stop_Click);
            // 
            // gb_devinfo
            // 
            this.gb_devinfo.Controls.Add(this.lbl_notauth);
            this.gb_devinfo.Controls.Add(this.lbl_sessionState);
            this.gb_devinfo.Controls.Add(this.label7);
            this.gb_devinfo.Controls.Add(this.lbl_error);
            this.gb_devinfo.Controls.Add(this.lbl_nopinkey);
            this.gb_devinfo.Controls.Add(this.lbl_nomsrkey);
            this.gb_devinfo.Controls.Add(this.label8);
            this.gb_devinfo.Controls.Add(this.lbl_devstate);
            this.gb_devinfo.ForeColor = System.Drawing.Color.White;
            this.gb_devinfo.Location = new System.Drawing.Point(208, 9);
            this.gb_devinfo.Name = "gb_devinfo";
            this.gb_devinfo.Size = new System.Drawing.Size(190, 138);
            this.gb_devinfo.TabIndex = 13;
            this.gb_devinfo.TabStop = false;
            this.gb_devinfo.Text = "Device Info";
            // 
            // lbl_notauth
            // 
            this.lbl_notauth.AutoSize = true;
            this.lbl_notauth.Location = new System.Drawing.Point(9, 59);
            this.lbl_notauth.Name = "lbl_notauth";
            this.lbl_notauth.Size = new System.Drawing.Size(46, 13);
            this.lbl_notauth.TabIndex = 37;
            this.lbl_notauth.Text = "NotAuth";
            // 
            // lbl_sessionState
            // 
            this.lbl_sessionState.AutoSize = true;
            this.lbl_sessionState.Location = new System.Drawing.Point(62, 40);
            this.lbl_sessionState.Name = "lbl_sessionState";
            this.lbl_sessionState.Size = new System.Drawing.Size(19, 13);
            this.lbl_sessionState.TabIndex = 36;
            this.lbl_sessionState.Text = "----";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(9, 40);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(47, 13);
            this.label7.TabIndex = 35;
            this.label7.Text = "Session:";
            // 
            // lbl_error
            // 
            this.lbl_error.AutoSize = true;
            this.lbl_error.ForeColor = System.Drawing.Color.Crimson;
            this.lbl_error.Location = new System.Drawing.Point(9, 113);
            this.lbl_error.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_error.Name = "lbl_error";
            this.lbl_error.Size = new System.Drawing.Size(66, 13);
            this.lbl_error.TabIndex = 34;
            this.lbl_error.Text = "Device Error";
            this.lbl_error.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_nopinkey
            // 
            this.lbl_nopinkey.AutoSize = true;
            this.lbl_nopinkey.ForeColor = System.Drawing.Color.Crimson;
            this.lbl_nopinkey.Location = new System.Drawing.Point(9, 78);
            this.lbl_nopinkey.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_nopinkey.Name = "lbl_nopinkey";
            this.lbl_nopinkey.Size = new System.Drawing.Size(63, 13);
            this.lbl_nopinkey.TabIndex = 32;
            this.lbl_nopinkey.Text = "No PIN Key";
            this.lbl_nopinkey.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_nomsrkey
            // 
            this.lbl_nomsrkey.AutoSize = true;
            this.lbl_nomsrkey.ForeColor = System.Drawing.Color.Crimson;
            this.lbl_nomsrkey.Location = new System.Drawing.Point(9, 96);
            this.lbl_nomsrkey.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_nomsrkey.Name = "lbl_nomsrkey";
            this.lbl_nomsrkey.Size = new System.Drawing.Size(69, 13);
            this.lbl_nomsrkey.TabIndex = 31;
            this.lbl_nomsrkey.Text = "No MSR Key";
            this.lbl_nomsrkey.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(9, 21);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(35, 13);
            this.label8.TabIndex = 9;
            this.label8.Text = "State:";
            this.toolTip1.SetToolTip(this.label8, "Current state of device");
            // 
            // lbl_devstate
            // 
            this.lbl_devstate.AutoSize = true;
            this.lbl_devstate.ForeColor = System.Drawing.Color.White;
            this.lbl_devstate.Location = new System.Drawing.Point(43, 21);
            this.lbl_devstate.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_devstate.Name = "lbl_devstate";
            this.lbl_devstate.Size = new System.Drawing.Size(22, 13);
            this.lbl_devstate.TabIndex = 8;
            this.lbl_devstate.Text = "-----";
            this.toolTip1.SetToolTip(this.lbl_devstate, "Current state of device");
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label15);
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.lbl_mp1);
            this.groupBox2.Controls.Add(this.lbl_msrksn);
            this.groupBox2.Controls.Add(this.lbl_etrk2);
            this.groupBox2.Controls.Add(this.lbl_etrk1);
            this.groupBox2.Controls.Add(this.lbl_etrk3);
            this.groupBox2.Controls.Add(this.btnReconnect);
            this.groupBox2.Controls.Add(this.label16);
            this.groupBox2.Controls.Add(this.lbl_cardtype);
            this.groupBox2.Controls.Add(this.lbl_trk3);
            this.groupBox2.Controls.Add(this.lbl_trk2);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.lbl_trk1);
            this.groupBox2.ForeColor = System.Drawing.Color.White;
            this.groupBox2.Location = new System.Drawing.Point(12, 207);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(856, 196);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Local Transaction Card Data";
            this.toolTip1.SetToolTip(this.groupBox2, "Card Transaction Data used locally");
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(6, 176);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(26, 13);
            this.label15.TabIndex = 45;
            this.label15.Text = "MP:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(5, 160);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(56, 13);
            this.label14.TabIndex = 44;
            this.label14.Text = "MSRKSN:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 141);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(51, 13);
            this.label6.TabIndex = 43;
            this.label6.Text = "EncTrk3:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 120);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(51, 13);
            this.label5.TabIndex = 42;
            this.label5.Text = "EncTrk2:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(51, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "EncTrk1:";
            // 
            // lbl_mp1
            // 
            this.lbl_mp1.AutoSize = true;
            this.lbl_mp1.Location = new System.Drawing.Point(63, 176);
            this.lbl_mp1.Name = "lbl_mp1";
            this.lbl_mp1.Size = new System.Drawing.Size(16, 13);
            this.lbl_mp1.TabIndex = 40;
            this.lbl_mp1.Text = "---";
            // 
            // lbl_msrksn
            // 
            this.lbl_msrksn.AutoSize = true;
            this.lbl_msrksn.Location = new System.Drawing.Point(63, 160);
            this.lbl_msrksn.Name = "lbl_msrksn";
            this.lbl_msrksn.Size = new System.Drawing.Size(16, 13);
            this.lbl_msrksn.TabIndex = 39;
            this.lbl_msrksn.Text = "---";
            // 
            // lbl_etrk2
            // 
            this.lbl_etrk2.AutoSize = true;
            this.lbl_etrk2.Location = new System.Drawing.Point(63, 120);
            this.lbl_etrk2.Name = "lbl_etrk2";
            this.lbl_etrk2.Size = new System.Drawing.Size(16, 13);
            this.lbl_etrk2.TabIndex = 38;
            this.lbl_etrk2.Text = "---";
            // 
            // lbl_etrk1
            // 
            this.lbl_etrk1.AutoSize = true;
            this.lbl_etrk1.Location = new System.Drawing.Point(63, 103);
            this.lbl_etrk1.Name = "lbl_etrk1";
            this.lbl_etrk1.Size = new System.Drawing.Size(16, 13);
            this.lbl_etrk1.TabIndex = 37;
            this.lbl_etrk1.Text = "---";
            // 
            // lbl_etrk3
            // 
            this.lbl_etrk3.AutoSize = true;
            this.lbl_etrk3.Location = new System.Drawing.Point(63, 141);
            this.lbl_etrk3.Name = "lbl_etrk3";
            this.lbl_etrk3.Size = new System.Drawing.Size(16, 13);
            this.lbl_etrk3.TabIndex = 36;
            this.lbl_etrk3.Text = "---";
            // 
            // btnReconnect
            // 
            this.btnReconnect.Enabled = false;
            this.btnReconnect.ForeColor = System.Drawing.Color.Black;
            this.btnReconnect.Location = new System.Drawing.Point(768, 17);
            this.btnReconnect.Name = "btnReconnect";
            this.btnReconnect.Size = new System.Drawing.Size(75, 40);
            this.btnReconnect.TabIndex = 35;
            this.btnReconnect.Text = "Disconnect/Reconnect";
            this.btnReconnect.UseVisualStyleBackColor = true;
            this.btnReconnect.Visible = false;
            this.btnReconnect.Click += new System.EventHandler(this.btnReconnect_Click);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(9, 25);
            this.label16.Margin = new System.Windows.Forms.Padding(3);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(41, 13);
            this.label16.TabIndex = 22;
            this.label16.Text = "CType:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.label16, "Card Type");
            // 
            // lbl_cardtype
            // 
            this.lbl_cardtype.AutoSize = true;
            this.lbl_cardtype.Location = new System.Drawing.Point(63, 25);
            this.lbl_cardtype.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_cardtype.Name = "lbl_cardtype";
            this.lbl_cardtype.Size = new System.Drawing.Size(16, 13);
            this.lbl_cardtype.TabIndex = 21;
            this.lbl_cardtype.Text = "---";
            this.lbl_cardtype.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.lbl_cardtype, "Card Type");
            // 
            // lbl_trk3
            // 
            this.lbl_trk3.AutoSize = true;
            this.lbl_trk3.ForeColor = System.Drawing.Color.White;
            this.lbl_trk3.Location = new System.Drawing.Point(63, 82);
            this.lbl_trk3.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_trk3.Name = "lbl_trk3";
            this.lbl_trk3.Size = new System.Drawing.Size(16, 13);
            this.lbl_trk3.TabIndex = 19;
            this.lbl_trk3.Text = "---";
            this.lbl_trk3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.lbl_trk3, "MSR Track data (masked for financial cards)");
            // 
            // lbl_trk2
            // 
            this.lbl_trk2.AutoSize = true;
            this.lbl_trk2.ForeColor = System.Drawing.Color.White;
            this.lbl_trk2.Location = new System.Drawing.Point(63, 63);
            this.lbl_trk2.Name = "lbl_trk2";
            this.lbl_trk2.Size = new System.Drawing.Size(16, 13);
            this.lbl_trk2.TabIndex = 18;
            this.lbl_trk2.Text = "---";
            this.lbl_trk2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.lbl_trk2, "MSR Track data (masked for financial cards)");
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 82);
            this.label9.Margin = new System.Windows.Forms.Padding(3);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(44, 13);
            this.label9.TabIndex = 17;
            this.label9.Text = "Track3:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.label9, "MSR Track data (masked for financial cards)");
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 63);
            this.label10.Margin = new System.Windows.Forms.Padding(3);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(44, 13);
            this.label10.TabIndex = 16;
            this.label10.Text = "Track2:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.label10, "MSR Track data (masked for financial cards)");
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 44);
            this.label11.Margin = new System.Windows.Forms.Padding(3);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(44, 13);
            this.label11.TabIndex = 15;
            this.label11.Text = "Track1:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.label11, "MSR Track data (masked for financial cards)");
            // 
            // lbl_trk1
            // 
            this.lbl_trk1.AutoSize = true;
            this.lbl_trk1.ForeColor = System.Drawing.Color.White;
            this.lbl_trk1.Location = new System.Drawing.Point(63, 44);
            this.lbl_trk1.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_trk1.Name = "lbl_trk1";
            this.lbl_trk1.Size = new System.Drawing.Size(16, 13);
            this.lbl_trk1.TabIndex = 14;
            this.lbl_trk1.Text = "---";
            this.lbl_trk1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.lbl_trk1, "MSR Track data (masked for financial cards)");
            // 
            // b_clear
            // 
            this.b_clear.ForeColor = System.Drawing.Color.Black;
            this.b_clear.Location = new System.Drawing.Point(102, 72);
            this.b_clear.Name = "b_clear";
            this.b_clear.Size = new System.Drawing.Size(75, 23);
            this.b_clear.TabIndex = 20;
            this.b_clear.Text = "Clear";
            this.toolTip1.SetToolTip(this.b_clear, "Clear all data on this form");
            this.b_clear.UseVisualStyleBackColor = true;
            this.b_clear.Click += new System.EventHandler(this.b_clear_Click);
            // 
            // lbl_epb
            // 
            this.lbl_epb.AutoSize = true;
            this.lbl_epb.ForeColor = System.Drawing.Color.White;
            this.lbl_epb.Location = new System.Drawing.Point(237, 21);
            this.lbl_epb.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_epb.Name = "lbl_epb";
            this.lbl_epb.Size = new System.Drawing.Size(16, 13);
            this.lbl_epb.TabIndex = 18;
            this.lbl_epb.Text = "---";
            this.lbl_epb.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.lbl_epb, "Encrypted PIN Block");
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(200, 21);
            this.label12.Margin = new System.Windows.Forms.Padding(3);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(31, 13);
            this.label12.TabIndex = 17;
            this.label12.Text = "EPB:";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.label12, "Encrypted PIN Block");
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(17, 21);
            this.label13.Margin = new System.Windows.Forms.Padding(3);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(32, 13);
            this.label13.TabIndex = 16;
            this.label13.Text = "KSN:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.label13, "Encryption Key Serial Number for PIN");
            // 
            // lbl_ksn
            // 
            this.lbl_ksn.AutoSize = true;
            this.lbl_ksn.ForeColor = System.Drawing.Color.White;
            this.lbl_ksn.Location = new System.Drawing.Point(55, 21);
            this.lbl_ksn.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_ksn.Name = "lbl_ksn";
            this.lbl_ksn.Size = new System.Drawing.Size(16, 13);
            this.lbl_ksn.TabIndex = 15;
            this.lbl_ksn.Text = "---";
            this.lbl_ksn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.lbl_ksn, "Encryption Key Serial Number for PIN");
            // 
            // rb_normal
            // 
            this.rb_normal.AutoSize = true;
            this.rb_normal.Checked = true;
            this.rb_normal.ForeColor = System.Drawing.Color.White;
            this.rb_normal.Location = new System.Drawing.Point(12, 24);
            this.rb_normal.Name = "rb_normal";
            this.rb_normal.Size = new System.Drawing.Size(58, 17);
            this.rb_normal.TabIndex = 19;
            this.rb_normal.TabStop = true;
            this.rb_normal.Text = "Normal";
            this.rb_normal.UseVisualStyleBackColor = true;
            // 
            // rb_retry
            // 
            this.rb_retry.AutoSize = true;
            this.rb_retry.ForeColor = System.Drawing.Color.White;
            this.rb_retry.Location = new System.Drawing.Point(12, 47);
            this.rb_retry.Name = "rb_retry";
            this.rb_retry.Size = new System.Drawing.Size(68, 17);
            this.rb_retry.TabIndex = 20;
            this.rb_retry.Text = "One retry";
            this.toolTip1.SetToolTip(this.rb_retry, "Wrong PIN, retry, ok");
            this.rb_retry.UseVisualStyleBackColor = true;
            // 
            // rb_invalid
            // 
            this.rb_invalid.AutoSize = true;
            this.rb_invalid.ForeColor = System.Drawing.Color.White;
            this.rb_invalid.Location = new System.Drawing.Point(12, 70);
            this.rb_invalid.Name = "rb_invalid";
            this.rb_invalid.Size = new System.Drawing.Size(77, 17);
            this.rb_invalid.TabIndex = 21;
            this.rb_invalid.Text = "Invalid PIN";
            this.toolTip1.SetToolTip(this.rb_invalid, "Wrong PIN, 3 tries, Invalid PIN");
            this.rb_invalid.UseVisualStyleBackColor = true;
            // 
            // gb_pinblock
            // 
            this.gb_pinblock.BackColor = System.Drawing.Color.SlateGray;
            this.gb_pinblock.Controls.Add(this.label12);
            this.gb_pinblock.Controls.Add(this.lbl_ksn);
            this.gb_pinblock.Controls.Add(this.label13);
            this.gb_pinblock.Controls.Add(this.lbl_epb);
            this.gb_pinblock.ForeColor = System.Drawing.Color.White;
            this.gb_pinblock.Location = new System.Drawing.Point(12, 153);
            this.gb_pinblock.Name = "gb_pinblock";
            this.gb_pinblock.Size = new System.Drawing.Size(386, 46);
            this.gb_pinblock.TabIndex = 23;
            this.gb_pinblock.TabStop = false;
            this.gb_pinblock.Text = "Transaction Pin Block";
            // 
            // rb_bank
            // 
            this.rb_bank.AutoSize = true;
            this.rb_bank.Checked = true;
            this.rb_bank.Location = new System.Drawing.Point(15, 19);
            this.rb_bank.Name = "rb_bank";
            this.rb_bank.Size = new System.Drawing.Size(50, 17);
            this.rb_bank.TabIndex = 26;
            this.rb_bank.TabStop = true;
            this.rb_bank.Text = "Bank";
            this.toolTip1.SetToolTip(this.rb_bank, "Identify - swipe card and enter pin");
            this.rb_bank.UseVisualStyleBackColor = true;
            // 
            // rb_retail
            // 
            this.rb_retail.AutoSize = true;
            this.rb_retail.Location = new System.Drawing.Point(115, 19);
            this.rb_retail.Name = "rb_retail";
            this.rb_retail.Size = new System.Drawing.Size(52, 17);
            this.rb_retail.TabIndex = 27;
            this.rb_retail.Text = "Retail";
            this.toolTip1.SetToolTip(this.rb_retail, "Transaction - credit/debit, amount ok, enter pin");
            this.rb_retail.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.b_manual);
            this.groupBox5.Controls.Add(this.rb_declined);
            this.groupBox5.Controls.Add(this.label26);
            this.groupBox5.Controls.Add(this.label30);
            this.groupBox5.Controls.Add(this.b_clear);
            this.groupBox5.Controls.Add(this.b_stop);
            this.groupBox5.Controls.Add(this.rb_invalid);
            this.groupBox5.Controls.Add(this.b_start);
            this.groupBox5.Controls.Add(this.rb_retry);
            this.groupBox5.Controls.Add(this.rb_normal);
            this.groupBox5.ForeColor = System.Drawing.Color.White;
            this.groupBox5.Location = new System.Drawing.Point(678, 67);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(190, 132);
            this.groupBox5.TabIndex = 28;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Transaction Simulation";
            // 
            // b_manual
            // 
            this.b_manual.ForeColor = System.Drawing.Color.Black;
            this.b_manual.Location = new System.Drawing.Point(102, 99);
            this.b_manual.Name = "b_manual";
            this.b_manual.Size = new System.Drawing.Size(75, 23);
            this.b_manual.TabIndex = 23;
            this.b_manual.Text = "Manual";
            this.toolTip1.SetToolTip(this.b_manual, "Request Manual Card Entry");
            this.b_manual.UseVisualStyleBackColor = true;
            this.b_manual.Click += new System.EventHandler(this.b_manual_Click);
            // 
            // rb_declined
            // 
            this.rb_declined.AutoSize = true;
            this.rb_declined.Location = new System.Drawing.Point(12, 94);
            this.rb_declined.Name = "rb_declined";
            this.rb_declined.Size = new System.Drawing.Size(67, 17);
            this.rb_declined.TabIndex = 22;
            this.rb_declined.TabStop = true;
            this.rb_declined.Text = "Declined";
            this.toolTip1.SetToolTip(this.rb_declined, "Retail transaction - Card declined");
            this.rb_declined.UseVisualStyleBackColor = true;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.ForeColor = System.Drawing.Color.White;
            this.label26.Location = new System.Drawing.Point(40, 41);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(0, 13);
            this.label26.TabIndex = 12;
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.ForeColor = System.Drawing.Color.White;
            this.label30.Location = new System.Drawing.Point(40, 24);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(0, 13);
            this.label30.TabIndex = 8;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rb_bank);
            this.groupBox3.Controls.Add(this.rb_retail);
            this.groupBox3.ForeColor = System.Drawing.Color.White;
            this.groupBox3.Location = new System.Drawing.Point(678, 9);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(190, 52);
            this.groupBox3.TabIndex = 29;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Simulation Type";
            // 
            // gb_sig
            // 
            this.gb_sig.BackColor = System.Drawing.Color.SlateGray;
            this.gb_sig.Controls.Add(this.sigpanel);
            this.gb_sig.Controls.Add(this.b_sigcap);
            this.gb_sig.ForeColor = System.Drawing.Color.White;
            this.gb_sig.Location = new System.Drawing.Point(404, 9);
            this.gb_sig.Name = "gb_sig";
            this.gb_sig.Size = new System.Drawing.Size(268, 190);
            this.gb_sig.TabIndex = 30;
            this.gb_sig.TabStop = false;
            this.gb_sig.Text = "Signature";
            // 
            // sigpanel
            // 
            this.sigpanel.Location = new System.Drawing.Point(6, 21);
            this.sigpanel.Name = "sigpanel";
            this.sigpanel.Size = new System.Drawing.Size(256, 128);
            this.sigpanel.TabIndex = 1;
            this.sigpanel.Paint += new System.Windows.Forms.PaintEventHandler(this.sigpanel_Paint);
            // 
            // b_sigcap
            // 
            this.b_sigcap.ForeColor = System.Drawing.Color.Black;
            this.b_sigcap.Location = new System.Drawing.Point(187, 160);
            this.b_sigcap.Name = "b_sigcap";
            this.b_sigcap.Size = new System.Drawing.Size(75, 23);
            this.b_sigcap.TabIndex = 0;
            this.b_sigcap.Text = "Capture";
            this.toolTip1.SetToolTip(this.b_sigcap, "Request Signature");
            this.b_sigcap.UseVisualStyleBackColor = true;
            this.b_sigcap.Click += new System.EventHandler(this.b_sigcap_Click);
            // 
            // IPADSim1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.SlateGray;
            this.ClientSize = new System.Drawing.Size(880, 428);
            this.Controls.Add(this.gb_sig);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.gb_pinblock);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.gb_devinfo);
            this.Controls.Add(this.gb_usbinfo);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "IPADSim1";
            this.Text = "IPADV4 TranSim";
            this.Load += new System.EventHandler(this.iPadSim1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.iPadSim1_FormClosed);
            this.gb_usbinfo.ResumeLayout(false);
            this.gb_usbinfo.PerformLayout();
            this.gb_devinfo.ResumeLayout(false);
            this.gb_devinfo.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.gb_pinblock.ResumeLayout(false);
            this.gb_pinblock.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.gb_sig.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        // for tracking state of simulation
        private enum SimState
        {
            /// <summary>
            /// Set after a retail swipe while the pad waits for the credit/debit key;
            /// pp_GetKeyCompleteEvent tests for it.
            /// </summary>
            SelectCreditDebit,
            ConfirmAmount,
            /// <summary>
            /// The next display completion shows Approved, or Declined if rb_declined is checked.
            /// </summary>
            DisplayTransResult,
            /// <summary>
            /// The next display completion shows the thank-you message.
            /// </summary>
            DisplayThankYou,
            /// <summary>
            /// Matches neither branch in pp_DisplayCompleteEvent, so the no-PIN-key message's
            /// completion falls through to SimDone.
            /// </summary>
            DisplayHandsOff,
            ManualEntry,
            /// <summary>
            /// Any display completion in this state ends the session through SimDone; set before
            /// every final message.
            /// </summary>
            SimComplete
        }
        /// <summary>
        /// The step of the running simulation. Display and key completions branch on it, so it must
        /// be set before the request whose completion should read it.
        /// </summary>
        private SimState sState;

        /// <summary>
        /// Counts PIN completions in retry and invalid modes, reset to 0 by each Start.
        /// Post-increment means the test sees the old value: in invalid mode counts 0, 1 and 2
        /// re-request the PIN and the fourth completion shows the invalid-PIN message.
        /// </summary>
        private byte retry_cnt;

        private byte[] sigbuf = new byte[2000];

        /// <summary>
        /// Null whenever no device is connected; the Start, Capture and Manual handlers return
        /// early in that case.
        /// </summary>
        IPAD pp = null;
        DeviceMonitor devmon = null;
        DeviceManager dv = null;
        /// <summary>
        /// The card from the last successful swipe, stored in pp_GetMSRCompleteEvent.
        /// </summary>
        CardData cd;
        /// <summary>
        /// Byte copy of DeviceSts from the most recent state-change event.
        /// </summary>
        byte CurrentDeviceStatus;

        string[] devstates = { "Idle",
            "Session", 
            "Wait for Card",
            "Wait for PIN",
            "Wait for Selection",
            "Displaying Msg",
            "Capturing Signature"
        };

        string[] cardtypes = { "Other",
            "Financial",
            "AAMVA",
            "Unknown"
        };

        string[] card = new string[8];

        public IPADSim1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The bitmap is created first so that painting and signature drawing always have a target.
        /// ClearForm blanks the placeholder text before a possible connect fills in device info.
        /// </summary>
        private void iPadSim1_Load(object sender, System.EventArgs e)
        {
            sigarea = new Bitmap(sigpanel.ClientRectangle.Width, sigpanel.ClientRectangle.Height);
            ClearForm();
            dv = new DeviceManager();

            // get devices
            String path;
            path = dv.FindIPAD();
            if (path != null)
            {
                DeviceConnect(path);
            }

            // set up device connect/disconnect detection
            devmon = new DeviceMonitor();
            // Attach and remove notices are registered against the form's window handle, which
            // exists by the time Load runs.
            devmon.RegisterForEvents(this.Handle);
            devmon.DeviceAttachedEvent += new DeviceAttachedEventHandler(this.devmon_DeviceAttachedEvent);
            devmon.DeviceRemovedEvent += new DeviceRemovedEventHandler(this.devmon_DeviceRemovedEvent);
        }

        private void iPadSim1_FormClosed(object sender, FormClosedEventArgs e)
        {
            sigarea.Dispose();
        }

        /// <summary>
        /// Monitor events can arrive on another thread, so the handler re-invokes itself on the UI
        /// thread and returns. Only a removal whose path equals the connected device's path drops
        /// pp.
        /// </summary>
        private void devmon_DeviceRemovedEvent(object sender, DeviceMonitorEventArgs e)
        {
            if (this.InvokeRequired)
            {
                DeviceRemovedEventHandler drev = new DeviceRemovedEventHandler(this.devmon_DeviceRemovedEvent);
                object[] args = { sender, e };
                this.Invoke(drev, args);
                return;
            }
            
            if (pp != null)
            {
                if (pp.DevicePath == e.device)
                {
                    pp.Dispose();
                    pp = null;
                    ClearForm();
                }
            }
            if (pp != null)
                return;         // another device was removed: the pad is still connected
            // With no device, Start and Cancel are disabled until a device is found again.
            b_stop.Enabled = false;
            b_start.Enabled = false;

            String path;
            // Looks for any other pad that is still attached and connects it if one is present.
            path = dv.FindIPAD();
            if (path != null)
            {
                DeviceConnect(path);
            }
        }

        /// <summary>
        /// Connects only when no device is held, so a second pad attached during use is ignored.
        /// </summary>
        private void devmon_DeviceAttachedEvent(object sender, DeviceMonitorEventArgs e)
        {
            if (this.InvokeRequired)
            {
                DeviceAttachedEventHandler datt = new DeviceAttachedEventHandler(this.devmon_DeviceAttachedEvent);
                object[] args = { sender, e };
                this.Invoke(datt, args);
                return;
            }
            
            if (pp == null)
            {
                DeviceConnect(e.device);
            }
        }

        /// <summary>
        /// Copies USB descriptor and firmware strings; requires pp to be connected.
        /// </summary>
        private void DisplayDevInfo()
        {
            lbl_mfg.Text = pp.Mfg;
            lbl_prod.Text = pp.Product;
            lbl_serial.Text = pp.Serial;
            lbl_fwversion.Text = pp.FWVersion;
            lbl_build.Text = pp.FWBuild;
        }

        /// <summary>
        /// All six completion handlers are subscribed before Connect, so the form hears events from
        /// the start. If Connect or any later step throws, pp is set back to null and the form
        /// stays disconnected. The signature group is shown only when the product string contains
        /// "100SC".
        /// </summary>
        private void DeviceConnect(String path)
        {
            if (path != null)
            {
                pp = new IPAD();
                pp.CardRequestCompleteEvent += new CardRequestCompleteEventHandler(this.pp_GetMSRCompleteEvent);
                pp.PINRequestCompleteEvent += new PINRequestCompleteEventHandler(this.pp_GetPINCompleteEvent);
                pp.GetKeyCompleteEvent += new GetKeyCompleteEventHandler(this.pp_GetKeyCompleteEvent);
                pp.DisplayCompleteEvent += new DisplayCompleteEventHandler(this.pp_DisplayCompleteEvent);
                pp.StateChangedEvent += new DeviceStateChangedEventHandler(this.pp_StateChangedEvent);
                pp.SignatureCaptureCompleteEvent += new SignatureCaptureEventHandler(this.pp_SignatureCaptureCompleteEvent);
                try
                {
                    // open a connection to the IPAD
                    pp.Connect(path);
                    DisplayDevInfo();
                    if (pp.Product.Contains("100SC"))
                    {
                        gb_sig.Visible = true;
                    }
                    else
                    {
                        gb_sig.Visible = false;
                    }
                    b_stop.Enabled = false;
                    b_start.Enabled = true;

                    // force a state changed event
                    pp.GetStatus();                    
                    // Also re-enables Capture and Manual, which a signature or manual run may have
                    // disabled.
                    EnableButtons();
                }
                catch
                {
                    pp = null;
                }
            }
        }

        /// <summary>
        /// Advances the message chain. For example, a retail run with a good PIN sets
        /// DisplayTransResult and shows Processing. When that display completes, the state becomes
        /// SimComplete and Approved or Declined is shown. When that one completes, the SimComplete
        /// state falls into SimDone.
        /// </summary>
        private void pp_DisplayCompleteEvent(object sender, DisplayCompleteEventArgs e)
        {
            if (this.InvokeRequired)
            {
                DisplayCompleteEventHandler devent = new DisplayCompleteEventHandler(this.pp_DisplayCompleteEvent);
                object[] args = { sender, e };
                this.Invoke(devent, args);
                return;
            }
            try
            {
                // The state is moved to SimComplete before the display call, so this message's own
                // completion ends the session.
                if (sState == SimState.DisplayThankYou)
                {
                    sState = SimState.SimComplete;
                    // display the thank you message
                    pp.Display(5, DisplayMsg.MSG_THANKYOU);
                }
                else if (sState == SimState.DisplayTransResult)
                {
                    sState = SimState.SimComplete;
                    // display the transaction result
                    if (rb_declined.Checked)
                    {
                        pp.Display(5, DisplayMsg.MSG_DECLINED);
                    }
                    else
                    {
                        pp.Display(5, DisplayMsg.MSG_APPROVED);
                    }
                }
                else
                {
                    SimDone();
                }
            }
            catch (Exception f)
            {
                // Any exception, not only IPADException, is shown, and the chain stops at that
                // point.
                MessageBox.Show(f.Message);
            }
        }

        /// <summary>
        /// Reflects device and session status bits in the labels. If the session status has bit
        /// 0x80 set (listed as "PWR" below), the running simulation is ended first. Each state test
        /// is independent; a state not listed keeps the previous text.
        /// </summary>
        private void pp_StateChangedEvent(object sender, DeviceStateChangeEventArgs e)
        {
            if (this.InvokeRequired)
            {
                DeviceStateChangedEventHandler devent = new DeviceStateChangedEventHandler(this.pp_StateChangedEvent);
                object[] args = { sender, e };
                this.Invoke(devent, args);
                return;
            }

            if ((e.SessionSts & 0x80) != 0)
            {
                SimDone();
            }
            
            CurrentDeviceStatus = (byte)e.DeviceSts;
            if (e.NewState == DeviceState.DEV_STATE_IDLE)
            {
                lbl_devstate.Text = "Idle";
            }
            if (e.NewState == DeviceState.DEV_STATE_WAIT_FOR_CARD)
            {
                lbl_devstate.Text = "WaitForCard";
            }
            if (e.NewState == DeviceState.DEV_STATE_WAIT_FOR_PIN)
            {
                lbl_devstate.Text = "WaitForPIN";
            }
            if (e.NewState == DeviceState.DEV_STATE_WAIT_FOR_SELECTION)
            {
                lbl_devstate.Text = "WaitForSelection";
            }
            if (e.NewState == DeviceState.DEV_STATE_DISPLAYING_MSG)
            {
                lbl_devstate.Text = "DisplayingMsg";
            }
            if (e.NewState == DeviceState.DEV_STATE_SESSION)
            {
                lbl_devstate.Text = "Session";
            }
            if (e.NewState == DeviceState.DEV_STATE_MANUALENTRY)
            {
                lbl_devstate.Text = "ManualEntry";
            }
            // Bit 0x40 chooses the authentication text; bit 0x10 chooses the tamper text.
            if ((e.DeviceSts & 0x40) != 0)
            {
                // status not authentic
                lbl_notauth.Text = "Not Authenticated";
            }
            else
            {
                lbl_notauth.Text = "Authenticated";
            }
            if ((e.DeviceSts & 0x10) != 0)
            {
                // tampered
                lbl_error.Text = "Device Tamper";
            }
            else
            {
                lbl_error.Text = "";
            }
            string[] pks = { "", "No PIN key", "PIN Keys Exhausted", "PIN Loader Unbound" };
            // The low two bits index the PIN key texts. For DeviceSts 0x06, pkv is 2, which gives
            // "PIN Keys Exhausted". A two-bit field is always 0 to 3, so the index stays inside
            // the four-entry array.
            int pkv = e.DeviceSts & 0x03;
            lbl_nopinkey.Text = pks[pkv];

            string[] msk = { "", "No MSR key", "MSR Keys Exhausted", "MSR Loader Unbound" };
            // Bits 2 and 3 are shifted down to index the MSR key texts. For 0x06, (0x06 & 0x0C) >>
            // 2 is 1, which gives "No MSR key".
            int mkv = (e.DeviceSts & 0x0C) >> 2;
            lbl_nomsrkey.Text = msk[mkv];

            
            // Rebuilt on every event by appending a tag for each set flag in a fixed order. For
            // SessionSts 0x05 the text is "Amount, PAN".
            lbl_sessionState.Text = "";
            if ((e.SessionSts & 0x80) != 0)
            {
                lbl_sessionState.Text += "PWR, ";
            }
            if ((e.SessionSts & 0x01) != 0)
            {
                lbl_sessionState.Text += "Amount, ";
            }
            if ((e.SessionSts & 0x02) != 0)
            {
                lbl_sessionState.Text += "ExtPAN, ";
            }
            if ((e.SessionSts & 0x08) != 0)
            {
                lbl_sessionState.Text += "CardData,";
            }
            if ((e.SessionSts & 0x04) != 0)
            {
                lbl_sessionState.Text += "PAN";
            }
        }

        /// <summary>
        /// In SelectCreditDebit, F1 moves to amount confirmation and any other key requests a PIN
        /// while the state stays unchanged. In any other state, F2 shows Processing with
        /// DisplayThankYou pending, and any other key cancels. A cancelled status also cancels; any
        /// other status ends the run.
        /// </summary>
        private void pp_GetKeyCompleteEvent(object sender, GetKeyCompleteEventArgs e)
        {
            if (this.InvokeRequired)
            {
                GetKeyCompleteEventHandler devent = new GetKeyCompleteEventHandler(this.pp_GetKeyCompleteEvent);
                object[] args = { sender, e };
                this.Invoke(devent, args);
                return;
            }

            if (e.OpStatus == IPADStatus.STATUS_OK)
            {
                if (sState == SimState.SelectCreditDebit)
                {
                    if (e.key == FunctionKey.F1)
                    {
                        sState = SimState.ConfirmAmount;
                        // The amount answer arrives through this same handler, now in the
                        // ConfirmAmount state.
                        pp.GetResponse(25, ResponseMsg.MSG_AMOUNTOK, KeyMask.CANCEL_OK, Buzzer.NONE);
                    }
                    else
                    {
                        pp.RequestPIN(60, PinMsg.PIN_ENTRY_AMOUNT, 4, 8, Buzzer.ONE_SHORT, 0x00);
                    }
                }
                else
                {
                    if (e.key == FunctionKey.F2)
                    {
                        sState = SimState.DisplayThankYou;
                        pp.Display(5, DisplayMsg.MSG_PROCESSING);
                    }
                    // cancelled
                    else
                    {
                        Cancelled();
                    }
                }
            }
            else if (e.OpStatus == IPADStatus.STATUS_CANCELLED)
            {
                Cancelled();
            }
            else
            {
                SimDone();
            }
        }

        /// <summary>
        /// On success the KSN and encrypted PIN block are shown in hex before the outcome mode is
        /// applied. Bank and retail differ only in the Normal or Declined path. Bank shows
        /// thank-you while sState is still SimComplete from Start, so that display ends the run.
        /// Retail goes through Processing to Approved or Declined.
        /// </summary>
        private void pp_GetPINCompleteEvent(object sender, PINRequestCompleteEventArgs e)
        {
            if (this.InvokeRequired)
            {
                PINRequestCompleteEventHandler devent = new PINRequestCompleteEventHandler(this.pp_GetPINCompleteEvent);
                object[] args = { sender, e };
                this.Invoke(devent, args);
                return;
            }

            if (e.OpStatus == IPADStatus.STATUS_OK)
            {
                // fill PIN block fields on the form
                lbl_ksn.Text = MakeHex(e.KSN);
                lbl_epb.Text = MakeHex(e.EPB);
                // Bank mode, 
                // first try fail will ask for retry
                if (rb_bank.Checked)
                {
                    if (rb_retry.Checked)
                    {
                        // Old value 0 asks once more; the next completion sees 1 and finishes with
                        // thank-you.
                        if (retry_cnt++ == 0)
                        {
                            pp.RequestPIN(25, PinMsg.PIN_ENTRY_RETRY, 4, 16, Buzzer.TWO_LONGS, 0x00);
                        }
                        else
                        {
                            pp.Display(5, DisplayMsg.MSG_THANKYOU);
                        }
                    }
                    else if (rb_invalid.Checked)
                    {
                        // Old values 0, 1 and 2 re-request, which gives three retries after the
                        // first entry; a count of 3 ends with the invalid-PIN message.
                        if (retry_cnt++ < 3)
                        {
                            pp.RequestPIN(25, PinMsg.PIN_ENTRY_RETRY, 4, 12, Buzzer.TWO_LONGS, 0x00);
                        }
                        else
                        {
                            pp.Display(5, DisplayMsg.MSG_INVALID_PIN);
                        }
                    }
                    else
                    {
                        pp.Display(5, DisplayMsg.MSG_THANKYOU);
                    }
                }
                else
                // Credit/Debit transaction
                {
                    // first try fail , retry
                    if (rb_retry.Checked)
                    {
                        if (retry_cnt++ == 0)
                        {
                            pp.RequestPIN(25, PinMsg.PIN_ENTRY_RETRY, 4, 12, Buzzer.TWO_LONGS, 0x00);
                        }
                        else
                        {
                            pp.Display(5, DisplayMsg.MSG_THANKYOU);
                        }
                    }
                    // three tries, give up
                    else if (rb_invalid.Checked)
                    {
                        if (retry_cnt++ < 3)
                        {
                            pp.RequestPIN(25, PinMsg.PIN_ENTRY_RETRY, 4, 12, Buzzer.TWO_LONGS, 0x00);
                        }
                        else
                        {
                            pp.Display(5, DisplayMsg.MSG_INVALID_PIN);
                        }
                    }
                    // good pin, send transaction result
                    else
                    {
                        sState = SimState.DisplayTransResult;
                        pp.Display(5, DisplayMsg.MSG_PROCESSING);
                    }
                }
            }
            else if (e.OpStatus == IPADStatus.STATUS_CANCELLED)
            {
                Cancelled();
            }
            else if (e.OpStatus == IPADStatus.STATUS_NOPINKEY)
            {
                // The no-PIN-key message is shown, and its completion reaches SimDone because
                // DisplayHandsOff matches no display branch.
                sState = SimState.DisplayHandsOff;
                pp.Display(3, DisplayMsg.MSG_NOPINKEY);
            }
            else
            {
                SimDone();
            }
        }

        /// <summary>
        /// Clear track bytes are decoded as ASCII, encrypted tracks and the MP field are shown as
        /// Base64, and the KSN is shown as hex. Every array in the card must be non-null.
        /// </summary>
        private void DisplayCardData(CardData c)
        {
            System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();
            lbl_trk1.Text = ae.GetString(c.Track1, 0, c.Track1.Length);
            lbl_trk2.Text = ae.GetString(c.Track2, 0, c.Track2.Length);
            lbl_trk3.Text = ae.GetString(c.Track3, 0, c.Track3.Length);
            lbl_etrk1.Text = Convert.ToBase64String(c.EncTrack1);
            lbl_etrk2.Text = Convert.ToBase64String(c.EncTrack2);
            lbl_etrk3.Text = Convert.ToBase64String(c.EncTrack3);
            lbl_mp1.Text = Convert.ToBase64String(c.EncMP);
            lbl_msrksn.Text = MakeHex(c.KSN);
            lbl_cardtype.Text = c.CardType.ToString();
        }

        /// <summary>
        /// The idle layout: a run can be started, signature capture and manual entry are available,
        /// and Cancel is off.
        /// </summary>
        private void EnableButtons()
        {
            b_stop.Enabled = false;
            b_start.Enabled = true;
            b_sigcap.Enabled = true;
            b_manual.Enabled = true;
        }

        /// <summary>
        /// The busy layout used by signature capture and manual entry: only Cancel stays available.
        /// </summary>
        private void DisableButtons()
        {
            b_start.Enabled = false;
            b_sigcap.Enabled = false;
            b_stop.Enabled = true;
            b_manual.Enabled = false;
        }

        /// <summary>
        /// A good card is stored and shown. Then bank mode requests the PIN, and retail mode asks
        /// the credit/debit question with SelectCreditDebit set. A read that is not CARD_OK
        /// re-requests the swipe with the bad-swipe prompt, so the loop repeats until a good read,
        /// a cancel, or another status ends it.
        /// </summary>
        private void pp_GetMSRCompleteEvent(object sender, CardRequestCompleteEventArgs e)
        {            
            if (this.InvokeRequired)
            {
                CardRequestCompleteEventHandler devent = new CardRequestCompleteEventHandler(this.pp_GetMSRCompleteEvent);
                object[] args = { sender, e };
                this.Invoke(devent, args);
                return;
            }
            if (e.OpStatus == IPADStatus.STATUS_OK)
            {
                if (e.CardStatus == CardStatus.CARD_OK)
                {
                    cd = e.card;
                    DisplayCardData(cd);

                    if (rb_bank.Checked)
                    {
                        pp.RequestPIN(25, PinMsg.PIN_ENTRY, 4, 12, Buzzer.ONE_SHORT, 0x00);
                    }
                    else
                    {
                        sState = SimState.SelectCreditDebit;
                        pp.GetResponse(25, ResponseMsg.MSG_CREDITDEBIT, KeyMask.CANCEL_CREDIT_DEBIT, Buzzer.ONE_SHORT);
                    }
                }
                else
                {
                    pp.RequestCard(25, CardMsg.MSG_BAD_SWIPE, Buzzer.TWO_LONGS);
                }
            }
            else if (e.OpStatus == IPADStatus.STATUS_CANCELLED)
            {
                Cancelled();
            }
            else
            {
                SimDone();
            }
        }

        /// <summary>
        /// Clears the card fields and sets SimComplete before showing the cancel message, so that
        /// message's completion ends the session. Only IPADException is caught here.
        /// </summary>
        private void Cancelled()
        {
            try
            {
                ClearDataBlock();
                sState = SimState.SimComplete;
                pp.Display(5, DisplayMsg.MSG_CANCEL);
            }
            catch (IPADException fe)
            {
                MessageBox.Show(fe.ToString());
            }
        }

        /// <summary>
        /// Ends the device session and restores the idle button layout; called from every terminal
        /// branch.
        /// </summary>
        private void SimDone()
        {
            try
            {
                sState = SimState.SimComplete;
                pp.EndSession();
                b_stop.Enabled = false;
                b_start.Enabled = true;
                EnableButtons();
            }
            catch (IPADException fe)
            {
                MessageBox.Show(fe.ToString());
            }
        }

        /// <summary>
        /// Two uppercase hex digits per byte, so {0x0A, 0xFF} becomes "0AFF" and an empty array
        /// gives "".
        /// </summary>
        private string MakeHex(byte[] b)
        {
            int l = b.Length;
            StringBuilder s = new StringBuilder(l*2);
            for (int i = 0; i < l; i++)
            {
                s.Append(b[i].ToString("X2"));
            }
            return s.ToString();
        }

        /// <summary>
        /// Same format over len bytes from index start; start + len must not exceed the array
        /// length.
        /// </summary>
        private string MakeHex(byte[] b, int start, int len)
        {
            StringBuilder s = new StringBuilder(len * 2);
            for (int i = 0; i < len; i++)
            {
                s.Append(b[i + start].ToString("X2"));
            }
            return s.ToString();
        }

        // clears the card data
        private void ClearDataBlock()
        {
            lbl_error.Text = "";
            lbl_cardtype.Text = "";
            lbl_trk1.Text = "";
            lbl_trk2.Text = "";
            lbl_trk3.Text = "";
            lbl_epb.Text = "";
            lbl_ksn.Text = "";
            lbl_etrk1.Text = "";
            lbl_etrk2.Text = "";
            lbl_etrk3.Text = "";
            lbl_msrksn.Text = "";
            lbl_mp1.Text = "";
        }

        /// <summary>
        /// ClearDataBlock plus the USB and device-info labels; used at load and when the connected
        /// device is removed.
        /// </summary>
        private void ClearForm()
        {
            ClearDataBlock();
            lbl_mfg.Text = "";
            lbl_prod.Text = "";
            lbl_serial.Text = "";
            lbl_fwversion.Text = "";
            lbl_devstate.Text = "";
            lbl_nopinkey.Text = "";
            lbl_nomsrkey.Text = "";
            lbl_error.Text = "";
            lbl_build.Text = "";
        }

        // start transaction simulation
        private void b_start_Click(object sender, System.EventArgs e)
        {
            if (pp == null)
                return;         // not connected
            // Any earlier session is ended first with the state set to SimComplete. Retail sends
            // the amount before requesting the card; bank requests the card only. The first
            // completion of this run arrives in pp_GetMSRCompleteEvent.
            try
            {
                ClearDataBlock();
                sState = SimState.SimComplete;
                pp.EndSession();
                if (rb_bank.Checked)
                {
                    pp.RequestCard(25, CardMsg.MSG_SWIPE_CARD, Buzzer.ONE_SHORT);
                }
                else
                {
                    pp.SendAmount(AmountType.AMT_VISA, "1,234.89");
                    pp.RequestCard(25, CardMsg.MSG_SWIPECARD_INSERTCHIP, Buzzer.ONE_SHORT);
                }
                // Reset for each run, so retry counting starts from zero.
                retry_cnt = 0;
                b_start.Enabled = false;
                b_stop.Enabled = true;
            }
            catch (IPADException fe)
            {
                MessageBox.Show(fe.ToString());
            }
        }

        /// <summary>
        /// Cancel is enabled only after a run starts. Each completion handler sends a
        /// STATUS_CANCELLED result to Cancelled.
        /// </summary>
        private void b_stop_Click(object sender, System.EventArgs e)
        {
            try
            {
                pp.CancelOperation();
                ClearDataBlock();
            }
            catch (IPADException fe)
            {
                MessageBox.Show(fe.ToString());
            }
        }

        private void b_clear_Click(object sender, System.EventArgs e)
        {
            ClearDataBlock();
        }

        /// <summary>
        /// Drops the monitor and any device, searches again, and then re-registers a fresh monitor
        /// in the same way as Load.
        /// </summary>
        private void btnReconnect_Click(object sender, EventArgs e)
        {
            devmon.Dispose();

            if (pp != null)
            {
                pp.Dispose();
                pp = null;
            }

            String path;
            path = dv.FindIPAD();
            if (path != null)
            {
                DeviceConnect(path);
            }
            
            // set up device connect/disconnect detection
            devmon = new DeviceMonitor();
            devmon.RegisterForEvents(this.Handle);
            devmon.DeviceAttachedEvent += new DeviceAttachedEventHandler(this.devmon_DeviceAttachedEvent);
            devmon.DeviceRemovedEvent += new DeviceRemovedEventHandler(this.devmon_DeviceRemovedEvent);
        }

        /// <summary>
        /// The bitmap is blanked before the request. With sState at SimComplete, any display
        /// completion during the capture ends the run; the capture result itself is handled in
        /// pp_SignatureCaptureCompleteEvent.
        /// </summary>
        private void b_sigcap_Click(object sender, EventArgs e)
        {
            if (pp == null)
                return;         // not connected
            ClearSig();
            DisableButtons();
            sState = SimState.SimComplete;
            pp.RequestSig(50, Buzzer.ONE_SHORT);
        }

        /// <summary>
        /// Fills the bitmap with the form's background color and invalidates the panel so Paint
        /// redraws it.
        /// </summary>
        private void ClearSig()
        {
            if (sigarea != null)
            {
                Graphics g = Graphics.FromImage(sigarea);
                g.Clear(Color.SlateGray);
                g.Dispose();
                sigpanel.Invalidate();
            }
        }

        /// <summary>
        /// Writes the raw point stream to temp.cap in the working directory, replacing any earlier
        /// file. The first pair is written alone, then each later pair is written with its
        /// difference from the previous pair. Bytes {10,20,12,25} give "10, 20" and then "12, 25
        /// ---  2, 5". The subtraction is done on ints, so differences can be negative.
        /// </summary>
        private void WriteSigBlock(byte[] b)
        {
            TextWriter writer = new StreamWriter(".\\temp.cap");
            byte prevx = b[0];
            byte prevy = b[1];
            writer.WriteLine(prevx+ ", "+ prevy);
            for (int i = 2; i < b.Length; i += 2)
            {
                byte xx = b[i];
                byte yy = b[i+1];
                writer.WriteLine("{0}, {1}  ---  {2}, {3}",xx, yy, xx-prevx, yy-prevy);
                prevx = xx;
                prevy = yy;
            }
            
            writer.Close();
        }
        /// <summary>
        /// The buffer is read as x,y byte pairs. A line is drawn between consecutive points only
        /// when neither has Y equal to 255, so such a point splits the strokes. For
        /// (10,20),(12,25),(0,255),(30,40), only the first segment is drawn.
        /// </summary>
        private void DrawSig(byte[] b)
        {
            Graphics g = Graphics.FromImage(sigarea);
            g.Clear(Color.SlateGray);
            Pen p = new Pen(System.Drawing.Color.White, 1);
            Point startPoint = new Point(b[0], b[1]);
            for (int i = 2; i < b.Length; i += 2)
            {
                Point endpoint = new Point(b[i], b[i + 1]);
                if (endpoint.Y != 255 && startPoint.Y != 255)
                {
                    g.DrawLine(p, startPoint, endpoint);
                }

                startPoint = endpoint;
            }
            p.Dispose();
            g.Dispose();
            sigpanel.Invalidate();
        }

        /// <summary>
        /// The signature is drawn and logged only on success with a non-empty buffer; the run ends
        /// in every case.
        /// </summary>
        private void pp_SignatureCaptureCompleteEvent(object sender, SignatureCaptureCompleteEventArgs e)
        {
            if (this.InvokeRequired)
            {
                SignatureCaptureEventHandler devent = new SignatureCaptureEventHandler(this.pp_SignatureCaptureCompleteEvent);
                object[] args = { sender, e };
                this.Invoke(devent, args);
                return;
            }
            if (e.OpStatus == IPADStatus.STATUS_OK)
            {
                if (e.buffer.Length > 0)
                {
                    DrawSig(e.buffer);
                    WriteSigBlock(e.buffer);
                }
            }
            SimDone();
        }

        /// <summary>
        /// Copies the off-screen signature image onto the panel at its origin.
        /// </summary>
        private void sigpanel_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.DrawImage(sigarea, 0, 0);
            g.Dispose();
        }

        /// <summary>
        /// Marks the ManualEntry state and switches to the busy layout before asking the pad for
        /// manual card data.
        /// </summary>
        private void b_manual_Click(object sender, EventArgs e)
        {
            if (pp == null)
                return;         // not connected
            sState = SimState.ManualEntry;
            DisableButtons();
            pp.RequestManualCardData(30, Buzzer.ONE_SHORT);
        }
    }
}
