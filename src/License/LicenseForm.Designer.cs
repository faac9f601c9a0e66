namespace DraneVo.License {
    partial class LicenseForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.validateButton = new System.Windows.Forms.Button();
            this.keyField = new System.Windows.Forms.TextBox();
            this.errorLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.licenseStatusLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buyButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // validateButton
            // 
            this.validateButton.AutoSize = true;
            this.validateButton.Location = new System.Drawing.Point(496, 328);
            this.validateButton.Name = "validateButton";
            this.validateButton.Size = new System.Drawing.Size(75, 27);
            this.validateButton.TabIndex = 6;
            this.validateButton.Text = "Later";
            this.validateButton.UseVisualStyleBackColor = true;
            this.validateButton.Click += new System.EventHandler(this.validateButton_Click);
            // 
            // keyField
            // 
            this.keyField.Location = new System.Drawing.Point(246, 75);
            this.keyField.Multiline = true;
            this.keyField.Name = "keyField";
            this.keyField.Size = new System.Drawing.Size(325, 96);
            this.keyField.TabIndex = 3;
            this.keyField.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyField_KeyDown);
            // 
            // errorLabel
            // 
            this.errorLabel.AutoSize = true;
            this.errorLabel.ForeColor = System.Drawing.Color.Green;
            this.errorLabel.Location = new System.Drawing.Point(12, 333);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(235, 17);
            this.errorLabel.TabIndex = 5;
            this.errorLabel.Text = "That key is invalid. Please try again.";
            this.errorLabel.Visible = false;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(241, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(330, 32);
            this.label1.TabIndex = 1;
            this.label1.Text = "Activate Gallatia Studio";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DraneVo.Properties.Resources.desktop_logo;
            this.pictureBox1.Location = new System.Drawing.Point(12, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(223, 252);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // licenseStatusLabel
            // 
            this.licenseStatusLabel.Location = new System.Drawing.Point(246, 174);
            this.licenseStatusLabel.Name = "licenseStatusLabel";
            this.licenseStatusLabel.Size = new System.Drawing.Size(325, 151);
            this.licenseStatusLabel.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(243, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(161, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Enter Your License &Key:";
            // 
            // buyButton
            // 
            this.buyButton.AutoSize = true;
            this.buyButton.Location = new System.Drawing.Point(415, 328);
            this.buyButton.Name = "buyButton";
            this.buyButton.Size = new System.Drawing.Size(75, 27);
            this.buyButton.TabIndex = 6;
            this.buyButton.Text = "&Buy";
            this.buyButton.UseVisualStyleBackColor = true;
            this.buyButton.Visible = false;
            this.buyButton.Click += new System.EventHandler(this.buyButton_Click);
            // 
            // LicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 367);
            this.Controls.Add(this.buyButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.licenseStatusLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.errorLabel);
            this.Controls.Add(this.keyField);
            this.Controls.Add(this.validateButton);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "LicenseForm";
            this.Text = "Gallatia Studio Activation";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button validateButton;
        private System.Windows.Forms.TextBox keyField;
        private System.Windows.Forms.Label errorLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label licenseStatusLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buyButton;
    }
}
