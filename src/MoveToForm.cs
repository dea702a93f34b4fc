/*
 * Modal dialog asking for a target position, with X and Y limited to 0..255 and Z to 0..4096,
 * starting at 128, 128, 50; Move returns OK and the caller then reads the Target properties.
 */
namespace TerrainSculptor
{
    using System;
    using System.Windows.Forms;

    public class MoveToForm : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblX;
        private System.Windows.Forms.NumericUpDown numX;
        private System.Windows.Forms.Label lblY;
        private System.Windows.Forms.NumericUpDown numY;
        private System.Windows.Forms.Label lblZ;
        private System.Windows.Forms.NumericUpDown numZ;
        private System.Windows.Forms.Button btnMove;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.lblX = new System.Windows.Forms.Label();
            this.numX = new System.Windows.Forms.NumericUpDown();
            this.lblY = new System.Windows.Forms.Label();
            this.numY = new System.Windows.Forms.NumericUpDown();
            this.lblZ = new System.Windows.Forms.Label();
            this.numZ = new System.Windows.Forms.NumericUpDown();
            this.btnMove = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numZ)).BeginInit();
            this.SuspendLayout();
            // 
            // lblX
            // 
            this.lblX.AutoSize = true;
            this.lblX.Location = new System.Drawing.Point(12, 15);
            this.lblX.Name = "lblX";
            this.lblX.Text = "X:";
            // 
            // numX
            // 
            this.numX.Location = new System.Drawing.Point(30, 12);
            this.numX.Maximum = new decimal(255);
            this.numX.Name = "numX";
            this.numX.Size = new System.Drawing.Size(50, 20);
            this.numX.TabIndex = 0;
            this.numX.Value = new decimal(128);
            // 
            // lblY
            // 
            this.lblY.AutoSize = true;
            this.lblY.Location = new System.Drawing.Point(90, 15);
            this.lblY.Name = "lblY";
            this.lblY.Text = "Y:";
            // 
            // numY
            // 
            this.numY.Location = new System.Drawing.Point(108, 12);
            this.numY.Maximum = new decimal(255);
            this.numY.Name = "numY";
            this.numY.Size = new System.Drawing.Size(50, 20);
            this.numY.TabIndex = 1;
            this.numY.Value = new decimal(128);
            // 
            // lblZ
            // 
            this.lblZ.AutoSize = true;
            this.lblZ.Location = new System.Drawing.Point(168, 15);
            this.lblZ.Name = "lblZ";
            this.lblZ.Text = "Z:";
            // 
            // numZ
            // 
            this.numZ.Location = new System.Drawing.Point(186, 12);
            this.numZ.Maximum = new decimal(4096);
            this.numZ.Name = "numZ";
            this.numZ.Size = new System.Drawing.Size(54, 20);
            this.numZ.TabIndex = 2;
            this.numZ.Value = new decimal(50);
            // 
            // btnMove
            // 
            this.btnMove.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnMove.Location = new System.Drawing.Point(84, 46);
            this.btnMove.Name = "btnMove";
            this.btnMove.Size = new System.Drawing.Size(75, 23);
            this.btnMove.TabIndex = 3;
            this.btnMove.Text = "Move";
            this.btnMove.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(165, 46);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // MoveToForm
            // 
            this.AcceptButton = this.btnMove;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(254, 81);
            this.Controls.Add(this.lblX);
            this.Controls.Add(this.numX);
            this.Controls.Add(this.lblY);
            this.Controls.Add(this.numY);
            this.Controls.Add(this.lblZ);
            this.Controls.Add(this.numZ);
            this.Controls.Add(this.btnMove);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MoveToForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Move To";
            ((System.ComponentModel.ISupportInitialize)(this.numX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numZ)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public MoveToForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read after the dialog closes; each value already lies within its control's Minimum and
        /// Maximum.
        /// </summary>
        public int TargetX
        {
            get { return (int)numX.Value; }
        }

        public int TargetY
        {
            get { return (int)numY.Value; }
        }

        public int TargetZ
        {
            get { return (int)numZ.Value; }
        }
    }
}
