/*
 * A Windows Forms window that talks to a local OPC Data Access server: it polls three items on a
 * timer and writes two jog speed values. Connecting builds an OpcServer and a SyncIOGroup on it,
 * and then enables Timer1. Each Tick reads a tick counter and two positions through that group,
 * shows them, and pushes the rate from TextBox5 to the group. Disconnecting or closing the form
 * stops the timer before disposing the group and disconnecting the server. The set-speed buttons
 * parse their boxes and write through the same group. OpcSrv and srwGroup are the shared state,
 * and both are null while no connection is open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using OPC;
using OPCDA.NET;

namespace OPC_Blitz2008_1
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button _ConnectOPC;
        /// <summary>
        /// The setter unhooks ConnectOPC_Click from the old button before storing the new one and
        /// hooking it there. Reassigning the control therefore never leaves the handler on a stale
        /// button or attaches it twice.
        /// </summary>
        internal virtual System.Windows.Forms.Button ConnectOPC
        {
            get { return _ConnectOPC; }
            set
            {
                if (_ConnectOPC != null)
                    _ConnectOPC.Click -= ConnectOPC_Click;
                _ConnectOPC = value;
                if (_ConnectOPC != null)
                    _ConnectOPC.Click += ConnectOPC_Click;
            }
        }

        private System.Windows.Forms.Label _Label1;
        internal virtual System.Windows.Forms.Label Label1
        {
            get { return _Label1; }
            set
            {
                _Label1 = value;
            }
        }

        private System.Windows.Forms.Button _Disconnect;
        internal virtual System.Windows.Forms.Button Disconnect
        {
            get { return _Disconnect; }
            set
            {
                if (_Disconnect != null)
                    _Disconnect.Click -= Disconnect_Click;
                _Disconnect = value;
                if (_Disconnect != null)
                    _Disconnect.Click += Disconnect_Click;
            }
        }

        private System.Windows.Forms.Timer _Timer1;
        /// <summary>
        /// Same wiring as the buttons, but for Tick. Assigning Timer1 in InitializeComponent is
        /// what connects Timer1_Tick.
        /// </summary>
        internal virtual System.Windows.Forms.Timer Timer1
        {
            get { return _Timer1; }
            set
            {
                if (_Timer1 != null)
                    _Timer1.Tick -= Timer1_Tick;
                _Timer1 = value;
                if (_Timer1 != null)
                    _Timer1.Tick += Timer1_Tick;
            }
        }

        private System.Windows.Forms.TextBox _TextBox1;
        internal virtual System.Windows.Forms.TextBox TextBox1
        {
            get { return _TextBox1; }
            set
            {
                _TextBox1 = value;
            }
        }

        private System.Windows.Forms.TextBox _TextBox2;
        internal virtual System.Windows.Forms.TextBox TextBox2
        {
            get { return _TextBox2; }
            set
            {
                _TextBox2 = value;
            }
        }

        private System.Windows.Forms.TextBox _TextBox3;
        internal virtual System.Windows.Forms.TextBox TextBox3
        {
            get { return _TextBox3; }
            set
            {
                _TextBox3 = value;
            }
        }

        private System.Windows.Forms.Label _Label2;
        internal virtual System.Windows.Forms.Label Label2
        {
            get { return _Label2; }
            set
            {
                _Label2 = value;
            }
        }

        private System.Windows.Forms.Label _Label3;
        internal virtual System.Windows.Forms.Label Label3
        {
            get { return _Label3; }
            set
            {
                _Label3 = value;
            }
        }

        private System.Windows.Forms.TextBox _TextBox4;
        internal virtual System.Windows.Forms.TextBox TextBox4
        {
            get { return _TextBox4; }
            set
            {
                _TextBox4 = value;
            }
        }

        private System.Windows.Forms.Button _SetSpeed1;
        internal virtual System.Windows.Forms.Button SetSpeed1
        {
            get { return _SetSpeed1; }
            set
            {
                if (_SetSpeed1 != null)
                    _SetSpeed1.Click -= SetSpeed1_Click;
                _SetSpeed1 = value;
                if (_SetSpeed1 != null)
                    _SetSpeed1.Click += SetSpeed1_Click;
            }
        }

        private System.Windows.Forms.Button _SetSpeed2;
        internal virtual System.Windows.Forms.Button SetSpeed2
        {
            get { return _SetSpeed2; }
            set
            {
                if (_SetSpeed2 != null)
                    _SetSpeed2.Click -= SetSpeed2_Click;
                _SetSpeed2 = value;
                if (_SetSpeed2 != null)
                    _SetSpeed2.Click += SetSpeed2_Click;
            }
        }

        /// <summary>
        /// Holds a live connection only between a successful ConnectOPC_Click and the next
        /// Disconnect_Click or form close. It is null otherwise, and the teardown code tests for
        /// null before disconnecting.
        /// </summary>
        public OPCDA.NET.OpcServer OpcSrv;
        /// <summary>
        /// Every read and write goes through this group. The set-speed handlers treat null here as
        /// "not connected", so the teardown code must clear it.
        /// </summary>
        public OPCDA.NET.SyncIOGroup srwGroup;

        private System.Windows.Forms.TextBox _TextBox5;
        internal virtual System.Windows.Forms.TextBox TextBox5
        {
            get { return _TextBox5; }
            set
            {
                _TextBox5 = value;
            }
        }

        private System.Windows.Forms.Label _Label4;
        internal virtual System.Windows.Forms.Label Label4
        {
            get { return _Label4; }
            set
            {
                _Label4 = value;
            }
        }
        [STAThread()]
        public static void Main()
        {
            Application.Run(new Form1());
        }

        public Form1()
        {
            // Closing and Load are hooked here rather than in InitializeComponent, because the
            // designer code only wires the controls through their properties.
            Closing += Form1_Closing;
            Load += Form1_Load;
            OpcSrv = null;
            srwGroup = null;
            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((components != null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Each control is assigned through its property, which attaches its handlers. Timer1 gets
        /// a 20 ms interval but stays disabled until a connection succeeds.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.ConnectOPC = new System.Windows.Forms.Button();
            this.Label1 = new System.Windows.Forms.Label();
            this.Disconnect = new System.Windows.Forms.Button();
            this.Timer1 = new System.Windows.Forms.Timer(this.components);
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.TextBox2 = new System.Windows.Forms.TextBox();
            this.TextBox3 = new System.Windows.Forms.TextBox();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label3 = new System.Windows.Forms.Label();
            this.SetSpeed1 = new System.Windows.Forms.Button();
            this.SetSpeed2 = new System.Windows.Forms.Button();
            this.TextBox4 = new System.Windows.Forms.TextBox();
            this.TextBox5 = new System.Windows.Forms.TextBox();
            this.Label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ConnectOPC
            // 
            this.ConnectOPC.Location = new System.Drawing.Point(16, 16);
            this.ConnectOPC.Name = "ConnectOPC";
            this.ConnectOPC.Size = new System.Drawing.Size(120, 40);
            this.ConnectOPC.TabIndex = 0;
            this.ConnectOPC.Text = "Connect OPC Server";
            // 
            // Label1
            // 
            this.Label1.Font = new System.Drawing.Font("Arial Black", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label1.Location = new System.Drawing.Point(160, 24);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(432, 24);
            this.Label1.TabIndex = 1;
            this.Label1.Text = "Not Connected";
            // 
            // Disconnect
            // 
            this.Disconnect.Location = new System.Drawing.Point(496, 376);
            this.Disconnect.Name = "Disconnect";
            this.Disconnect.Size = new System.Drawing.Size(112, 32);
            this.Disconnect.TabIndex = 2;
            this.Disconnect.Text = "Disconnect";
            // 
            // Timer1
            // 
            this.Timer1.Interval = 20;
            // 
            // TextBox1
            // 
            this.TextBox1.Location = new System.Drawing.Point(264, 160);
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.Size = new System.Drawing.Size(224, 22);
            this.TextBox1.TabIndex = 3;
            this.TextBox1.Text = "0";
            // 
            // TextBox2
            // 
            this.TextBox2.Location = new System.Drawing.Point(264, 200);
            this.TextBox2.Name = "TextBox2";
            this.TextBox2.Size = new System.Drawing.Size(224, 22);
            this.TextBox2.TabIndex = 4;
            this.TextBox2.Text = "0";
            // 
            // TextBox3
            // 
            this.TextBox3.Location = new System.Drawing.Point(264, 240);
            this.TextBox3.Name = "TextBox3";
            this.TextBox3.Size = new System.Drawing.Size(224, 22);
            this.TextBox3.TabIndex = 5;
            this.TextBox3.Text = "360";
            // 
            // Label2
            // 
            this.Label2.Location = new System.Drawing.Point(144, 160);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(96, 24);
            this.Label2.TabIndex = 6;
            this.Label2.Text = "position1 (deg)";
            // 
            // Label3
            // 
            this.Label3.Location = new System.Drawing.Point(144, 200);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(96, 24);
            this.Label3.TabIndex = 7;
            this.Label3.Text = "position2 (deg)";
            // 
            // SetSpeed1
            // 
            this.SetSpeed1.Location = new System.Drawing.Point(96, 240);
            this.SetSpeed1.Name = "SetSpeed1";
            this.SetSpeed1.Size = new System.Drawing.Size(152, 24);
            this.SetSpeed1.TabIndex = 9;
            this.SetSpeed1.Text = "Set Jog_Speed1";
            // 
            // SetSpeed2
            // 
            this.SetSpeed2.Location = new System.Drawing.Point(96, 272);
            this.SetSpeed2.Name = "SetSpeed2";
            this.SetSpeed2.Size = new System.Drawing.Size(152, 24);
            this.SetSpeed2.TabIndex = 12;
            this.SetSpeed2.Text = "Set Jog_Speed2";
            // 
            // TextBox4
            // 
            this.TextBox4.Location = new System.Drawing.Point(264, 272);
            this.TextBox4.Name = "TextBox4";
            this.TextBox4.Size = new System.Drawing.Size(224, 22);
            this.TextBox4.TabIndex = 10;
            this.TextBox4.Text = "360";
            // 
            // TextBox5
            // 
            this.TextBox5.Location = new System.Drawing.Point(120, 72);
            this.TextBox5.Name = "TextBox5";
            this.TextBox5.Size = new System.Drawing.Size(40, 22);
            this.TextBox5.TabIndex = 13;
            this.TextBox5.Text = "100";
            // 
            // Label4
            // 
            this.Label4.Location = new System.Drawing.Point(16, 72);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(104, 24);
            this.Label4.TabIndex = 14;
            this.Label4.Text = "update rate (ms)";
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(632, 440);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.TextBox5);
            this.Controls.Add(this.SetSpeed2);
            this.Controls.Add(this.TextBox4);
            this.Controls.Add(this.SetSpeed1);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.TextBox3);
            this.Controls.Add(this.TextBox2);
            this.Controls.Add(this.TextBox1);
            this.Controls.Add(this.Disconnect);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.ConnectOPC);
            this.Name = "Form1";
            this.Text = "Ixbeza MP2300Siec OPC Demo";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The timer starts only after both the server and the group exist, so Tick reads through a
        /// group built for this connection. A connection already open is released first.
        /// </summary>
        private void ConnectOPC_Click(object sender, System.EventArgs e)
        {
            // Besides releasing the old connection, this sets Label1 to "Not Connected...". The
            // label keeps that text until the first Tick or an exception message replaces it.
            Disconnect_Click(sender, e);
            try
            {
                OpcSrv = new OPCDA.NET.OpcServer();
                string srwOPCServerName;
                srwOPCServerName = "OPC.OUT.PCOS.21";
                OpcSrv.Connect(srwOPCServerName);   //locahost discovery of OPC Server
                //Create an OPC group item
                srwGroup = new OPCDA.NET.SyncIOGroup(OpcSrv);
                Timer1.Enabled = true;
            }
            catch (Exception ex)
            {
                // On failure the timer stays off, and srwGroup is still null from the earlier
                // Disconnect_Click, so the set-speed buttons return at once.
                OpcSrv = null;
                Label1.Text = ex.Message;
            }
        }

        private void Disconnect_Click(object sender, System.EventArgs e)
        {
            // The timer is stopped first so that no Tick reads from a group that is being
            // disposed. The group is released before the server it was created from.
            Timer1.Enabled = false;
            if (srwGroup != null)
            {
                srwGroup.Dispose();
                srwGroup = null;
            }
            if (OpcSrv != null)
            {
                OpcSrv.Disconnect();
                OpcSrv = null;
            }
            Label1.Text = "Not Connected...";
        }

        private void Timer1_Tick(object sender, System.EventArgs e)
        {
            string ConnectStatus;
            string Position1Value;
            string Position2Value;
            int hResult;
            // All three items are read from the server cache, not the device. Each read returns
            // its own HRESULT, so one failed item does not blank the others.
            hResult = srwGroup.Read(OPCDA.OPCDATASOURCE.OPC_DS_CACHE,
              "TestResource.PLC_SYS_TICK_CNT", out OPCItemState srwPLC_SYS_TICK_CNT);
            int hResult1;
            hResult1 = srwGroup.Read(OPCDA.OPCDATASOURCE.OPC_DS_CACHE,
              "TestResource.position1", out OPCItemState srwposition1);
            int hResult2;
            hResult2 = srwGroup.Read(OPCDA.OPCDATASOURCE.OPC_DS_CACHE,
              "TestResource.position2", out OPCItemState srwposition2);
            // Re-parsed on every tick, so editing the box takes effect on the next poll without
            // reconnecting; it sets the server-side group rate, not Timer1.Interval. While the box
            // holds no number, the last rate stays.
            try
            {
                srwGroup.OpcGrp.UpdateRate = Conversions.ToInteger(TextBox5.Text);
            }
            catch (Exception)
            {
            }
            // A failed HRESULT means the returned item state is not used, and the field shows
            // "Read error" instead.
            if (HRESULTS.Failed(hResult))
                ConnectStatus = "Read error";
            else
            {
                // The counter value follows the prefix, giving a label such as "Connected to OPC
                // 1234".
                ConnectStatus = srwPLC_SYS_TICK_CNT.DataValue.ToString();
            }
            Label1.Text = "Connected to OPC " + ConnectStatus;
            if (HRESULTS.Failed(hResult1))
                Position1Value = "Read error";
            else
            {
                // The "#.000" pattern keeps three decimals with no forced leading digit. For
                // example, 12.3456 shows as "12.346" and 0.5 shows as ".500".
                Position1Value = Strings.Format(srwposition1.DataValue, "#.000");
            }
            // The box is rewritten on every tick, so anything typed into TextBox1 or TextBox2 is
            // replaced within one timer interval.
            TextBox1.Text = Position1Value;
            if (HRESULTS.Failed(hResult2))
                Position2Value = "Read error";
            else
            {
                Position2Value = Strings.Format(srwposition2.DataValue, "#.000");
            }
            TextBox2.Text = Position2Value;
        }

        /// <summary>
        /// Same teardown order as Disconnect_Click: timer, then group, then server. Label1 is left
        /// unchanged because the form is going away.
        /// </summary>
        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Timer1.Enabled = false;
            if (srwGroup != null)
            {
                srwGroup.Dispose();
                srwGroup = null;
            }
            if (OpcSrv != null)
            {
                OpcSrv.Disconnect();
                OpcSrv = null;
            }
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {

        }

        private void SetSpeed1_Click(object sender, System.EventArgs e)
        {
            int srwStatus;
            long srwJog_Speed;
            // Not connected: there is no group to write to.
            if (srwGroup == null)
                return;
            // A box that holds no number, or a write that fails, shows "Write error" in the
            // box, as a failed read shows "Read error" in its field.
            try
            {
                // The text goes through Visual Basic conversion rules, so the default "360"
                // becomes the 64-bit value 360 that is written to Jog_Speed1.
                srwJog_Speed = Conversions.ToLong(TextBox3.Text);
            }
            catch (Exception)
            {
                TextBox3.Text = "Write error";
                return;
            }
            // The item is addressed by name for each write. On success the box keeps the typed
            // text; on failure it shows "Write error".
            srwStatus = srwGroup.Write("TestResource.Jog_Speed1", srwJog_Speed);
            if (HRESULTS.Failed(srwStatus))
                TextBox3.Text = "Write error";
        }

        private void SetSpeed2_Click(object sender, System.EventArgs e)
        {
            int srwStatus;
            long srwJog_Speed;
            // Not connected: there is no group to write to.
            if (srwGroup == null)
                return;
            try
            {
                // Mirrors SetSpeed1_Click, using TextBox4 and the Jog_Speed2 item instead, with
                // the same "Write error" handling for bad text or a failed write.
                srwJog_Speed = Conversions.ToLong(TextBox4.Text);
            }
            catch (Exception)
            {
                TextBox4.Text = "Write error";
                return;
            }
            srwStatus = srwGroup.Write("TestResource.Jog_Speed2", srwJog_Speed);
            if (HRESULTS.Failed(srwStatus))
                TextBox4.Text = "Write error";
        }

    }

}
