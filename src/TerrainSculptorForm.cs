/*
 * Logs a bot into a Second Life region through libsecondlife and builds a 256x256 heightmap from
 * the 16x16 land patches the simulator sends. It draws that heightmap as a hue-coded image and
 * auto-saves elevation, sculpty and grayscale files once the heightmap reports no unfilled blocks.
 * Network callbacks re-post themselves to the UI thread with BeginInvoke, except the land-patch
 * handler, which writes the shared SimHeightmap under mTerrDataLock. Login and finished teleports
 * both go through ChangedSim, which resets the heightmap and display scale and then downloads the
 * region's web map tile. File menu items open and save .elv heightmaps and export sculpty or
 * grayscale images on demand.
 */
namespace TerrainSculptor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using libsecondlife;

    public class TerrainSculptorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Lets the network thread post a UpdateTerrainDisplay call for one patch's block
        /// coordinates to the UI thread.
        /// </summary>
        private delegate void UpdateTerrainDisplayDeleg(int inX, int inY);
        
        #region Private constants
        /// <summary>
        /// Base address for web map tiles, taken from the MapImageUrl app setting when present;
        /// DownloadWebMapImage appends the tile file name to it.
        /// </summary>
        private static readonly string MAP_IMG_URL = System.Configuration.ConfigurationManager.AppSettings["MapImageUrl"]
            ?? "http://map.secondlife.com.s3.amazonaws.com/";
        /// <summary>
        /// The display window starts at 0 to 25; UpdateTerrainDisplay widens it only, raising the
        /// top in steps of 25 and lowering the bottom in steps of 5 until the received heights fit.
        /// </summary>
        private const float INIT_BOTTOM = 0.0f;
        private const float INIT_TOP = 25.0f;
        private const float TOP_INC = 25.0f;
        private const float BOTTOM_INC = 5.0f;
        #endregion Private constants
        
        #region Private fields
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Hue-coded terrain image shown in pbxTerrain; it is replaced rather than cleared on a sim
        /// change or when a file is opened.
        /// </summary>
        private Bitmap mTerrImage;
        private Image mMapImage;
        /// <summary>
        /// Heightmap being assembled or loaded; it is written from the network thread, so writes
        /// and replacements are made under mTerrDataLock.
        /// </summary>
        private SimHeightmap mElev = new SimHeightmap();
        private SecondLife mSLClient;
        private GridRegion mCurrRegion;
        /// <summary>
        /// Only land patches whose Simulator is this exact object are accepted; it also supplies
        /// the water height used for coloring.
        /// </summary>
        private Simulator mLastSim;
        /// <summary>
        /// Set only when a new avatar's full name equals mLoginName, and used to pick this agent's
        /// updates out of object traffic.
        /// </summary>
        private Avatar mAvatar;
        /// <summary>
        /// Heading in radians stepped by the rotate timer; it starts at -π and wraps back there
        /// once it passes π.
        /// </summary>
        private double mCamHeading = -Math.PI;
        /// <summary>
        /// Shared by the network thread (patch copying, auto-save) and the UI thread (sim change,
        /// opening and saving files).
        /// </summary>
        private object mTerrDataLock = new object();
        /// <summary>
        /// "First Last" of the logged-in agent; empty while logged out, so no avatar name matches.
        /// </summary>
        private string mLoginName = "";
        /// <summary>
        /// Running extremes of received heights; ChangedSim sets them to float.MaxValue and
        /// float.MinValue so the first height sets both.
        /// </summary>
        private float mMinElev;
        private float mMaxElev;
        /// <summary>
        /// mTop and mBottom bound the display window and mRange is always recomputed as mTop -
        /// mBottom, the divisor in HeightToColor.
        /// </summary>
        private float mTop = INIT_TOP;
        private float mRange = INIT_TOP;
        private float mBottom;
        /// <summary>
        /// Auto-save flags mirrored from the Auto Save checkboxes; their defaults match the
        /// designer check states, with sculpty and decal on.
        /// </summary>
        private bool mSaveElevation = false;
        private bool mSaveSculpty = true;
        private bool mSaveWebMap = false;
        private bool mSaveDecal = true;
        private bool mSaveGrayscale = false;
        /// <summary>
        /// Ends with a directory separator so a region name and suffix can be appended directly.
        /// </summary>
        private string mAutoSaveDir = "";
        private string mAppName = "Terrain Sculptor";
        /// <summary>
        /// Outline and fill for the avatar marker drawn over the web map.
        /// </summary>
        private Pen mAvPen;
        private Brush mAvBrush;
        #endregion Private fields
        
        #region Windows Form Designer generated code

        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Button btnSweep;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblSimName;
        private System.Windows.Forms.Timer tmrSpin;
        private System.Windows.Forms.Button btnTeleport;
        private System.Windows.Forms.MenuStrip mnuStripMain;
        private System.Windows.Forms.ToolStripMenuItem mnuStripFile;
        private System.Windows.Forms.ToolStripMenuItem mnuOpenHeightMap;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveHeightmapAs;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveSculptyAs;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblMin;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lblMax;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label lblTop;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label lblBottom;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.PictureBox pbxTerrain;
        private System.Windows.Forms.Panel pnlWebMap;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chkSaveWebMap;
        private System.Windows.Forms.CheckBox chkSaveSculpty;
        private System.Windows.Forms.CheckBox chkSaveElv;
        private System.Windows.Forms.Label lblWater;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblNetworkStatus;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveGrayscale;
        private System.Windows.Forms.CheckBox chkSaveGray;
        private CheckBox chkSaveSculptyDecal;
        private Label label1;
        private Button btnMoveTo;
        private Label label2;
        private Label lblAvX;
        private Label label8;
        private Label lblAvY;
        private Label label6;
        private Label lblAvZ;
        private Label label13;

        /// <summary>
        /// Disposes the designer's component container (which owns tmrSpin) before the base form.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnSweep = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.lblSimName = new System.Windows.Forms.Label();
            this.tmrSpin = new System.Windows.Forms.Timer(this.components);
            this.btnTeleport = new System.Windows.Forms.Button();
            this.mnuStripMain = new System.Windows.Forms.MenuStrip();
            this.mnuStripFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuOpenHeightMap = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveHeightmapAs = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveGrayscale = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveSculptyAs = new System.Windows.Forms.ToolStripMenuItem();
            this.label9 = new System.Windows.Forms.Label();
            this.lblMin = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lblMax = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.lblTop = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.lblBottom = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.pbxTerrain = new System.Windows.Forms.PictureBox();
            this.pnlWebMap = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkSaveGray = new System.Windows.Forms.CheckBox();
            this.chkSaveWebMap = new System.Windows.Forms.CheckBox();
            this.chkSaveSculpty = new System.Windows.Forms.CheckBox();
            this.chkSaveElv = new System.Windows.Forms.CheckBox();
            this.lblWater = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnMoveTo = new System.Windows.Forms.Button();
            this.lblNetworkStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblAvX = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lblAvY = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblAvZ = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.chkSaveSculptyDecal = new System.Windows.Forms.CheckBox();
            this.mnuStripMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxTerrain)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(24, 26);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(75, 23);
            this.btnLogin.TabIndex = 0;
            this.btnLogin.Text = "Login...";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // btnSweep
            // 
            this.btnSweep.Location = new System.Drawing.Point(145, 68);
            this.btnSweep.Name = "btnSweep";
            this.btnSweep.Size = new System.Drawing.Size(75, 23);
            this.btnSweep.TabIndex = 7;
            this.btnSweep.Text = "Rotate";
            this.btnSweep.UseVisualStyleBackColor = true;
            this.btnSweep.Click += new System.EventHandler(this.btnSweep_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(280, 49);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(27, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Sim:";
            // 
            // lblSimName
            // 
            this.lblSimName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSimName.Location = new System.Drawing.Point(312, 49);
            this.lblSimName.Name = "lblSimName";
            this.lblSimName.Size = new System.Drawing.Size(176, 14);
            this.lblSimName.TabIndex = 10;
            // 
            // tmrSpin
            // 
            this.tmrSpin.Tick += new System.EventHandler(this.tmrSpin_Tick);
            // 
            // btnTeleport
            // 
            this.btnTeleport.Location = new System.Drawing.Point(145, 25);
            this.btnTeleport.Name = "btnTeleport";
            this.btnTeleport.Size = new System.Drawing.Size(75, 23);
            this.btnTeleport.TabIndex = 13;
            this.btnTeleport.Text = "Teleport...";
            this.btnTeleport.UseVisualStyleBackColor = true;
            this.btnTeleport.Click += new System.EventHandler(this.btnTeleport_Click);
            // 
            // mnuStripMain
            // 
            this.mnuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuStripFile});
            this.mnuStripMain.Location = new System.Drawing.Point(0, 0);
            this.mnuStripMain.Name = "mnuStripMain";
            this.mnuStripMain.Size = new System.Drawing.Size(781, 24);
            this.mnuStripMain.TabIndex = 14;
            this.mnuStripMain.Text = "menuStrip1";
            // 
            // mnuStripFile
            // 
            this.mnuStripFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpenHeightMap,
            this.mnuSaveHeightmapAs,
            this.mnuSaveGrayscale,
            this.mnuSaveSculptyAs});
            this.mnuStripFile.Name = "mnuStripFile";
            this.mnuStripFile.Size = new System.Drawing.Size(35, 20);
            this.mnuStripFile.Text = "File";
            // 
            // mnuOpenHeightMap
            // 
            this.mnuOpenHeightMap.Name = "mnuOpenHeightMap";
            this.mnuOpenHeightMap.Size = new System.Drawing.Size(225, 22);
            this.mnuOpenHeightMap.Text = "Open Heightmap...";
            this.mnuOpenHeightMap.Click += new System.EventHandler(this.mnuOpenHeightMap_Click);
            // 
            // mnuSaveHeightmapAs
            // 
            this.mnuSaveHeightmapAs.Name = "mnuSaveHeightmapAs";
            this.mnuSaveHeightmapAs.Size = new System.Drawing.Size(225, 22);
            this.mnuSaveHeightmapAs.Text = "Save Heightmap As...";
            this.mnuSaveHeightmapAs.Click += new System.EventHandler(this.mnuSaveHeightmapAs_Click);
            // 
            // mnuSaveGrayscale
            // 
            this.mnuSaveGrayscale.Name = "mnuSaveGrayscale";
            this.mnuSaveGrayscale.Size = new System.Drawing.Size(225, 22);
            this.mnuSaveGrayscale.Text = "Save Grayscale Heightmap...";
            this.mnuSaveGrayscale.Click += new System.EventHandler(this.mnuSaveGrayscale_Click);
            // 
            // mnuSaveSculptyAs
            // 
            this.mnuSaveSculptyAs.Name = "mnuSaveSculptyAs";
            this.mnuSaveSculptyAs.Size = new System.Drawing.Size(225, 22);
            this.mnuSaveSculptyAs.Text = "Save Sculpty...";
            this.mnuSaveSculptyAs.Click += new System.EventHandler(this.mnuSaveSculptyAs_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(505, 32);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(86, 13);
            this.label9.TabIndex = 30;
            this.label9.Text = "Web Map Image";
            // 
            // lblMin
            // 
            this.lblMin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblMin.Location = new System.Drawing.Point(313, 102);
            this.lblMin.Name = "lblMin";
            this.lblMin.Size = new System.Drawing.Size(64, 14);
            this.lblMin.TabIndex = 32;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(282, 103);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(27, 13);
            this.label11.TabIndex = 31;
            this.label11.Text = "Min:";
            // 
            // lblMax
            // 
            this.lblMax.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblMax.Location = new System.Drawing.Point(424, 102);
            this.lblMax.Name = "lblMax";
            this.lblMax.Size = new System.Drawing.Size(64, 14);
            this.lblMax.TabIndex = 34;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(388, 103);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(30, 13);
            this.label12.TabIndex = 33;
            this.label12.Text = "Max:";
            // 
            // lblTop
            // 
            this.lblTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTop.Location = new System.Drawing.Point(424, 208);
            this.lblTop.Name = "lblTop";
            this.lblTop.Size = new System.Drawing.Size(64, 14);
            this.lblTop.TabIndex = 38;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(395, 209);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(23, 13);
            this.label14.TabIndex = 37;
            this.label14.Text = "To:";
            // 
            // lblBottom
            // 
            this.lblBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblBottom.Location = new System.Drawing.Point(313, 208);
            this.lblBottom.Name = "lblBottom";
            this.lblBottom.Size = new System.Drawing.Size(64, 14);
            this.lblBottom.TabIndex = 36;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(280, 209);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(33, 13);
            this.label16.TabIndex = 35;
            this.label16.Text = "From:";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(365, 184);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(71, 13);
            this.label17.TabIndex = 39;
            this.label17.Text = "Display Scale";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(12, 32);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(77, 13);
            this.label10.TabIndex = 40;
            this.label10.Text = "Terrain Display";
            // 
            // pbxTerrain
            // 
            this.pbxTerrain.Location = new System.Drawing.Point(12, 48);
            this.pbxTerrain.Name = "pbxTerrain";
            this.pbxTerrain.Size = new System.Drawing.Size(256, 256);
            this.pbxTerrain.TabIndex = 41;
            this.pbxTerrain.TabStop = false;
            // 
            // pnlWebMap
            // 
            this.pnlWebMap.Location = new System.Drawing.Point(508, 48);
            this.pnlWebMap.Name = "pnlWebMap";
            this.pnlWebMap.Size = new System.Drawing.Size(256, 256);
            this.pnlWebMap.TabIndex = 19;
            this.pnlWebMap.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlWebMap_Paint);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkSaveSculptyDecal);
            this.groupBox1.Controls.Add(this.chkSaveGray);
            this.groupBox1.Controls.Add(this.chkSaveWebMap);
            this.groupBox1.Controls.Add(this.chkSaveSculpty);
            this.groupBox1.Controls.Add(this.chkSaveElv);
            this.groupBox1.Location = new System.Drawing.Point(508, 326);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(256, 139);
            this.groupBox1.TabIndex = 42;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Auto Save";
            // 
            // chkSaveGray
            // 
            this.chkSaveGray.AutoSize = true;
            this.chkSaveGray.Location = new System.Drawing.Point(16, 91);
            this.chkSaveGray.Name = "chkSaveGray";
            this.chkSaveGray.Size = new System.Drawing.Size(127, 17);
            this.chkSaveGray.TabIndex = 4;
            this.chkSaveGray.Text = "Grayscale Heightmap";
            this.chkSaveGray.UseVisualStyleBackColor = true;
            this.chkSaveGray.CheckedChanged += new System.EventHandler(this.chkSaveGray_CheckedChanged);
            // 
            // chkSaveWebMap
            // 
            this.chkSaveWebMap.AutoSize = true;
            this.chkSaveWebMap.Location = new System.Drawing.Point(16, 59);
            this.chkSaveWebMap.Name = "chkSaveWebMap";
            this.chkSaveWebMap.Size = new System.Drawing.Size(105, 17);
            this.chkSaveWebMap.TabIndex = 3;
            this.chkSaveWebMap.Text = "Web Map Image";
            this.chkSaveWebMap.UseVisualStyleBackColor = true;
            this.chkSaveWebMap.CheckedChanged += new System.EventHandler(this.chkSaveWebMap_CheckedChanged);
            // 
            // chkSaveSculpty
            // 
            this.chkSaveSculpty.AutoSize = true;
            this.chkSaveSculpty.Checked = true;
            this.chkSaveSculpty.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSaveSculpty.Location = new System.Drawing.Point(139, 30);
            this.chkSaveSculpty.Name = "chkSaveSculpty";
            this.chkSaveSculpty.Size = new System.Drawing.Size(61, 17);
            this.chkSaveSculpty.TabIndex = 2;
            this.chkSaveSculpty.Text = "Sculpty";
            this.chkSaveSculpty.UseVisualStyleBackColor = true;
            this.chkSaveSculpty.CheckedChanged += new System.EventHandler(this.chkSaveSculpty_CheckedChanged);
            // 
            // chkSaveElv
            // 
            this.chkSaveElv.AutoSize = true;
            this.chkSaveElv.Location = new System.Drawing.Point(16, 28);
            this.chkSaveElv.Name = "chkSaveElv";
            this.chkSaveElv.Size = new System.Drawing.Size(70, 17);
            this.chkSaveElv.TabIndex = 0;
            this.chkSaveElv.Text = "Elevation";
            this.chkSaveElv.UseVisualStyleBackColor = true;
            this.chkSaveElv.CheckedChanged += new System.EventHandler(this.chkSaveElv_CheckedChanged);
            // 
            // lblWater
            // 
            this.lblWater.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblWater.Location = new System.Drawing.Point(424, 136);
            this.lblWater.Name = "lblWater";
            this.lblWater.Size = new System.Drawing.Size(64, 14);
            this.lblWater.TabIndex = 44;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(379, 136);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(39, 13);
            this.label5.TabIndex = 43;
            this.label5.Text = "Water:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnMoveTo);
            this.groupBox2.Controls.Add(this.lblNetworkStatus);
            this.groupBox2.Controls.Add(this.btnSweep);
            this.groupBox2.Controls.Add(this.btnLogin);
            this.groupBox2.Controls.Add(this.btnTeleport);
            this.groupBox2.Location = new System.Drawing.Point(15, 326);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(253, 139);
            this.groupBox2.TabIndex = 45;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Bot";
            // 
            // btnMoveTo
            // 
            this.btnMoveTo.Location = new System.Drawing.Point(24, 68);
            this.btnMoveTo.Name = "btnMoveTo";
            this.btnMoveTo.Size = new System.Drawing.Size(75, 23);
            this.btnMoveTo.TabIndex = 47;
            this.btnMoveTo.Text = "Move To...";
            this.btnMoveTo.UseVisualStyleBackColor = true;
            this.btnMoveTo.Click += new System.EventHandler(this.btnMoveTo_Click);
            // 
            // lblNetworkStatus
            // 
            this.lblNetworkStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblNetworkStatus.Location = new System.Drawing.Point(6, 109);
            this.lblNetworkStatus.Name = "lblNetworkStatus";
            this.lblNetworkStatus.Size = new System.Drawing.Size(220, 14);
            this.lblNetworkStatus.TabIndex = 46;
            this.lblNetworkStatus.Text = "Status";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(367, 75);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 46;
            this.label1.Text = "Elevation";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(367, 251);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 13);
            this.label2.TabIndex = 51;
            this.label2.Text = "Avatar Position";
            // 
            // lblAvX
            // 
            this.lblAvX.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblAvX.Location = new System.Drawing.Point(305, 276);
            this.lblAvX.Name = "lblAvX";
            this.lblAvX.Size = new System.Drawing.Size(39, 13);
            this.lblAvX.TabIndex = 48;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(282, 276);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(17, 13);
            this.label8.TabIndex = 47;
            this.label8.Text = "X:";
            // 
            // lblAvY
            // 
            this.lblAvY.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblAvY.Location = new System.Drawing.Point(383, 276);
            this.lblAvY.Name = "lblAvY";
            this.lblAvY.Size = new System.Drawing.Size(39, 13);
            this.lblAvY.TabIndex = 53;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(360, 276);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(17, 13);
            this.label6.TabIndex = 52;
            this.label6.Text = "Y:";
            // 
            // lblAvZ
            // 
            this.lblAvZ.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblAvZ.Location = new System.Drawing.Point(451, 277);
            this.lblAvZ.Name = "lblAvZ";
            this.lblAvZ.Size = new System.Drawing.Size(39, 13);
            this.lblAvZ.TabIndex = 55;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(428, 277);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(17, 13);
            this.label13.TabIndex = 54;
            this.label13.Text = "Z:";
            // 
            // chkSaveSculptyDecal
            // 
            this.chkSaveSculptyDecal.AutoSize = true;
            this.chkSaveSculptyDecal.Checked = true;
            this.chkSaveSculptyDecal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSaveSculptyDecal.Location = new System.Drawing.Point(139, 59);
            this.chkSaveSculptyDecal.Name = "chkSaveSculptyDecal";
            this.chkSaveSculptyDecal.Size = new System.Drawing.Size(54, 17);
            this.chkSaveSculptyDecal.TabIndex = 5;
            this.chkSaveSculptyDecal.Text = "Decal";
            this.chkSaveSculptyDecal.UseVisualStyleBackColor = true;
            this.chkSaveSculptyDecal.CheckedChanged += new System.EventHandler(this.chkSaveSculptyDecal_CheckedChanged);
            // 
            // TerrainSculptorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(781, 477);
            this.Controls.Add(this.lblAvZ);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.lblAvY);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblAvX);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.lblWater);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pnlWebMap);
            this.Controls.Add(this.pbxTerrain);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.lblTop);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.lblBottom);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.lblMax);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.lblMin);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.lblSimName);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.mnuStripMain);
            this.MainMenuStrip = this.mnuStripMain;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TerrainSculptorForm";
            this.Text = "Terrain Sculptor 1.1";
            this.Load += new System.EventHandler(this.SLHeightMapperForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SLHeightMapperForm_FormClosing);
            this.mnuStripMain.ResumeLayout(false);
            this.mnuStripMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxTerrain)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #region Construction

        /// <summary>
        /// Creates both 256x256 images before anything can paint, then configures the client so
        /// that only terrain data is requested.
        /// </summary>
        public TerrainSculptorForm()
        {
            InitializeComponent();

            mTerrImage = new Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            mMapImage = new Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // Placeholder name used in auto-save file names until ChangedSim fills mCurrRegion
            // from the grid query.
            mCurrRegion.Name = "UNKNOWN";

            // Initialize the SL client
            mSLClient = new SecondLife();
            // All throttle bandwidth goes to land data; asset, cloud, wind, task and texture
            // traffic are set to zero.
            mSLClient.Throttle.Asset = 0.0f;
            mSLClient.Throttle.Cloud = 0.0f;
            mSLClient.Throttle.Land = 170000.0f;
            mSLClient.Throttle.Wind = 0.0f;
            mSLClient.Throttle.Task = 0.0f;
            mSLClient.Throttle.Texture = 0.0f;
            // Turns off features the heightmap does not use: extra sims, stored land patches,
            // object decoding and requests, stats, inventory fetches and parcel queries.
            mSLClient.Settings.MULTIPLE_SIMS = false;
            mSLClient.Settings.STORE_LAND_PATCHES = false;
            mSLClient.Settings.ALWAYS_DECODE_OBJECTS = false;
            mSLClient.Settings.ALWAYS_REQUEST_OBJECTS = false;
            mSLClient.Settings.ENABLE_SIMSTATS = false;
            mSLClient.Settings.FETCH_MISSING_INVENTORY = false;
            mSLClient.Settings.ALWAYS_REQUEST_PARCEL_ACL = false;
            mSLClient.Settings.ALWAYS_REQUEST_PARCEL_DWELL = false;
            mSLClient.Settings.MAX_RESEND_COUNT = 5;

            // Callback handlers
            mSLClient.Terrain.OnLandPatch += new TerrainManager.LandPatchCallback(Terrain_OnLandPatch);
            // Every handler registered here except Terrain_OnLandPatch marshals itself to the UI
            // thread before touching controls.
            mSLClient.Assets.OnImageReceived += new AssetManager.ImageReceivedCallback(Assets_OnImageReceived);
            mSLClient.Self.OnTeleport += new AgentManager.TeleportCallback(Self_OnTeleport);
            mSLClient.Network.OnLogin += new NetworkManager.LoginCallback(Network_OnLogin);
            mSLClient.Network.OnDisconnected += new NetworkManager.DisconnectedCallback(Network_OnDisconnected);
            mSLClient.Objects.OnNewAvatar += new ObjectManager.NewAvatarCallback(Objects_OnNewAvatar);
            mSLClient.Objects.OnObjectUpdated += new ObjectManager.ObjectUpdatedCallback(Objects_OnObjectUpdated);

            // Auto-save files go into a "save" folder next to the executing assembly.
            mAutoSaveDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                + Path.DirectorySeparatorChar + "save" + Path.DirectorySeparatorChar;
            // The assembly version is appended to the window title base used by UpdateTitle.
            mAppName += " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            mAvPen = new Pen(Brushes.Goldenrod);
            mAvPen.Width = 2.0f;
            mAvBrush = new SolidBrush(Color.Yellow);
        }
        #endregion Construction

        #region Callbacks

        /// <summary>
        /// Resets the UI to the logged-out state. Clearing mLoginName and mAvatar stops later
        /// avatar events from matching, and teleport and move stay disabled until the next login.
        /// </summary>
        private void Network_OnDisconnected(NetworkManager.DisconnectType reason, string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NetworkManager.DisconnectedCallback(Network_OnDisconnected),
                    new object[] {reason, message});
                return;
            }

            lblNetworkStatus.Text = "Logged Out";
            lblSimName.Text = "";
            btnLogin.Text = "Login...";
            mnuOpenHeightMap.Enabled = true;
            btnTeleport.Enabled = false;
            btnMoveTo.Enabled = false;
            mLoginName = "";
            mAvatar = null;
            UpdateAvatarPos();
            UpdateTitle();
            ClearTerrainImages();
        }

        private void Assets_OnImageReceived(ImageDownload image, AssetTexture asset)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AssetManager.ImageReceivedCallback(Assets_OnImageReceived),
                    new object[] {image, asset});
                return;
            }

            if (asset != null)
            {
                asset.Image.ExportTGA();
            }
        }

        /// <summary>
        /// Non-avatar updates are dropped before marshalling, so ordinary object traffic is never
        /// queued onto the UI thread.
        /// </summary>
        private void Objects_OnObjectUpdated(Simulator simulator, ObjectUpdate update, ulong regionHandle, ushort timeDilation)
        {
            if (update.Avatar == false)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new ObjectManager.ObjectUpdatedCallback(Objects_OnObjectUpdated),
                    new object[] { simulator, update, regionHandle, timeDilation });
                return;
            }

            // Only this agent's own updates count; they also repoint mLastSim to the simulator
            // that sent the update.
            if (update.Avatar && mAvatar != null && update.LocalID == mAvatar.LocalID)
            {
                mLastSim = simulator;
                UpdateAvatarPos();
                pnlWebMap.Invalidate();
            }
        }

        private void Objects_OnNewAvatar(Simulator simulator, Avatar avatar, ulong regionHandle, ushort timeDilation)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ObjectManager.NewAvatarCallback(Objects_OnNewAvatar),
                    new object[] {simulator, avatar, regionHandle, timeDilation});
                return;
            }

            // The match is by full name against the "First Last" string built in Network_OnLogin.
            if (avatar.Name.Equals(mLoginName))
            {
                mAvatar = avatar;
                UpdateAvatarPos();
                pnlWebMap.Invalidate();
            }
        }

        /// <summary>
        /// Shows the agent's own SimPosition rather than the stored Avatar, truncated toward zero,
        /// so 127.8 shows as 127; the labels are blanked while disconnected.
        /// </summary>
        private void UpdateAvatarPos()
        {
            if (!mSLClient.Network.Connected)
            {
                lblAvX.Text = "";
                lblAvY.Text = "";
                lblAvZ.Text = "";
                return;
            }

            LLVector3 pos = mSLClient.Self.SimPosition;
            lblAvX.Text = ((int)pos.X).ToString();
            lblAvY.Text = ((int)pos.Y).ToString();
            lblAvZ.Text = ((int)pos.Z).ToString();
        }

        private void Network_OnLogoutReply(List<LLUUID> inventoryItems)
        {

        }

        /// <summary>
        /// On success, records the current sim and login name, swaps the Login button to Logout,
        /// and locks out opening files so patches cannot overwrite a loaded map. ChangedSim then
        /// starts a fresh heightmap. Statuses other than Success and Failed are ignored.
        /// </summary>
        private void Network_OnLogin(LoginStatus inLogin, string inMessage)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NetworkManager.LoginCallback(Network_OnLogin), 
                    new object[] {inLogin, inMessage});
                return;
            }

            // Examine the login reply
            if (inLogin == LoginStatus.Success)
            {
                lblNetworkStatus.Text = "Login: " + inMessage;
                mSLClient.Self.Movement.Fly = true;

                mElev.SimName = mSLClient.Network.CurrentSim.Name;

                mLastSim = mSLClient.Network.CurrentSim;
                lblSimName.Text = mElev.SimName;
                mLoginName = mSLClient.Self.FirstName + " " + mSLClient.Self.LastName;

                btnLogin.Text = "Logout";
                mnuOpenHeightMap.Enabled = false;
                btnTeleport.Enabled = true;
                btnMoveTo.Enabled = true;

                UpdateAvatarPos();
                UpdateTitle();
                ChangedSim();
            }
            else if (inLogin == LoginStatus.Failed)
            {
                MessageBox.Show(inMessage, "Error Logging In");
            }
        }

        /// <summary>
        /// Called after login, logout and sim changes so the caption names the agent and current
        /// sim.
        /// </summary>
        private void UpdateTitle()
        {
            if (mSLClient.Network.Connected)
            {
                Text = mAppName + " - Logged in as " + mSLClient.Self.FirstName +
                    " " + mSLClient.Self.LastName + " to " + mSLClient.Network.CurrentSim.Name;
            }
            else
            {
                Text = mAppName + " - Not logged in";
            }
        }

        #endregion Callbacks

        #region Essential methods

        /// <summary>
        /// Teleport and Move To are disabled until a login succeeds, and the terrain picture box is
        /// bound to the initial bitmap.
        /// </summary>
        private void SLHeightMapperForm_Load(object sender, System.EventArgs e)
        {
            mnuOpenHeightMap.Enabled = true;
            btnTeleport.Enabled = false;
            btnMoveTo.Enabled = false;

            pbxTerrain.Image = mTerrImage;
            UpdateTitle();
        }

        /// <summary>
        /// Runs on the network thread and does not marshal itself, so every shared write to mElev
        /// is made under mTerrDataLock. Painting and the status label are posted to the UI thread
        /// with BeginInvoke.
        /// </summary>
        private void Terrain_OnLandPatch(Simulator inSim, int inX, int inY, int inW, float[] inData)
        {
            // If the patch is from a different sim than we expect, ignore it
            if (inSim != mLastSim)
            {
                BeginInvoke(new MethodInvoker(delegate
                    { lblNetworkStatus.Text = "Received land patch data for wrong sim"; }));
                return;
            }
            // A region is 16x16 blocks of 16x16 samples, so valid block coordinates run from 0 to
            // 15.
            if (inX >= 16 || inY >= 16 || inX < 0 || inY < 0)
            {
                BeginInvoke(new MethodInvoker(delegate
                    { lblNetworkStatus.Text = "Received land patch data with bad coords"; }));
                return;
            }

            BeginInvoke(new MethodInvoker(delegate
                { lblNetworkStatus.Text = "Received land patch data block " + inX + "," + inY; }));

            // Set before the copy loop, so a patch that throws partway through still triggers a
            // display update for its block.
            bool patchAdded = false;
            lock (mTerrDataLock)
            {
                // Copy the data out of the patch
                float height;
                int sim_x;
                int sim_y;
                try
                {
                    mElev.SimName = inSim.Name;
                    mElev.WaterHeight = inSim.WaterHeight;
                    patchAdded = true;
                    for (int y = 0; y < 16; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            // Patch samples are row-major: sample (x, y) is at y*16 + x.
                            height = inData[(y * 16 + x)];

                            if (height < mMinElev) mMinElev = height;
                            if (height > mMaxElev) mMaxElev = height;

                            // Example: block (2, 3) with x = 5 and y = 4 gives sim_x = 37 and
                            // sim_y = 255 - 52 = 203.
                            sim_x = inX * 16 + x;
                            sim_y = 255 - (inY * 16 + y);   // Y is inverted because the array uses image coordinates
                            mElev.Data[sim_x, sim_y] = height;
                        }
                    }
                    mElev.MarkBlockFilled(inX, inY);
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
            } // End lock (mTerrDataLock)

            // The display update is posted to the UI thread, but the auto-save runs here on the
            // network thread, once the heightmap reports no unfilled blocks.
            if (patchAdded)
            {
                BeginInvoke(new UpdateTerrainDisplayDeleg(UpdateTerrainDisplay), new object[] {inX, inY});

                if (mElev.UnfilledBlocksCount < 1)
                {
                    SaveAllHeightFiles();
                }
            }
        }

        /// <summary>
        /// Widens the display window when new extremes fall outside it, then repaints. Example: top
        /// 25 with max 61.3 steps to 50 and then 75; min -2 with bottom 0 steps to -5.
        /// </summary>
        private void UpdateTerrainDisplay(int inX, int inY)
        {
            bool repaintAll = false;

            // Check if we need to adjust the terrain scale
            if (mMaxElev > mTop)
            {
                while (mTop < mMaxElev)
                {
                    mTop += TOP_INC;
                }
                repaintAll = true;
            }
            if (mMinElev < mBottom)
            {
                while (mBottom > mMinElev)
                {
                    mBottom -= BOTTOM_INC;
                }
                repaintAll = true;
            }
            mRange = mTop - mBottom;
            UpdateHeightStats();

            // Update the display image
            if (repaintAll)
            {
                // We have to repaint the whole thing if the scaling changed
                for (int x = 0; x < 16; x++)
                {
                    for (int y = 0; y < 16; y++)
                    {
                        if (mElev.BlockFilled(x, y))
                        {
                            PaintBlock(x, y);
                        }
                    }
                }
            }
            else
            {
                // No scaling changed, only repaint the places with new terrain data
                PaintBlock(inX, inY);
            }

            // By this time the image should be done building
            pbxTerrain.Image = mTerrImage;
        }

        /// <summary>
        /// Colors one 16x16 block with the same coordinate mapping as Terrain_OnLandPatch, so block
        /// (0, 0) fills pixels x 0–15 and y 240–255.
        /// </summary>
        private void PaintBlock(int inX, int inY)
        {
            float[,] elements = mElev.Data;
            Color pixelColor;

            int sim_x = 0;
            int sim_y = 0;

            // Update pixel colors based on mElev heights
            for (int x = 0; x < 16; x++)
            {
                sim_x = inX * 16 + x;
                for (int y = 0; y < 16; y++)
                {
                    // Y is inverted because the array uses image coordinates
                    sim_y = 255 - (inY * 16 + y);

                    pixelColor = HeightToColor(elements[sim_x, sim_y], 1);
                    mTerrImage.SetPixel(sim_x, sim_y, pixelColor);
                }
            }
        }

        /// <summary>
        /// The water height defaults to 20 before any sim is known. Below water, the saturation
        /// runs from 1.0 at height 0 to 0.25 at the waterline. For example, water at 20 and a
        /// height of 10 gives 0.625.
        /// </summary>
        private Color HeightToColor(float inHeight, int inScheme)
        {
            float waterHeight = 20.0f;
            float hue = 180.0f;
            float sat = 1.0f;

            if (mLastSim != null)
            {
                waterHeight = mLastSim.WaterHeight;
            }

            if (inHeight < waterHeight)
            {
                // Negative heights are clamped to 0 so the saturation cannot exceed 1.0.
                if (inHeight < 0.0f) inHeight = 0.0f;
                // Subsurface = blue
                hue = 250.0f;
                sat = ((waterHeight - inHeight) / waterHeight) * 0.75f + 0.25f;
            }
            else
            {
                sat = 1.0f;
                // Above water, the hue falls linearly from 145 at mBottom to 0 at mTop.
                // With a bottom of 0 and a top of 50, a height of 25 gives 72.5.
                hue = 145.0f - (inHeight - mBottom) / mRange * 145.0f;
            }
            // Value stays at 1.0, so only hue and saturation vary with height.
            return HeightmapUtil.RGBColorFromHSV(hue, sat, 1.0d);
        }

        /// <summary>
        /// Writes the auto-save heightmap files for the current region; the web map and decal are
        /// saved separately in DownloadWebMapImage. It returns at once when none of the elevation,
        /// sculpty or grayscale flags is set.
        /// </summary>
        private void SaveAllHeightFiles()
        {
            float scale = 1.0f;
            float bottom = 0.0f;
            Bitmap image = null;
            string outPath = "";

            if (mSaveSculpty == false && mSaveElevation == false && mSaveGrayscale == false)
            {
                return;
            }

            try
            {
                // Held across all writes so the heightmap cannot be replaced or changed while it
                // is being saved.
                lock (mTerrDataLock)
                {
                    if (mSaveElevation)
                    {
                        // Save raw elevation values in a binary .elv file
                        mElev.WriteBinaryFile(mAutoSaveDir + mCurrRegion.Name + ".elv");
                    }
                    if (mSaveSculpty)
                    {
                        // Save elevations in a sculpty-ready image that has been
                        // color conditioned so the sculpty generator won't need
                        // to auto-crop or normalize
                        image = mElev.CreateSculptyBitmap(ref scale, ref bottom);
                        // CreateSculptyBitmap reports its scale and bottom through the refs, and
                        // non-default values go into the name. Example: region Foo, scale 4 and
                        // bottom 12.5 give FooSculpt_S4_B12-5.png.
                        outPath = mAutoSaveDir + mCurrRegion.Name + "Sculpt";
                        if (scale != 1.0f)
                        {
                            outPath += "_S" + ((int)scale).ToString();
                        }
                        if (bottom != 0.0f)
                        {
                            outPath += "_B" + bottom.ToString("#0.0").Replace('.', '-');
                        }
                        outPath += ".png";
                        image.Save(outPath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    if (mSaveGrayscale)
                    {
                        // Save elevations in a grayscale PNG image
                        image = mElev.CreateGrayscaleBitmap();
                        image.Save(mAutoSaveDir + mCurrRegion.Name + "Gray.png",
                            System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception exc)
            {
                // Saving can run on the network thread, so this message box is shown from that
                // thread.
                MessageBox.Show(exc.Message, "Error Saving Files");
            }
        }

        #endregion Essential methods

        #region Event handlers

        /// <summary>
        /// Starts over for the sim the client is now in, re-posting itself to the UI thread when
        /// needed. mLastSim is updated before the heightmap is replaced, so patches from the new
        /// sim are accepted into the new map.
        /// </summary>
        private void ChangedSim()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ChangedSim));
                return;
            }

            // Set the sim name on the UI and clear out the heightmap data
            string simName = mSLClient.Network.CurrentSim.Name;

            mLastSim = mSLClient.Network.CurrentSim;
            lblSimName.Text = simName;
            lock (mTerrDataLock)
            {
                mElev = new SimHeightmap(simName);
            }
            mTerrImage = new Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            pbxTerrain.Image = mTerrImage;

            // Query the grid to get our grid coordinates
            mSLClient.Grid.GetGridRegion(simName, GridLayerType.Terrain, out mCurrRegion);

            // Reset height values
            mMinElev = float.MaxValue;
            mMaxElev = float.MinValue;
            mTop = INIT_TOP;
            mBottom = INIT_BOTTOM;
            mRange = mTop - mBottom;

            // Update the UI
            UpdateHeightStats();
            UpdateTitle();
            DownloadWebMapImage();
        }

        /// <summary>
        /// Draws the web map tile, then, while connected, a 6x6 marker centered on the agent with Y
        /// flipped. Example: position (100, 40) gives a rectangle at (97, 212).
        /// </summary>
        private void pnlWebMap_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImage(mMapImage, new Rectangle(0, 0, 256, 256),
                0, 0, 256, 256, GraphicsUnit.Pixel);

            if (!mSLClient.Network.Connected)
            {
                return;
            }

            LLVector3 pos = mSLClient.Self.SimPosition;
            Rectangle avRect = new Rectangle((int)pos.X - 3, (255 - (int)pos.Y) - 3, 6, 6);

            e.Graphics.FillEllipse(mAvBrush, avRect);
            e.Graphics.DrawEllipse(mAvPen, avRect);
        }

        private void UpdateHeightStats()
        {
            lblBottom.Text = mBottom.ToString();
            lblTop.Text = mTop.ToString();
            lblMin.Text = mMinElev.ToString();
            lblMax.Text = mMaxElev.ToString();
            lblWater.Text = mElev.WaterHeight.ToString();
        }

        /// <summary>
        /// Blacks out the terrain bitmap in place and swaps in a fresh map bitmap, then invalidates
        /// the panel so it repaints.
        /// </summary>
        private void ClearTerrainImages()
        {
            Graphics gr = Graphics.FromImage(mTerrImage);
            gr.FillRectangle(Brushes.Black, 0, 0, mTerrImage.Width, mTerrImage.Height);
            gr.Dispose();
            pbxTerrain.Image = mTerrImage;

            mMapImage = new Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            pnlWebMap.Invalidate();
        }

        #endregion Event Handlers

        #region Networking code
        /// <summary>
        /// The button text doubles as the login state, so these strings must match those set in
        /// Network_OnLogin and Network_OnDisconnected.
        /// </summary>
        private void btnLogin_Click(object sender, System.EventArgs e)
        {
            if (btnLogin.Text.Equals("Login..."))
            {
                Login();
            }
            else
            {
                Logout();
            }
        }

        /// <summary>
        /// The dialog is modal; the outcome arrives through Network_OnLogin, not through the dialog
        /// result.
        /// </summary>
        private void Login()
        {
            LoginForm loginForm = new LoginForm(mSLClient);
            loginForm.ShowDialog();
        }

        private void Logout()
        {
            mSLClient.Network.Logout();
        }

        /// <summary>
        /// The timer ticks once a second; each tick turns the agent through tmrSpin_Tick.
        /// </summary>
        private void StartSweep()
        {
            btnSweep.Text = "Stop Rotate";
            tmrSpin.Interval = 1000;
            tmrSpin.Start();
        }

        private void StopSweep()
        {
            btnSweep.Text = "Rotate";
            tmrSpin.Stop();
        }

        /// <summary>
        /// Like the login button, the button text is the toggle state and must match StartSweep and
        /// StopSweep.
        /// </summary>
        private void btnSweep_Click(object sender, System.EventArgs e)
        {
            if (btnSweep.Text.Equals("Rotate"))
            {
                StartSweep();
            }
            else
            {
                StopSweep();
            }
        }

        /// <summary>
        /// Adds 0.5 rad per tick; starting at -π, the thirteenth tick passes π and resets to -π, so
        /// one turn takes about 13 seconds.
        /// </summary>
        private void tmrSpin_Tick(object sender, System.EventArgs e)
        {
            mCamHeading += 0.5;
            if (mCamHeading > Math.PI) mCamHeading = -Math.PI;
            mSLClient.Self.Movement.UpdateFromHeading(mCamHeading, false);
        }

        /// <summary>
        /// Logs out on close only if the client is still connected.
        /// </summary>
        private void SLHeightMapperForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mSLClient != null && mSLClient.Network.Connected)
            {
                mSLClient.Network.Logout();
            }
        }
        #endregion Networking code

        private void btnTeleport_Click(object sender, System.EventArgs e)
        {
            Teleport();
        }

        /// <summary>
        /// The dialog opens with a blank sim name at 128, 128, 50; the outcome arrives through
        /// Self_OnTeleport.
        /// </summary>
        private void Teleport()
        {
            TeleportForm tp = new TeleportForm("", 128, 128, 50);
            DialogResult result = tp.ShowDialog();
            if (result == DialogResult.Cancel)
            {
                return;
            }

            mSLClient.Self.Teleport(tp.SimName, new LLVector3(tp.SimX, tp.SimY, tp.SimZ));
        }

        /// <summary>
        /// A finished teleport starts a fresh heightmap for the new sim, a failure shows the
        /// message, and every status is echoed in the status label.
        /// </summary>
        private void Self_OnTeleport(string inMsg, AgentManager.TeleportStatus inStatus, AgentManager.TeleportFlags inFlags)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AgentManager.TeleportCallback(Self_OnTeleport),
                    new object[] {inMsg, inStatus, inFlags});
                return;
            }

            if (inStatus == AgentManager.TeleportStatus.Finished)
            {
                ChangedSim();
            }
            else if (inStatus == AgentManager.TeleportStatus.Failed)
            {
                MessageBox.Show(inMsg, "Teleport Failed");
            }
            lblNetworkStatus.Text = "Teleport: " + inStatus.ToString();
        }

        /// <summary>
        /// Exports the current heightmap as a sculpty on demand; the bitmap is built under the lock
        /// and saved outside it, and the scale and bottom it reports are written to the console.
        /// </summary>
        private void mnuSaveSculptyAs_Click(object sender, System.EventArgs e)
        {
            Bitmap image = null;
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            float scale = 1.0f;
            float bottom = 0.0f;

            saveFileDlg.Filter = "PNG Files|*.png";
            saveFileDlg.Title = "Save sculpty file as...";

            if (saveFileDlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                lock (mTerrDataLock)
                {
                    image = mElev.CreateSculptyBitmap(ref scale, ref bottom);
                }
                image.Save(saveFileDlg.FileName);
                Console.WriteLine(saveFileDlg.FileName + ", scale = " + scale.ToString()
                    + ", bottom = " + bottom.ToString());
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error Creating Sculpty");
            }
        }

        /// <summary>
        /// Writes the current heightmap to a user-chosen .elv file while holding the lock.
        /// </summary>
        private void mnuSaveHeightmapAs_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = "Heightmap Files .elv|*.elv";
            saveFileDlg.Title = "Save heightmap as...";

            if (saveFileDlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                lock (mTerrDataLock)
                {
                    mElev.WriteBinaryFile(saveFileDlg.FileName);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error Saving Heightmap");
            }
        }

        /// <summary>
        /// Loads an .elv file in place of network data; this is only enabled while logged out. The
        /// display window is set to the file's own min and max, and the image is built with a fixed
        /// water height of 20.
        /// </summary>
        private void mnuOpenHeightMap_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "Heightmap Files .elv|*.elv";
            openFileDlg.Title = "Select a .elv file";

            if (openFileDlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            lock (mTerrDataLock)
            {
                mElev = new SimHeightmap();
                mElev.ReadBinaryFile(openFileDlg.FileName);
            }
            mElev.FindMinMax(ref mMinElev, ref mMaxElev);
            mBottom = mMinElev;
            mTop = mMaxElev;
            mElev.SimName = Path.GetFileNameWithoutExtension(openFileDlg.FileName);
            lblSimName.Text = mElev.SimName;
            UpdateHeightStats();
            mTerrImage = mElev.CreateHueBitmap(mMinElev, mMaxElev - mMinElev, 20.0f);
            pbxTerrain.Image = mTerrImage;
        }

        private void DownloadSimMapImage()
        {
            try
            {
                Console.WriteLine("MapImageID = " + mCurrRegion.MapImageID.ToString());
                mSLClient.Assets.RequestImage(mCurrRegion.MapImageID, ImageType.Normal);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error requesting sim texture.");
            }
        }

        /// <summary>
        /// Fetches the region's map tile by grid coordinates; grid (1000, 1001), for example,
        /// requests map-1-1000-1001-objects.jpg. A failed download shows a message and returns
        /// before any image is saved.
        /// </summary>
        private void DownloadWebMapImage()
        {
            HttpWebRequest webReq = null;
            HttpWebResponse webResp = null;
            string url = "";
            Graphics gfx = null;
            try
            {
                url = MAP_IMG_URL + "map-1-" + mCurrRegion.X.ToString()
                    + "-" + mCurrRegion.Y.ToString() + "-objects.jpg";
                webReq = (HttpWebRequest)HttpWebRequest.Create(url);
                // Timeout bounds getting the response (5 s); ReadWriteTimeout bounds reading the
                // stream (20 s).
                webReq.Timeout = 5000;
                webReq.ReadWriteTimeout = 20000;
                webResp = (HttpWebResponse)webReq.GetResponse();
                mMapImage = Image.FromStream(webResp.GetResponseStream());
                pnlWebMap.Invalidate();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error Downloading Web Map Image");
                return;
            }
            finally
            {
                // The response is closed whether or not the image loads.
                if (webResp != null)
                {
                    webResp.Close();
                }
            }

            try
            {
                if (mSaveWebMap)
                {
                    mMapImage.Save(mAutoSaveDir + mCurrRegion.Name + "Map.jpg",
                        System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                // The decal is the tile scaled into the inner 240x240 pixels with an 8-pixel
                // border on each side.
                if (mSaveDecal)
                {
                    // Save the image used for the sculpted prim decal
                    Bitmap decalImage = new Bitmap(256, 256,
                        System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    gfx = Graphics.FromImage(decalImage);
                    // Since images are 256 x 256, the inner 240x240 pixels
                    // will only display in the decal instead of all 256x256
                    gfx.DrawImage(mMapImage, new Rectangle(8, 8, 240, 240),
                        new Rectangle(0, 0, 256, 256), GraphicsUnit.Pixel);
                    decalImage.Save(mAutoSaveDir + mCurrRegion.Name + "Decal.jpg",
                        System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error Saving Web Map Images");
            }
            finally
            {
                if (gfx != null)
                {
                    gfx.Dispose();
                }
            }
        }

        /// <summary>
        /// Each checkbox handler only copies its state into a flag, which takes effect at the next
        /// auto-save.
        /// </summary>
        private void chkSaveElv_CheckedChanged(object sender, System.EventArgs e)
        {
            mSaveElevation = chkSaveElv.Checked;
        }

        private void chkSaveWebMap_CheckedChanged(object sender, System.EventArgs e)
        {
            mSaveWebMap = chkSaveWebMap.Checked;
        }

        private void chkSaveSculpty_CheckedChanged(object sender, System.EventArgs e)
        {
            mSaveSculpty = chkSaveSculpty.Checked;
        }

        private void chkSaveSculptyDecal_CheckedChanged(object sender, System.EventArgs e)
        {
            mSaveDecal = chkSaveSculptyDecal.Checked;
        }

        /// <summary>
        /// Exports the current heightmap as a grayscale image on demand; the bitmap is built under
        /// the lock and saved outside it.
        /// </summary>
        private void mnuSaveGrayscale_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            Bitmap image = null;

            saveFileDlg.Filter = "Grayscale PNG .png|*.png";
            saveFileDlg.Title = "Save heightmap image as...";

            if (saveFileDlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                lock (mTerrDataLock)
                {
                    image = mElev.CreateGrayscaleBitmap();
                }
                image.Save(saveFileDlg.FileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Error Saving Grayscale");
            }
        }

        private void chkSaveGray_CheckedChanged(object sender, System.EventArgs e)
        {
            mSaveGrayscale = chkSaveGray.Checked;
        }

        /// <summary>
        /// The button text toggles between starting an autopilot move and cancelling it; it returns
        /// to "Move To..." only when the user cancels.
        /// </summary>
        private void btnMoveTo_Click(object sender, System.EventArgs e)
        {
            if (btnMoveTo.Text.Equals("Stop Moving"))
            {
                mSLClient.Self.AutoPilotCancel();
                btnMoveTo.Text = "Move To...";
                return;
            }

            MoveToForm mt = new MoveToForm();
            DialogResult result = mt.ShowDialog();
            if (result == DialogResult.Cancel)
            {
                return;
            }

            mSLClient.Self.AutoPilotLocal(mt.TargetX, mt.TargetY, mt.TargetZ);
            btnMoveTo.Text = "Stop Moving";
        }
    }
}
