namespace Tribes
{
    partial class ClientGUI1
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientGUI1));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pan_Report = new System.Windows.Forms.Panel();
            this.button7 = new System.Windows.Forms.Button();
            this.lst_Report = new System.Windows.Forms.ListBox();
            this.checkBoxFilter = new System.Windows.Forms.CheckBox();
            this.checkBoxPause = new System.Windows.Forms.CheckBox();
            this.checkBox_List = new System.Windows.Forms.CheckBox();
            this.buttonClean = new System.Windows.Forms.Button();
            this.pan_Report.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // pan_Report
            // 
            this.pan_Report.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.pan_Report.BackColor = System.Drawing.Color.Silver;
            this.pan_Report.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pan_Report.Controls.Add(this.button7);
            this.pan_Report.Controls.Add(this.lst_Report);
            this.pan_Report.Controls.Add(this.checkBoxFilter);
            this.pan_Report.Controls.Add(this.checkBoxPause);
            this.pan_Report.Controls.Add(this.checkBox_List);
            this.pan_Report.Controls.Add(this.buttonClean);
            this.pan_Report.Location = new System.Drawing.Point(-2, -1);
            this.pan_Report.Name = "pan_Report";
            this.pan_Report.Size = new System.Drawing.Size(231, 721);
            this.pan_Report.TabIndex = 32;
            this.pan_Report.Visible = false;
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(175, 2);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(50, 23);
            this.button7.TabIndex = 39;
            this.button7.Text = "Next";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // lst_Report
            // 
            this.lst_Report.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lst_Report.BackColor = System.Drawing.Color.Silver;
            this.lst_Report.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lst_Report.FormattingEnabled = true;
            this.lst_Report.HorizontalScrollbar = true;
            this.lst_Report.ItemHeight = 14;
            this.lst_Report.Location = new System.Drawing.Point(1, 28);
            this.lst_Report.Name = "lst_Report";
            this.lst_Report.Size = new System.Drawing.Size(223, 676);
            this.lst_Report.TabIndex = 0;
            // 
            // checkBoxFilter
            // 
            this.checkBoxFilter.AutoSize = true;
            this.checkBoxFilter.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxFilter.Location = new System.Drawing.Point(59, 3);
            this.checkBoxFilter.Name = "checkBoxFilter";
            this.checkBoxFilter.Size = new System.Drawing.Size(51, 17);
            this.checkBoxFilter.TabIndex = 25;
            this.checkBoxFilter.Text = "Filter ";
            this.checkBoxFilter.UseVisualStyleBackColor = false;
            // 
            // checkBoxPause
            // 
            this.checkBoxPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxPause.AutoSize = true;
            this.checkBoxPause.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxPause.ForeColor = System.Drawing.Color.Black;
            this.checkBoxPause.Location = new System.Drawing.Point(-612, 97);
            this.checkBoxPause.Name = "checkBoxPause";
            this.checkBoxPause.Size = new System.Drawing.Size(61, 17);
            this.checkBoxPause.TabIndex = 25;
            this.checkBoxPause.Text = "Pause";
            this.checkBoxPause.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxPause.UseVisualStyleBackColor = true;
            // 
            // checkBox_List
            // 
            this.checkBox_List.AutoSize = true;
            this.checkBox_List.BackColor = System.Drawing.Color.Transparent;
            this.checkBox_List.Checked = true;
            this.checkBox_List.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_List.Location = new System.Drawing.Point(11, 3);
            this.checkBox_List.Name = "checkBox_List";
            this.checkBox_List.Size = new System.Drawing.Size(42, 17);
            this.checkBox_List.TabIndex = 19;
            this.checkBox_List.Text = "List";
            this.checkBox_List.UseVisualStyleBackColor = false;
            // 
            // buttonClean
            // 
            this.buttonClean.BackColor = System.Drawing.Color.Silver;
            this.buttonClean.Location = new System.Drawing.Point(114, 2);
            this.buttonClean.Name = "buttonClean";
            this.buttonClean.Size = new System.Drawing.Size(55, 23);
            this.buttonClean.TabIndex = 23;
            this.buttonClean.Text = "Clear";
            this.buttonClean.UseVisualStyleBackColor = false;
            this.buttonClean.Click += new System.EventHandler(this.buttonClean_Click);
            // 
            // ClientGUI1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = global::Tribes.Properties.Resources.Buddha_SuedSauele;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(1019, 722);
            this.Controls.Add(this.pan_Report);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ClientGUI1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wizard of Wor 2012 V1.2";
            this.Load += new System.EventHandler(this.ClientGUI1_Load);
            this.Shown += new System.EventHandler(this.ClientGUI1_Shown);
            this.Activated += new System.EventHandler(this.ClientGUI1_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ClientGUI1_FormClosed);
            this.Move += new System.EventHandler(this.ClientGUI1_Move);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ClientGUI1_FormClosing);
            this.Resize += new System.EventHandler(this.ClientGUI1_Resize);
            this.pan_Report.ResumeLayout(false);
            this.pan_Report.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.Timer timer1;
        public System.Windows.Forms.Panel pan_Report;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.ListBox lst_Report;
        private System.Windows.Forms.CheckBox checkBoxFilter;
        public System.Windows.Forms.CheckBox checkBoxPause;
        private System.Windows.Forms.Button buttonClean;
        public System.Windows.Forms.CheckBox checkBox_List;
    }
}
