namespace GestGare25_VS
{
    partial class FormVisOrdiniTiro
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dGridV4 = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.dGridV3 = new System.Windows.Forms.DataGridView();
            this.dGridV2 = new System.Windows.Forms.DataGridView();
            this.dGridV1 = new System.Windows.Forms.DataGridView();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelH1 = new System.Windows.Forms.Panel();
            this.txtTitle4 = new System.Windows.Forms.TextBox();
            this.txtTitle1 = new System.Windows.Forms.TextBox();
            this.txtTitle3 = new System.Windows.Forms.TextBox();
            this.txtTitle2 = new System.Windows.Forms.TextBox();
            this.txtTitle = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dGridV4)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dGridV3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dGridV2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dGridV1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelH1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dGridV4
            // 
            this.dGridV4.AllowUserToAddRows = false;
            this.dGridV4.AllowUserToDeleteRows = false;
            this.dGridV4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.dGridV4.BackgroundColor = System.Drawing.Color.Silver;
            this.dGridV4.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dGridV4.DefaultCellStyle = dataGridViewCellStyle1;
            this.dGridV4.GridColor = System.Drawing.Color.Blue;
            this.dGridV4.Location = new System.Drawing.Point(600, 0);
            this.dGridV4.MultiSelect = false;
            this.dGridV4.Name = "dGridV4";
            this.dGridV4.ReadOnly = true;
            this.dGridV4.RowHeadersVisible = false;
            this.dGridV4.RowTemplate.Height = 30;
            this.dGridV4.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dGridV4.Size = new System.Drawing.Size(200, 372);
            this.dGridV4.TabIndex = 3;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.dGridV4);
            this.panel2.Controls.Add(this.dGridV3);
            this.panel2.Controls.Add(this.dGridV2);
            this.panel2.Controls.Add(this.dGridV1);
            this.panel2.Location = new System.Drawing.Point(1, 71);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(803, 372);
            this.panel2.TabIndex = 7;
            // 
            // dGridV3
            // 
            this.dGridV3.AllowUserToAddRows = false;
            this.dGridV3.AllowUserToDeleteRows = false;
            this.dGridV3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.dGridV3.BackgroundColor = System.Drawing.Color.Silver;
            this.dGridV3.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dGridV3.DefaultCellStyle = dataGridViewCellStyle2;
            this.dGridV3.GridColor = System.Drawing.Color.Blue;
            this.dGridV3.Location = new System.Drawing.Point(400, 0);
            this.dGridV3.MultiSelect = false;
            this.dGridV3.Name = "dGridV3";
            this.dGridV3.ReadOnly = true;
            this.dGridV3.RowHeadersVisible = false;
            this.dGridV3.RowTemplate.Height = 30;
            this.dGridV3.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dGridV3.Size = new System.Drawing.Size(200, 372);
            this.dGridV3.TabIndex = 2;
            // 
            // dGridV2
            // 
            this.dGridV2.AllowUserToAddRows = false;
            this.dGridV2.AllowUserToDeleteRows = false;
            this.dGridV2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.dGridV2.BackgroundColor = System.Drawing.Color.Silver;
            this.dGridV2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dGridV2.DefaultCellStyle = dataGridViewCellStyle3;
            this.dGridV2.GridColor = System.Drawing.Color.Blue;
            this.dGridV2.Location = new System.Drawing.Point(200, 0);
            this.dGridV2.MultiSelect = false;
            this.dGridV2.Name = "dGridV2";
            this.dGridV2.ReadOnly = true;
            this.dGridV2.RowHeadersVisible = false;
            this.dGridV2.RowTemplate.Height = 30;
            this.dGridV2.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dGridV2.Size = new System.Drawing.Size(200, 372);
            this.dGridV2.TabIndex = 1;
            // 
            // dGridV1
            // 
            this.dGridV1.AllowUserToAddRows = false;
            this.dGridV1.AllowUserToDeleteRows = false;
            this.dGridV1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.dGridV1.BackgroundColor = System.Drawing.Color.Silver;
            this.dGridV1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dGridV1.DefaultCellStyle = dataGridViewCellStyle4;
            this.dGridV1.GridColor = System.Drawing.Color.Blue;
            this.dGridV1.Location = new System.Drawing.Point(0, 0);
            this.dGridV1.MultiSelect = false;
            this.dGridV1.Name = "dGridV1";
            this.dGridV1.ReadOnly = true;
            this.dGridV1.RowHeadersVisible = false;
            this.dGridV1.RowTemplate.Height = 30;
            this.dGridV1.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dGridV1.Size = new System.Drawing.Size(200, 372);
            this.dGridV1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Location = new System.Drawing.Point(1, 1);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(130, 33);
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // panelH1
            // 
            this.panelH1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelH1.AutoSize = true;
            this.panelH1.Controls.Add(this.txtTitle4);
            this.panelH1.Controls.Add(this.txtTitle1);
            this.panelH1.Controls.Add(this.txtTitle3);
            this.panelH1.Controls.Add(this.txtTitle2);
            this.panelH1.Location = new System.Drawing.Point(1, 36);
            this.panelH1.Name = "panelH1";
            this.panelH1.Size = new System.Drawing.Size(803, 38);
            this.panelH1.TabIndex = 8;
            // 
            // txtTitle4
            // 
            this.txtTitle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTitle4.Location = new System.Drawing.Point(600, 0);
            this.txtTitle4.Name = "txtTitle4";
            this.txtTitle4.Size = new System.Drawing.Size(200, 35);
            this.txtTitle4.TabIndex = 4;
            this.txtTitle4.Text = "FO CAMPO 4";
            this.txtTitle4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtTitle1
            // 
            this.txtTitle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTitle1.Location = new System.Drawing.Point(0, 0);
            this.txtTitle1.Name = "txtTitle1";
            this.txtTitle1.Size = new System.Drawing.Size(200, 35);
            this.txtTitle1.TabIndex = 1;
            this.txtTitle1.Text = "FO CAMPO 1";
            this.txtTitle1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtTitle3
            // 
            this.txtTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTitle3.Location = new System.Drawing.Point(400, 0);
            this.txtTitle3.Name = "txtTitle3";
            this.txtTitle3.Size = new System.Drawing.Size(200, 35);
            this.txtTitle3.TabIndex = 3;
            this.txtTitle3.Text = "FO CAMPO 3";
            this.txtTitle3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtTitle2
            // 
            this.txtTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTitle2.Location = new System.Drawing.Point(200, 0);
            this.txtTitle2.Name = "txtTitle2";
            this.txtTitle2.Size = new System.Drawing.Size(200, 35);
            this.txtTitle2.TabIndex = 2;
            this.txtTitle2.Text = "FO CAMPO 2";
            this.txtTitle2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtTitle
            // 
            this.txtTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTitle.Location = new System.Drawing.Point(1, 1);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(1123, 35);
            this.txtTitle.TabIndex = 10;
            this.txtTitle.Text = "ORDINE DI TIRO";
            this.txtTitle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // FormVisOrdiniTiro
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1010, 535);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panelH1);
            this.Controls.Add(this.txtTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormVisOrdiniTiro";
            this.Text = "Ordine di Tiro";
            this.Load += new System.EventHandler(this.FormVisOrdiniTiro_Load);
            this.KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormVisOrdiniTiro_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dGridV4)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dGridV3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dGridV2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dGridV1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelH1.ResumeLayout(false);
            this.panelH1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dGridV4;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.DataGridView dGridV3;
        private System.Windows.Forms.DataGridView dGridV2;
        private System.Windows.Forms.DataGridView dGridV1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panelH1;
        private System.Windows.Forms.TextBox txtTitle4;
        private System.Windows.Forms.TextBox txtTitle1;
        private System.Windows.Forms.TextBox txtTitle3;
        private System.Windows.Forms.TextBox txtTitle2;
		private System.Windows.Forms.TextBox txtTitle;
	}
}
