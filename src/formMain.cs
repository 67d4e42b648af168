/*
 * Windows Forms dialog that writes setup files into a chosen folder: an empty .dsm and a .rgu
 * named after the UUID, an option.xml, one .lnk file per mapped executable, and lines appended to
 * initflashfiles.txt. Browse scans the folder, sets four flags recording which of those files
 * already exist, disables the matching groups and lists every file found. Map moves selected names
 * from that list into shortcutList rows holding executable, shortcut name and tree path, and
 * Remove moves them back. Generate reads the flags to skip existing files, turns each row into a
 * .lnk file plus initflashfiles.txt lines, then resets the form and draws a new UUID.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace OEM_Helper
{
	public class formMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem menuFile;
		private System.Windows.Forms.ToolStripMenuItem menuFileExit;
		private System.Windows.Forms.ToolStripMenuItem menuAbout;
		private System.Windows.Forms.FolderBrowserDialog oemFolderDialog;
		private System.Windows.Forms.TextBox oemPathTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Button generateButton;
		private System.Windows.Forms.GroupBox groupOption;
		private System.Windows.Forms.TextBox oemNameTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox oemDescTextBox;
		private System.Windows.Forms.CheckBox oemEnableCheckBox;
		private System.Windows.Forms.GroupBox groupDSM;
		/// <summary>
		/// Set by browseButton_Click from checkFileExists and read by generateButton_Click, where
		/// true means that file is skipped. They start false, so a Generate with no Browse writes
		/// every part, and only the next Browse changes them.
		/// </summary>
		private bool _dsmBool = false;
		private bool _optionBool = false;
		private bool _initBool = false;
		private bool _rguBool = false;
		private System.Windows.Forms.GroupBox groupRGU;
		private System.Windows.Forms.GroupBox groupInitFlash;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox oemRGUReg;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TreeView menuTreeView;
		private System.Windows.Forms.Button addNewButton;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ListView shortcutList;
		private System.Windows.Forms.Button mapButton;
		private System.Windows.Forms.ListBox exeListView;
		private System.Windows.Forms.TextBox menuNewItemTextBox;
		private System.Windows.Forms.TextBox oemUUIDTextBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button exitButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button newGUIDButton;
		private System.Windows.Forms.ColumnHeader exeName;
		private System.Windows.Forms.ColumnHeader shortcutName;
		private System.Windows.Forms.ColumnHeader shortcutFullPath;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button selectNoneButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public formMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Games");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Programs", new System.Windows.Forms.TreeNode[] {
            treeNode1});
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Start Menu", new System.Windows.Forms.TreeNode[] {
            treeNode2});
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Startup");
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.oemFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.oemPathTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.generateButton = new System.Windows.Forms.Button();
            this.groupOption = new System.Windows.Forms.GroupBox();
            this.oemNameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.oemDescTextBox = new System.Windows.Forms.TextBox();
            this.oemEnableCheckBox = new System.Windows.Forms.CheckBox();
            this.groupDSM = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupRGU = new System.Windows.Forms.GroupBox();
            this.oemRGUReg = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupInitFlash = new System.Windows.Forms.GroupBox();
            this.selectNoneButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.menuNewItemTextBox = new System.Windows.Forms.TextBox();
            this.exeListView = new System.Windows.Forms.ListBox();
            this.shortcutList = new System.Windows.Forms.ListView();
            this.exeName = new System.Windows.Forms.ColumnHeader();
            this.shortcutName = new System.Windows.Forms.ColumnHeader();
            this.shortcutFullPath = new System.Windows.Forms.ColumnHeader();
            this.mapButton = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.addNewButton = new System.Windows.Forms.Button();
            this.menuTreeView = new System.Windows.Forms.TreeView();
            this.oemUUIDTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.exitButton = new System.Windows.Forms.Button();
            this.newGUIDButton = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.menuStrip1.SuspendLayout();
            this.groupOption.SuspendLayout();
            this.groupDSM.SuspendLayout();
            this.groupRGU.SuspendLayout();
            this.groupInitFlash.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFile,
            this.menuAbout});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(700, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // menuFile
            // 
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFileExit});
            this.menuFile.Name = "menuFile";
            this.menuFile.Size = new System.Drawing.Size(35, 20);
            this.menuFile.Text = "&File";
            // 
            // menuFileExit
            // 
            this.menuFileExit.Name = "menuFileExit";
            this.menuFileExit.Size = new System.Drawing.Size(103, 22);
            this.menuFileExit.Text = "E&xit";
            this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
            // 
            // menuAbout
            // 
            this.menuAbout.Name = "menuAbout";
            this.menuAbout.Size = new System.Drawing.Size(48, 20);
            this.menuAbout.Text = "&About";
            this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
            // 
            // oemPathTextBox
            // 
            this.oemPathTextBox.Location = new System.Drawing.Point(33, 97);
            this.oemPathTextBox.Name = "oemPathTextBox";
            this.oemPathTextBox.Size = new System.Drawing.Size(440, 20);
            this.oemPathTextBox.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(30, 81);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(105, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Existing OEM Folder:";
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(479, 94);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(63, 23);
            this.browseButton.TabIndex = 8;
            this.browseButton.Text = "Browse...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // generateButton
            // 
            this.generateButton.Location = new System.Drawing.Point(305, 486);
            this.generateButton.Name = "generateButton";
            this.generateButton.Size = new System.Drawing.Size(75, 23);
            this.generateButton.TabIndex = 9;
            this.generateButton.Text = "Generate";
            this.generateButton.UseVisualStyleBackColor = true;
            this.generateButton.Click += new System.EventHandler(this.generateButton_Click);
            // 
            // groupOption
            // 
            this.groupOption.Controls.Add(this.oemNameTextBox);
            this.groupOption.Controls.Add(this.label1);
            this.groupOption.Controls.Add(this.label2);
            this.groupOption.Controls.Add(this.oemDescTextBox);
            this.groupOption.Controls.Add(this.oemEnableCheckBox);
            this.groupOption.Location = new System.Drawing.Point(33, 319);
            this.groupOption.Name = "groupOption";
            this.groupOption.Size = new System.Drawing.Size(253, 141);
            this.groupOption.TabIndex = 10;
            this.groupOption.TabStop = false;
            this.groupOption.Text = "Option XML File";
            // 
            // oemNameTextBox
            // 
            this.oemNameTextBox.Location = new System.Drawing.Point(9, 41);
            this.oemNameTextBox.Name = "oemNameTextBox";
            this.oemNameTextBox.Size = new System.Drawing.Size(225, 20);
            this.oemNameTextBox.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "OEM Name:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 67);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "OEM Description:";
            // 
            // oemDescTextBox
            // 
            this.oemDescTextBox.Location = new System.Drawing.Point(9, 83);
            this.oemDescTextBox.Name = "oemDescTextBox";
            this.oemDescTextBox.Size = new System.Drawing.Size(225, 20);
            this.oemDescTextBox.TabIndex = 9;
            // 
            // oemEnableCheckBox
            // 
            this.oemEnableCheckBox.AutoSize = true;
            this.oemEnableCheckBox.Location = new System.Drawing.Point(9, 112);
            this.oemEnableCheckBox.Name = "oemEnableCheckBox";
            this.oemEnableCheckBox.Size = new System.Drawing.Size(108, 17);
            this.oemEnableCheckBox.TabIndex = 10;
            this.oemEnableCheckBox.Text = "Enable by default";
            this.oemEnableCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupDSM
            // 
            this.groupDSM.Controls.Add(this.label4);
            this.groupDSM.Location = new System.Drawing.Point(33, 128);
            this.groupDSM.Name = "groupDSM";
            this.groupDSM.Size = new System.Drawing.Size(253, 43);
            this.groupDSM.TabIndex = 11;
            this.groupDSM.TabStop = false;
            this.groupDSM.Text = "DSM File";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(185, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "DSM file will be created automatically.";
            // 
            // groupRGU
            // 
            this.groupRGU.Controls.Add(this.oemRGUReg);
            this.groupRGU.Controls.Add(this.label5);
            this.groupRGU.Location = new System.Drawing.Point(33, 182);
            this.groupRGU.Name = "groupRGU";
            this.groupRGU.Size = new System.Drawing.Size(253, 128);
            this.groupRGU.TabIndex = 12;
            this.groupRGU.TabStop = false;
            this.groupRGU.Text = "RGU File";
            // 
            // oemRGUReg
            // 
            this.oemRGUReg.Location = new System.Drawing.Point(13, 33);
            this.oemRGUReg.Multiline = true;
            this.oemRGUReg.Name = "oemRGUReg";
            this.oemRGUReg.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.oemRGUReg.Size = new System.Drawing.Size(221, 84);
            this.oemRGUReg.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 17);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(154, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Paste your registry entries here:";
            // 
            // groupInitFlash
            // 
            this.groupInitFlash.Controls.Add(this.selectNoneButton);
            this.groupInitFlash.Controls.Add(this.removeButton);
            this.groupInitFlash.Controls.Add(this.menuNewItemTextBox);
            this.groupInitFlash.Controls.Add(this.exeListView);
            this.groupInitFlash.Controls.Add(this.shortcutList);
            this.groupInitFlash.Controls.Add(this.mapButton);
            this.groupInitFlash.Controls.Add(this.label6);
            this.groupInitFlash.Controls.Add(this.addNewButton);
            this.groupInitFlash.Controls.Add(this.menuTreeView);
            this.groupInitFlash.Location = new System.Drawing.Point(305, 128);
            this.groupInitFlash.Name = "groupInitFlash";
            this.groupInitFlash.Size = new System.Drawing.Size(372, 352);
            this.groupInitFlash.TabIndex = 13;
            this.groupInitFlash.TabStop = false;
            this.groupInitFlash.Text = "InitFlash File";
            // 
            // selectNoneButton
            // 
            this.selectNoneButton.Location = new System.Drawing.Point(11, 174);
            this.selectNoneButton.Name = "selectNoneButton";
            this.selectNoneButton.Size = new System.Drawing.Size(75, 23);
            this.selectNoneButton.TabIndex = 25;
            this.selectNoneButton.Text = "Select None";
            this.selectNoneButton.UseVisualStyleBackColor = true;
            this.selectNoneButton.Click += new System.EventHandler(this.selectNoneButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(11, 319);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(75, 23);
            this.removeButton.TabIndex = 23;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // menuNewItemTextBox
            // 
            this.menuNewItemTextBox.Location = new System.Drawing.Point(290, 177);
            this.menuNewItemTextBox.Name = "menuNewItemTextBox";
            this.menuNewItemTextBox.Size = new System.Drawing.Size(63, 20);
            this.menuNewItemTextBox.TabIndex = 22;
            // 
            // exeListView
            // 
            this.exeListView.FormattingEnabled = true;
            this.exeListView.Location = new System.Drawing.Point(11, 75);
            this.exeListView.Name = "exeListView";
            this.exeListView.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.exeListView.Size = new System.Drawing.Size(203, 95);
            this.exeListView.TabIndex = 21;
            // 
            // shortcutList
            // 
            this.shortcutList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.exeName,
            this.shortcutName,
            this.shortcutFullPath});
            this.shortcutList.FullRowSelect = true;
            this.shortcutList.Location = new System.Drawing.Point(11, 216);
            this.shortcutList.Name = "shortcutList";
            this.shortcutList.Size = new System.Drawing.Size(342, 97);
            this.shortcutList.TabIndex = 20;
            this.shortcutList.UseCompatibleStateImageBehavior = false;
            this.shortcutList.View = System.Windows.Forms.View.Details;
            // 
            // exeName
            // 
            this.exeName.Text = "Executable";
            this.exeName.Width = 80;
            // 
            // shortcutName
            // 
            this.shortcutName.Text = "Shortcut Name";
            this.shortcutName.Width = 110;
            // 
            // shortcutFullPath
            // 
            this.shortcutFullPath.Text = "Shortcut Path";
            this.shortcutFullPath.Width = 80;
            // 
            // mapButton
            // 
            this.mapButton.Location = new System.Drawing.Point(128, 174);
            this.mapButton.Name = "mapButton";
            this.mapButton.Size = new System.Drawing.Size(86, 23);
            this.mapButton.TabIndex = 18;
            this.mapButton.Text = "Map Selected";
            this.mapButton.UseVisualStyleBackColor = true;
            this.mapButton.Click += new System.EventHandler(this.mapButton_Click);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 30);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(229, 42);
            this.label6.TabIndex = 17;
            this.label6.Text = "Shortcuts mappings:  select an EXE and choose where the shortcut should be copied" +
                " to from the list on the right:";
            // 
            // addNewButton
            // 
            this.addNewButton.Location = new System.Drawing.Point(246, 176);
            this.addNewButton.Name = "addNewButton";
            this.addNewButton.Size = new System.Drawing.Size(38, 23);
            this.addNewButton.TabIndex = 15;
            this.addNewButton.Text = "Add";
            this.addNewButton.UseVisualStyleBackColor = true;
            this.addNewButton.Click += new System.EventHandler(this.addNewButton_Click);
            // 
            // menuTreeView
            // 
            this.menuTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.menuTreeView.Location = new System.Drawing.Point(246, 76);
            this.menuTreeView.Name = "menuTreeView";
            treeNode1.Name = "Games";
            treeNode1.Text = "Games";
            treeNode2.Name = "Programs";
            treeNode2.Text = "Programs";
            treeNode3.Checked = true;
            treeNode3.Name = "Start Menu";
            treeNode3.Text = "Start Menu";
            treeNode4.Name = "Startup";
            treeNode4.Text = "Startup";
            this.menuTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode3,
            treeNode4});
            this.menuTreeView.Size = new System.Drawing.Size(107, 94);
            this.menuTreeView.TabIndex = 14;
            // 
            // oemUUIDTextBox
            // 
            this.oemUUIDTextBox.Location = new System.Drawing.Point(33, 49);
            this.oemUUIDTextBox.Name = "oemUUIDTextBox";
            this.oemUUIDTextBox.Size = new System.Drawing.Size(440, 20);
            this.oemUUIDTextBox.TabIndex = 15;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(30, 33);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(64, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "OEM UUID:";
            // 
            // exitButton
            // 
            this.exitButton.BackColor = System.Drawing.SystemColors.Control;
            this.exitButton.Location = new System.Drawing.Point(537, 487);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(140, 23);
            this.exitButton.TabIndex = 16;
            this.exitButton.Text = "I don\'t have time for this!";
            this.exitButton.UseVisualStyleBackColor = false;
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // newGUIDButton
            // 
            this.newGUIDButton.Location = new System.Drawing.Point(479, 49);
            this.newGUIDButton.Name = "newGUIDButton";
            this.newGUIDButton.Size = new System.Drawing.Size(79, 23);
            this.newGUIDButton.TabIndex = 17;
            this.newGUIDButton.Text = "New UUID";
            this.newGUIDButton.UseVisualStyleBackColor = true;
            this.newGUIDButton.Click += new System.EventHandler(this.newGUIDButton_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // formMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 522);
            this.Controls.Add(this.newGUIDButton);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.oemUUIDTextBox);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.groupInitFlash);
            this.Controls.Add(this.groupRGU);
            this.Controls.Add(this.groupDSM);
            this.Controls.Add(this.groupOption);
            this.Controls.Add(this.generateButton);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.oemPathTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "OEM Helper (version OEM R4)";
            this.Load += new System.EventHandler(this.formMain_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupOption.ResumeLayout(false);
            this.groupOption.PerformLayout();
            this.groupDSM.ResumeLayout(false);
            this.groupDSM.PerformLayout();
            this.groupRGU.ResumeLayout(false);
            this.groupRGU.PerformLayout();
            this.groupInitFlash.ResumeLayout(false);
            this.groupInitFlash.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("OEM Helper by Cynerel (ver OEM_R4)\nMade for CalneVel.com.");
		}

		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			// Both lists are cleared whatever the dialog returns. On Cancel, SelectedPath keeps
			// its earlier value, so a folder picked before is scanned again.
			oemFolderDialog.ShowDialog();

			exeListView.Items.Clear();
			shortcutList.Items.Clear();

			if (oemFolderDialog.SelectedPath.Trim().Length > 0)
			{
				string OEMfullpath = oemFolderDialog.SelectedPath.Trim();
				oemPathTextBox.Text = OEMfullpath;

				// The .dsm and .rgu checks are wildcards, so any file with that extension counts,
				// even one named after a different UUID; the other two match exact file names.
				_dsmBool = checkFileExists(OEMfullpath, "*.dsm");
				_rguBool = checkFileExists(OEMfullpath, "*.rgu");
				_optionBool = checkFileExists(OEMfullpath, "option.xml");
				_initBool = checkFileExists(OEMfullpath, "initflashfiles.txt");

				if (_dsmBool)
					groupDSM.Text = "DSM file already exist, skipping.";
				else 
					groupDSM.Text = "DSM File";

				if (_rguBool)
					groupRGU.Text = "RGU file already exist, skipping.";
				else 
					groupRGU.Text = "RGU File";

				if (_optionBool)
					groupOption.Text = "option.xml file already exist, skipping.";
				else 
					groupOption.Text = "Option XML File";

				if (_initBool)
					groupInitFlash.Text = "initflashfile.txt file already exist, skipping.";
				else 
					groupInitFlash.Text = "InitFlash File";

				// A group whose file exists is disabled, so its inputs can't be edited for that
				// folder.
				groupDSM.Enabled = (!_dsmBool) ? true : false;
				groupRGU.Enabled = (!_rguBool) ? true : false;
				groupOption.Enabled = (!_optionBool) ? true : false;
				groupInitFlash.Enabled = (!_initBool) ? true : false;

				// GetFiles with no pattern returns every file in the top folder only, not just
				// executables, so any file can be mapped.
				string[] exelist = Directory.GetFiles(OEMfullpath);
				for (int i=0;i<exelist.Length;i++)
				{
					string _fullpath = exelist[i];
					// Only the file name is kept, whatever the platform's separator, and every
					// file in the folder is listed.
					exeListView.Items.Add(Path.GetFileName(_fullpath));
				}
			}
		}

		/// <summary>
		/// Returns true when the pattern matches at least one file directly in path; subfolders are
		/// not searched.
		/// </summary>
		private bool checkFileExists(string path, string filter)
		{
			if(System.IO.Directory.GetFiles(path, filter).Length > 0) // at least one found
				return true;
			else
				return false; // no files found
		}

		private string createUUID()
		{
			// Guid.ToString() gives the hyphenated form of 32 hex digits in groups of 8-4-4-4-12,
			// with no braces. The same string names the .dsm and .rgu files and fills the Guid
			// element of option.xml.
			return Guid.NewGuid().ToString();
		}

		private string writeXML(string oemName, string oemDescription, bool checkDefault, string UUID)
		{
			StringBuilder XMLContent = new StringBuilder();
			XMLContent.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r");
			XMLContent.Append("<Items>\n");
			// The bool is concatenated as "True" or "False". SecurityElement.Escape turns <, >, &,
			// " and ' into entities, so a name A&B is written as A&amp;B. The UUID is inserted as
			// it stands.
			XMLContent.Append("\t<Item name=\"" + System.Security.SecurityElement.Escape(oemName) + "\" group=\"OEM\" checked=\"" + checkDefault+ "\">\n");
			XMLContent.Append("\t\t<Tip>" + System.Security.SecurityElement.Escape(oemDescription) + "</Tip>\n");
			XMLContent.Append("\t\t<Guid type=\"p\">" + UUID + "</Guid>\n");
			XMLContent.Append("\t</Item>\n");
			XMLContent.Append("</Items>\n");
			return XMLContent.ToString();
		}

		private void generateButton_Click(object sender, System.EventArgs e)
		{
			string l_oemDir = oemPathTextBox.Text.Trim();
			string l_oemUUID = oemUUIDTextBox.Text.Trim();

			// The three checks run in order, and the first empty field shows a warning and returns
			// before any file is touched. Name and description are only checked later, inside the
			// option.xml step.
			if (oemUUIDTextBox.Text.Trim().Length <= 0)
			{
				MessageBox.Show("UUID cannot be empty!", "UUID is empty",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			if (l_oemDir.Length <=0)
			{
				MessageBox.Show("OEM Directory cannot be empty!", "Folder is empty",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			if (oemRGUReg.Text.Trim().Length <= 0)
			{
				MessageBox.Show("RGU file content can't be empty!\nIt must contain at least the line REGEDIT4.", "RGU is empty",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			try 
			{
				generateButton.Enabled = false;
				// The path is re-read from the text box, which may have been edited after Browse;
				// the skip flags still come from the last folder scanned.
				if(System.IO.Directory.Exists(oemPathTextBox.Text.Trim()))
				{
					// File.Create returns an open stream; closing it at once leaves a zero-length
					// file.
					if(!_dsmBool)
						System.IO.File.Create(l_oemDir + "\\" + l_oemUUID + ".dsm").Close();
				
					if(!_rguBool)
					{
						// Encoding.Unicode is UTF-16 little-endian. The append flag is false, so
						// an existing file of that name is overwritten.
						writeToFile(l_oemDir + "\\" + l_oemUUID + ".rgu", oemRGUReg.Text.Trim() + "\r\n", Encoding.Unicode);
					}

					if(!_optionBool)
					{
						// An empty name or description only warns. option.xml is skipped, but
						// shortcuts are still written, the form is reset and the success message
						// is shown.
						if (oemNameTextBox.Text.Trim().Length <= 0)
						{
							MessageBox.Show("OEM Name cannot be empty!", "Folder is empty",MessageBoxButtons.OK , MessageBoxIcon.Warning);
						}
						else if (oemDescTextBox.Text.Trim().Length <= 0)
						{
							MessageBox.Show("OEM Description cannot be empty!", "Folder is empty",MessageBoxButtons.OK , MessageBoxIcon.Warning);
						}
						else
						{
							writeToFile(l_oemDir + "\\option.xml", writeXML(  oemNameTextBox.Text.Trim(), oemDescTextBox.Text.Trim(), oemEnableCheckBox.Checked, l_oemUUID), Encoding.UTF8);
						}
					}

					// Each row holds the executable name in Text, the shortcut name in SubItems[1]
					// and the tree path in SubItems[2].
					foreach (ListViewItem exeItem in shortcutList.Items) 
					{
						// For executable foo.exe with shortcut name Foo, this writes Foo.lnk
						// containing 41#"\Windows\foo.exe". Only the file name is kept, whatever
						// folder it came from.
						writeToFile(l_oemDir + "\\" + exeItem.SubItems[1].Text.Trim()+ ".lnk", "41#\"" + @"\Windows\" + exeItem.Text + "\"", Encoding.Default);

						// Built-in names and empty segments are skipped, compared without regard
						// to case through ToUpper. Each other segment is linked to the segment
						// before it; for example, "Start Menu\Programs\Tools" appends
						// Directory("Programs"):-Directory("Tools"). Every row appends its own
						// lines, so two rows under Tools append that line twice.
						string[] directoryNames = exeItem.SubItems[2].Text.Split('\\');
						for (int i=0;i< directoryNames.Length;i++)
						{
							string currentDirectory = directoryNames[i].Trim();
							if(! (currentDirectory == "" || currentDirectory.ToUpper() == "START MENU" || 
								currentDirectory.ToUpper() == "PROGRAMS" || currentDirectory.ToUpper() == "GAMES" || 
								currentDirectory.ToUpper() == "STARTUP" || currentDirectory.ToUpper() == "WINDOWS"))
							{
								// In append mode the first write creates the file. StreamWriter
								// writes the UTF-16 byte order mark only at the start of an empty
								// stream, so later appends add none.
								writeToFile(l_oemDir + @"\initflashfiles.txt", 
									"Directory(\"" + directoryNames[i-1] + "\"" + ")" + @":-" + @"Directory(""" + currentDirectory + @""")"+"\r\n", Encoding.Unicode, true);
							}
						}

						// For row Foo under "Start Menu\Programs\Tools" this appends
						// Directory("\Windows\Start Menu\Programs\Tools"):-File("Foo.lnk",
						// "\Windows\Foo.lnk").
						writeToFile(l_oemDir + @"\initflashfiles.txt", 
							@"Directory(""\Windows\"+exeItem.SubItems[2].Text + @""")" + ":-" + @"File(""" + exeItem.SubItems[1].Text + @".lnk"", ""\Windows\"+exeItem.SubItems[1].Text+ @".lnk"")"+"\r\n", Encoding.Unicode, true);
					}
					
					//Clean up all forms
					oemNameTextBox.Text="";
					oemDescTextBox.Text="";
					oemPathTextBox.Text="";
					// Same default text that formMain_Load sets.
					oemRGUReg.Text="REGEDIT4\r\n\r\n";
					oemEnableCheckBox.Checked = false;
					oemUUIDTextBox.Text = createUUID();

					exeListView.Items.Clear();
					shortcutList.Items.Clear();


					menuTreeView.SelectedNode = null;
					groupDSM.Enabled = true;
					groupRGU.Enabled = true;
					groupOption.Enabled = true;
					groupInitFlash.Enabled = true;
					MessageBox.Show("OEM files: rgu, dsm and option.xml had been created.", "Success", MessageBoxButtons.OK , MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show("OEM Directory doesn't exist!", "Folder not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			catch(Exception ex)
			{
				// Files written before the exception stay on disk. The finally block still runs
				// and re-enables the button.
				MessageBox.Show("Please report the error and clean up your OEM :)!\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Application.Exit();
			}
			finally
			{
				generateButton.Enabled = true;
			}
		}

		private void writeToFile(string filename, string content, Encoding encode)
		{
			writeToFile(filename, content, encode, false);
		}

		private void writeToFile(string filename, string content, Encoding encode, bool append)
		{
			// A new writer is opened and closed on each call, so no handle stays open between
			// writes. With append set to false the file is replaced; with true the content is
			// added at the end, or the file is created.
			StreamWriter sw = new StreamWriter(filename, append, encode);
			sw.Write(content);
			sw.Flush();
			sw.Close();
		}

		private void formMain_Load(object sender, System.EventArgs e)
		{
			// Limits browsing to the desktop namespace and everything under it.
			oemFolderDialog.RootFolder= Environment.SpecialFolder.Desktop;
			oemRGUReg.Text="REGEDIT4\r\n\r\n";
			// Node 0 is Start Menu, so Programs and Games become visible while Startup stays
			// collapsed.
			menuTreeView.Nodes[0].ExpandAll();
			oemUUIDTextBox.Text = createUUID();
		}

		private void mapButton_Click(object sender, System.EventArgs e)
		{
			if (exeListView.SelectedItem == null)
			{
				MessageBox.Show("Please selete an exe from the list.", "Exe not selected",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			if (menuTreeView.SelectedNode == null)
			{
				MessageBox.Show("Please select an shortcut mapping from the list.", "Mapping not selected",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			string selectedEXE = "";

			TreeNode node = menuTreeView.SelectedNode;
			// With one selection the user is asked for a shortcut name, prefilled with the file
			// name without its extension, and a blank answer falls back to that name. With several
			// selections no question is asked and each name without its extension is used.
			if (exeListView.SelectedItems.Count == 1)
			{
				selectedEXE = exeListView.SelectedItem.ToString();
				string newshortcutName = InputBox.Show("Do you want to rename the EXE?","Rename EXE", Path.GetFileNameWithoutExtension(selectedEXE));

				ListViewItem item = new ListViewItem(	selectedEXE	);
				item.SubItems.Add(			newshortcutName.Trim().Length <= 0 ? Path.GetFileNameWithoutExtension(selectedEXE) : newshortcutName.Trim() ); 
				// Builds the path from the tree's FullPath, which uses a backslash separator. For
				// example, Games gives "Start Menu\Programs\Games". A root node gives
				// "Start Menu" or "Startup"; Generate puts "\Windows\" before it.
				item.SubItems.Add(node.FullPath);
				shortcutList.Items.Add(item);
				exeListView.Items.Remove(selectedEXE);
			}
			else
			{
				// Names are collected first and removed after the loop, because removing items
				// while enumerating SelectedItems would change that collection mid-loop.
				ArrayList removeList = new ArrayList();
				foreach (string exeFilename in exeListView.SelectedItems)
				{
					selectedEXE = exeFilename.Trim();
					ListViewItem item = new ListViewItem(	selectedEXE	);
					item.SubItems.Add(										Path.GetFileNameWithoutExtension(selectedEXE) ); 
					item.SubItems.Add(node.FullPath);
					shortcutList.Items.Add(item);
					removeList.Add(selectedEXE);
				}
				foreach (string filename in removeList)
				{
					exeListView.Items.Remove(filename);	
				}
			}
			// Clearing the tree selection means every mapping needs a fresh location choice.
			menuTreeView.SelectedNode = null;
		}

		private void addNewButton_Click(object sender, System.EventArgs e)
		{
			if (menuTreeView.SelectedNode == null)
			{
				MessageBox.Show("Please select a parent for new menu.", "Parent not selected",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			if(menuNewItemTextBox.Text.Trim().Length<=0)
			{
				MessageBox.Show("Please type a label for new menu.", "Menu label missing",MessageBoxButtons.OK , MessageBoxIcon.Warning);
				return;
			}

			// The new node becomes part of FullPath for later mappings, so its label turns into a
			// Directory line at Generate. Duplicate labels are not checked.
			TreeNode newNode = new TreeNode(menuNewItemTextBox.Text.Trim());
			menuTreeView.SelectedNode.Nodes.Add(newNode);
			menuTreeView.SelectedNode.Expand();
			menuNewItemTextBox.Text = "";


		}

		private void exitButton_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
			// Only the executable name goes back to the left list; the chosen shortcut name and
			// path are dropped.
			foreach (ListViewItem item in shortcutList.SelectedItems)
			{
				exeListView.Items.Add(item.Text);
				item.Remove();
			}


		}

		private void newGUIDButton_Click(object sender, System.EventArgs e)
		{
			oemUUIDTextBox.Text = createUUID();
		}

		private void selectNoneButton_Click(object sender, System.EventArgs e)
		{
			// Setting SelectedItem to null clears the whole selection in the multi-select list.
			exeListView.SelectedItem = null;
		}
	}
}
