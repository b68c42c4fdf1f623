namespace Bible_Scraping
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button Run1_Button;
        private System.Windows.Forms.TextBox info_TextBox;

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
            this.Run1_Button = new System.Windows.Forms.Button();
            this.info_TextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Run1_Button
            // 
            this.Run1_Button.Location = new System.Drawing.Point(13, 13);
            this.Run1_Button.Name = "Run1_Button";
            this.Run1_Button.Size = new System.Drawing.Size(75, 23);
            this.Run1_Button.TabIndex = 0;
            this.Run1_Button.Text = "Run";
            this.Run1_Button.UseVisualStyleBackColor = true;
            this.Run1_Button.Click += new System.EventHandler(this.Run_Button_Click);
            // 
            // info_TextBox
            // 
            this.info_TextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.info_TextBox.Location = new System.Drawing.Point(0, 55);
            this.info_TextBox.Multiline = true;
            this.info_TextBox.Name = "info_TextBox";
            this.info_TextBox.Size = new System.Drawing.Size(284, 207);
            this.info_TextBox.TabIndex = 1;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.info_TextBox);
            this.Controls.Add(this.Run1_Button);
            this.Name = "Form1";
            this.Text = "Scraping Romanian Bible";
            this.Shown += new System.EventHandler(this.Run_Button_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
