namespace GestGareC_View
{
    partial class MonitorCampiTabellone
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MonitorCampiTabellone
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "MonitorCampiTabellone";
            this.Text = "Monitor Campi";
            this.Load += new System.EventHandler(this.MonitorCampiTabellone_Load);
            this.Resize += new System.EventHandler(this.MonitorCampiTabellone_Resize);
            this.ResumeLayout(false);
        }
    }
}
