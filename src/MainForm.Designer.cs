namespace FenveZa {
    partial class MainForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.uxClose = new System.Windows.Forms.Button();
            this.uxApplyPatchNow = new System.Windows.Forms.Button();
            this.uxLabelPatchStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // uxClose
            // 
            this.uxClose.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.uxClose.Location = new System.Drawing.Point(382, 147);
            this.uxClose.Name = "uxClose";
            this.uxClose.Size = new System.Drawing.Size(121, 34);
            this.uxClose.TabIndex = 5;
            this.uxClose.Text = "Close";
            this.uxClose.UseVisualStyleBackColor = true;
            this.uxClose.Click += new System.EventHandler(this.uxClose_Click);
            // 
            // uxApplyPatchNow
            // 
            this.uxApplyPatchNow.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.uxApplyPatchNow.Location = new System.Drawing.Point(252, 147);
            this.uxApplyPatchNow.Name = "uxApplyPatchNow";
            this.uxApplyPatchNow.Size = new System.Drawing.Size(124, 34);
            this.uxApplyPatchNow.TabIndex = 4;
            this.uxApplyPatchNow.Text = "Apply Hotfix Now";
            this.uxApplyPatchNow.UseVisualStyleBackColor = true;
            this.uxApplyPatchNow.Click += new System.EventHandler(this.uxApplyPatchNow_Click);
            // 
            // uxLabelPatchStatus
            // 
            this.uxLabelPatchStatus.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.uxLabelPatchStatus.Location = new System.Drawing.Point(22, 64);
            this.uxLabelPatchStatus.Name = "uxLabelPatchStatus";
            this.uxLabelPatchStatus.Size = new System.Drawing.Size(493, 80);
            this.uxLabelPatchStatus.TabIndex = 3;
            this.uxLabelPatchStatus.Text = resources.GetString("uxLabelPatchStatus.Text");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label1.Location = new System.Drawing.Point(21, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(315, 23);
            this.label1.TabIndex = 6;
            this.label1.Text = "Sage POS 2015 v9.9.1.10 Hotfix";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(527, 209);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.uxClose);
            this.Controls.Add(this.uxApplyPatchNow);
            this.Controls.Add(this.uxLabelPatchStatus);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sage POS 2015 v9.9.1.10 Hotfix";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button uxClose;
        private System.Windows.Forms.Button uxApplyPatchNow;
        private System.Windows.Forms.Label uxLabelPatchStatus;
        private System.Windows.Forms.Label label1;
    }
}
