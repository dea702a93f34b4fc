/*
 * Modal dialog that takes a region name and a position in it, prefilled from the constructor's
 * arguments; Teleport returns OK and the caller then reads SimName, SimX, SimY and SimZ.
 */
namespace TerrainSculptor
{
    using System;
    using System.Windows.Forms;

    public class TeleportForm : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblSimName;
        private System.Windows.Forms.TextBox txtSimName;
        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.NumericUpDown numX;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.NumericUpDown numY;
        private System.Windows.Forms.Label lblZ;
        private System.Windows.Forms.NumericUpDown numZ;
        private System.Windows.Forms.Button btnTeleport;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.lblSimName = new System.Windows.Forms.Label();
            this.txtSimName = new System.Windows.Forms.TextBox();
            this.lblX = new System.Windows.Forms.Label();
            this.numX = new System.Windows.Forms.NumericUpDown();
            this.lblY = new System.Windows.Forms.Label();
            this.numY = new System.Windows.Forms.NumericUpDown();
            this.lblZ = new System.Windows.Forms.Label();
            this.numZ = new System.Windows.Forms.NumericUpDown();
            this.btnTeleport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numZ)).BeginInit();
            this.SuspendLayout();
            // 
            // lblSimName
            // 
            this.lblSimName.AutoSize = true;
            this.lblSimName.Location = new System.Drawing.Point(12, 15);
            this.lblSimName.Name = "lblSimName";
            this.lblSimName.Text = "Region:";
            // 
            // txtSimName
            // 
            this.txtSimName.Location = new System.Drawing.Point(60, 12);
            this.txtSimName.Name = "txtSimName";
            this.txtSimName.Size = new System.Drawing.Size(180, 20);
            this.txtSimName.TabIndex = 0;
            // 
            // lblX
            // 
            this.lblX.AutoSize = true;
            this.lblX.Location = new System.Drawing.Point(12, 45);
            this.lblX.Name = "lblX";
            this.lblX.Text = "X:";
            // 
            // numX
            // 
            this.numX.Location = new System.Drawing.Point(30, 42);
            this.numX.Maximum = new decimal(255);
            this.numX.Name = "numX";
            this.numX.Size = new System.Drawing.Size(50, 20);
            this.numX.TabIndex = 1;
            // 
            // lblY
            // 
            this.lblY.AutoSize = true;
            this.lblY.Location = new System.Drawing.Point(90, 45);
            this.lblY.Name = "lblY";
            this.lblY.Text = "Y:";
            // 
            // numY
            // 
            this.numY.Location = new System.Drawing.Point(108, 42);
            this.numY.Maximum = new decimal(255);
            this.numY.Name = "numY";
            this.numY.Size = new System.Drawing.Size(50, 20);
            this.numY.TabIndex = 2;
            // 
            // lblZ
            // 
            this.lblZ.AutoSize = true;
            this.lblZ.Location = new System.Drawing.Point(168, 45);
            this.lblZ.Name = "lblZ";
            this.lblZ.Text = "Z:";
            // 
            // numZ
            // 
            this.numZ.Location = new System.Drawing.Point(186, 42);
            this.numZ.Maximum = new decimal(4096);
            this.numZ.Name = "numZ";
            this.numZ.Size = new System.Drawing.Size(54, 20);
            this.numZ.TabIndex = 3;
            // 
            // btnTeleport
            // 
            this.btnTeleport.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnTeleport.Location = new System.Drawing.Point(84, 76);
            this.btnTeleport.Name = "btnTeleport";
            this.btnTeleport.Size = new System.Drawing.Size(75, 23);
            this.btnTeleport.TabIndex = 4;
            this.btnTeleport.Text = "Teleport";
            this.btnTeleport.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(165, 76);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // TeleportForm
            // 
            this.AcceptButton = this.btnTeleport;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(254, 111);
            this.Controls.Add(this.lblSimName);
            this.Controls.Add(this.txtSimName);
            this.Controls.Add(this.lblX);
            this.Controls.Add(this.numX);
            this.Controls.Add(this.lblY);
            this.Controls.Add(this.numY);
            this.Controls.Add(this.lblZ);
            this.Controls.Add(this.numZ);
            this.Controls.Add(this.btnTeleport);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TeleportForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Teleport";
            ((System.ComponentModel.ISupportInitialize)(this.numX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numZ)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// InitializeComponent must run first because it creates the controls; an x or y outside
        /// 0..255, or z outside 0..4096, makes the NumericUpDown setter throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TeleportForm(string simName, int x, int y, int z)
        {
            InitializeComponent();
            txtSimName.Text = simName;
            numX.Value = x;
            numY.Value = y;
            numZ.Value = z;
        }

        public string SimName
        {
            // Returns the text as typed, untrimmed and possibly empty.
            get { return txtSimName.Text; }
        }

        public int SimX
        {
            get { return (int)numX.Value; }
        }

        public int SimY
        {
            get { return (int)numY.Value; }
        }

        public int SimZ
        {
            get { return (int)numZ.Value; }
        }
    }
}
