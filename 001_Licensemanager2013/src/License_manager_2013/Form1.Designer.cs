namespace License_Manager
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.tbKey = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.buttonLicense = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxStatus = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonMailKeyrequest = new System.Windows.Forms.Button();
            this.lvLicenses = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnRemove = new System.Windows.Forms.Button();
            this.pgLicenses = new System.Windows.Forms.PropertyGrid();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tbEnvironment = new System.Windows.Forms.TextBox();
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbKey
            // 
            this.tbKey.Location = new System.Drawing.Point(16, 36);
            this.tbKey.Name = EncryptedResourceLoader.LookupString(21965);
            this.tbKey.Size = new System.Drawing.Size(378, 20);
            this.tbKey.TabIndex = 0;
            this.tbKey.Click += new System.EventHandler(this.tbKey_MouseLeave);
            this.tbKey.Enter += new System.EventHandler(this.tbKey_MouseEnter);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 15);
            this.label1.Name = EncryptedResourceLoader.LookupString(22006);
            this.label1.Size = new System.Drawing.Size(285, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = EncryptedResourceLoader.LookupString(22013);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(358, 475);
            this.button2.Name = EncryptedResourceLoader.LookupString(21811);
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = EncryptedResourceLoader.LookupString(21819);
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // buttonLicense
            // 
            this.buttonLicense.Location = new System.Drawing.Point(16, 67);
            this.buttonLicense.Name = EncryptedResourceLoader.LookupString(21793);
            this.buttonLicense.Size = new System.Drawing.Size(75, 23);
            this.buttonLicense.TabIndex = 3;
            this.buttonLicense.Text = EncryptedResourceLoader.LookupString(21801);
            this.buttonLicense.UseVisualStyleBackColor = true;
            this.buttonLicense.Click += new System.EventHandler(this.buttonLicense_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 106);
            this.label2.Name = EncryptedResourceLoader.LookupString(21842);
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = EncryptedResourceLoader.LookupString(21849);
            // 
            // textBoxStatus
            // 
            this.textBoxStatus.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxStatus.Location = new System.Drawing.Point(16, 122);
            this.textBoxStatus.Multiline = true;
            this.textBoxStatus.Name = EncryptedResourceLoader.LookupString(21825);
            this.textBoxStatus.ReadOnly = true;
            this.textBoxStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxStatus.Size = new System.Drawing.Size(378, 277);
            this.textBoxStatus.TabIndex = 9;
            this.textBoxStatus.Click += new System.EventHandler(this.textBoxStatus_MouseLeave);
            this.textBoxStatus.Enter += new System.EventHandler(this.textBoxStatus_MouseEnter);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = EncryptedResourceLoader.LookupString(21834);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(421, 445);
            this.tabControl1.TabIndex = 12;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.buttonMailKeyrequest);
            this.tabPage2.Controls.Add(this.lvLicenses);
            this.tabPage2.Controls.Add(this.btnRemove);
            this.tabPage2.Controls.Add(this.pgLicenses);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = EncryptedResourceLoader.LookupString(21886);
            this.tabPage2.Size = new System.Drawing.Size(413, 419);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = EncryptedResourceLoader.LookupString(21863);
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 149);
            this.label3.Name = EncryptedResourceLoader.LookupString(21138);
            this.label3.Size = new System.Drawing.Size(371, 26);
            this.label3.TabIndex = 15;
            this.label3.Text = EncryptedResourceLoader.LookupString(21145);
            // 
            // buttonMailKeyrequest
            // 
            this.buttonMailKeyrequest.Enabled = false;
            this.buttonMailKeyrequest.Location = new System.Drawing.Point(16, 113);
            this.buttonMailKeyrequest.Name = EncryptedResourceLoader.LookupString(21040);
            this.buttonMailKeyrequest.Size = new System.Drawing.Size(101, 23);
            this.buttonMailKeyrequest.TabIndex = 14;
            this.buttonMailKeyrequest.Text = EncryptedResourceLoader.LookupString(21048);
            this.buttonMailKeyrequest.UseVisualStyleBackColor = true;
            this.buttonMailKeyrequest.Click += new System.EventHandler(this.buttonMailKeyrequest_Click);
            // 
            // lvLicenses
            // 
            this.lvLicenses.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvLicenses.FullRowSelect = true;
            this.lvLicenses.HideSelection = false;
            this.lvLicenses.Location = new System.Drawing.Point(16, 16);
            this.lvLicenses.MultiSelect = false;
            this.lvLicenses.Name = EncryptedResourceLoader.LookupString(21032);
            this.lvLicenses.Size = new System.Drawing.Size(378, 85);
            this.lvLicenses.SmallImageList = this.imageList1;
            this.lvLicenses.TabIndex = 13;
            this.lvLicenses.UseCompatibleStateImageBehavior = false;
            this.lvLicenses.View = System.Windows.Forms.View.Details;
            this.lvLicenses.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvLicenses_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = EncryptedResourceLoader.LookupString(21074);
            this.columnHeader1.Width = 280;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject(EncryptedResourceLoader.LookupString(21082))));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, EncryptedResourceLoader.LookupString(21105));
            // 
            // btnRemove
            // 
            this.btnRemove.Enabled = false;
            this.btnRemove.Location = new System.Drawing.Point(130, 113);
            this.btnRemove.Name = EncryptedResourceLoader.LookupString(21381);
            this.btnRemove.Size = new System.Drawing.Size(101, 23);
            this.btnRemove.TabIndex = 12;
            this.btnRemove.Text = "Remove license";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // pgLicenses
            // 
            this.pgLicenses.HelpVisible = false;
            this.pgLicenses.Location = new System.Drawing.Point(16, 189);
            this.pgLicenses.Name = EncryptedResourceLoader.LookupString(21389);
            this.pgLicenses.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.pgLicenses.Size = new System.Drawing.Size(378, 213);
            this.pgLicenses.TabIndex = 1;
            this.pgLicenses.ToolbarVisible = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.linkLabel1);
            this.tabPage1.Controls.Add(this.tbKey);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.buttonLicense);
            this.tabPage1.Controls.Add(this.textBoxStatus);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = EncryptedResourceLoader.LookupString(21427);
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(413, 419);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = EncryptedResourceLoader.LookupString(21412);
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabel1.LinkColor = System.Drawing.Color.FromArgb(1, 106, 231);
            this.linkLabel1.Location = new System.Drawing.Point(104, 66);
            this.linkLabel1.Name = EncryptedResourceLoader.LookupString(21418);
            this.linkLabel1.Size = new System.Drawing.Size(277, 26);
            this.linkLabel1.TabIndex = 12;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = EncryptedResourceLoader.LookupString(21469);
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.tbEnvironment);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = EncryptedResourceLoader.LookupString(21307);
            this.tabPage3.Size = new System.Drawing.Size(413, 419);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = EncryptedResourceLoader.LookupString(21292);
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tbEnvironment
            // 
            this.tbEnvironment.BackColor = System.Drawing.SystemColors.Window;
            this.tbEnvironment.Location = new System.Drawing.Point(16, 16);
            this.tbEnvironment.Multiline = true;
            this.tbEnvironment.Name = EncryptedResourceLoader.LookupString(21327);
            this.tbEnvironment.ReadOnly = true;
            this.tbEnvironment.Size = new System.Drawing.Size(382, 387);
            this.tbEnvironment.TabIndex = 10;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 510);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject(EncryptedResourceLoader.LookupString(21360))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = EncryptedResourceLoader.LookupString(21371);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = EncryptedResourceLoader.LookupString(21345);
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TextBox tbKey;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button buttonLicense;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxStatus;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PropertyGrid pgLicenses;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.TextBox tbEnvironment;
        private System.Windows.Forms.ListView lvLicenses;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Button buttonMailKeyrequest;
        private System.Windows.Forms.Label label3;
    }
}
