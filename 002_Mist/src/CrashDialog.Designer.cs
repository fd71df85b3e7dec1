namespace Mist
{
  partial class CrashDialog
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SendMessage = new System.Windows.Forms.Button();
      this.UserMessage = new System.Windows.Forms.TextBox();
      this.SadFace = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.SadFace)).BeginInit();
      this.SuspendLayout();
      // 
      // SendMessage
      // 
      this.SendMessage.Location = new System.Drawing.Point(346, 146);
      this.SendMessage.Name = "SendMessage";
      this.SendMessage.Size = new System.Drawing.Size(128, 23);
      this.SendMessage.TabIndex = 0;
      this.SendMessage.Text = "YOU BETTER FIX IT";
      this.SendMessage.UseVisualStyleBackColor = true;
      this.SendMessage.Click += new System.EventHandler(this.SendMessage_Click);
      // 
      // UserMessage
      // 
      this.UserMessage.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
      this.UserMessage.Location = new System.Drawing.Point(12, 12);
      this.UserMessage.Multiline = true;
      this.UserMessage.Name = "UserMessage";
      this.UserMessage.Size = new System.Drawing.Size(328, 155);
      this.UserMessage.TabIndex = 2;
      this.UserMessage.TextChanged += new System.EventHandler(this.UserMessage_TextChanged);
      // 
      // SadFace
      // 
      this.SadFace.Location = new System.Drawing.Point(346, 12);
      this.SadFace.Name = "SadFace";
      this.SadFace.Size = new System.Drawing.Size(128, 128);
      this.SadFace.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.SadFace.TabIndex = 3;
      this.SadFace.TabStop = false;
      // 
      // CrashDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(486, 179);
      this.Controls.Add(this.SadFace);
      this.Controls.Add(this.UserMessage);
      this.Controls.Add(this.SendMessage);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "CrashDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "We're sorry... :(";
      this.TopMost = true;
      this.Load += new System.EventHandler(this.CrashDialog_Load);
      ((System.ComponentModel.ISupportInitialize)(this.SadFace)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Button SendMessage;
    private System.Windows.Forms.TextBox UserMessage;
    private System.Windows.Forms.PictureBox SadFace;
  }
}
