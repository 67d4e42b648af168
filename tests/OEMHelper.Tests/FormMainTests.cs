/*
 * Tests the main form through its real controls. Each test gets a fresh form and its own temp
 * folder, sets text boxes, tree and list selections, then clicks buttons by control name and
 * checks the dialog titles, the control state and the files on disk. The click helper runs the
 * closer timer only while a button's handler runs, so any dialog that handler opens is recorded
 * and dismissed, and the call can return. browse seeds the folder and points the form at it, map
 * moves files onto a tree node, and row reads back one mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace OEM_Helper.Tests
{
	/// <summary>
	/// Drives the real form as the program runs it. A timer closes every dialog that opens
	/// over it, noting its title; the rename prompt gets the answer typed first, or Cancel.
	/// </summary>
	public class FormMainTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance per test, so every test starts from a newly
		/// constructed form.
		/// </summary>
		private formMain form = new formMain();
		/// <summary>
		/// This is the Windows Forms timer, whose Tick is raised from the message loop that a modal
		/// dialog pumps, so it fires while PerformClick is still blocked inside the dialog.
		/// </summary>
		private Timer closer = new Timer();
		/// <summary>
		/// Titles in the order the timer met the dialogs; a dialog without a title adds an empty
		/// string, as the About test expects.
		/// </summary>
		private List<string> dialogs = new List<string>();
		/// <summary>
		/// Null means the rename prompt is closed, which InputBox.Show turns into an empty answer.
		/// </summary>
		private string answer = null;
		/// <summary>
		/// The "N" format gives 32 hex digits with no dashes, so parallel or repeated runs never
		/// share a folder.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), "oem-" + Guid.NewGuid().ToString("N"));

		public FormMainTests()
		{
			Directory.CreateDirectory(folder);
			// Checks for open dialogs every 100 ms while a click is in progress.
			closer.Interval = 100;
			closer.Tick += closeDialogs;
			// Showing the form puts it in Application.OpenForms, which closeDialogs then filters
			// out by reference.
			form.Show();
		}

		public void Dispose()
		{
			closer.Dispose();
			form.Dispose();
			// Recursive delete also removes generated output and the directory made by the failure
			// test.
			Directory.Delete(folder, true);
		}

		private void closeDialogs(object sender, EventArgs e)
		{
			// ToArray takes a snapshot, because closing a dialog removes it from OpenForms during
			// the loop.
			foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
			{
				dialogs.Add(dialog.Text);
				// The first text box marks an input prompt; it is answered only when answer is
				// set, otherwise the dialog is simply closed.
				TextBox box = dialog.Controls.OfType<TextBox>().FirstOrDefault();
				if (box != null && answer != null)
				{
					box.Text = answer;
					((Button)dialog.AcceptButton).PerformClick();
				}
				else
					dialog.Close();
			}
		}

		/// <summary>
		/// Searches nested containers too; an unknown name throws on [0] and a wrong type throws on
		/// the cast, failing the test.
		/// </summary>
		private T find<T>(string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		private void click(string name)
		{
			// The timer runs only around the click, so nothing is closed between the test's own
			// steps.
			closer.Start();
			find<Button>(name).PerformClick();
			closer.Stop();
		}

		private TreeView tree { get { return find<TreeView>("menuTreeView"); } }
		private ListBox files { get { return find<ListBox>("exeListView"); } }
		private ListView mappings { get { return find<ListView>("shortcutList"); } }

		// The folder dialog is cancelled by the timer and keeps the path set here.
		private void browse(params string[] names)
		{
			foreach (string name in names)
				File.WriteAllText(Path.Combine(folder, name), "keep");
			// The dialog sits in a private field, so reflection is the only way to preset its
			// path.
			FolderBrowserDialog dialog = (FolderBrowserDialog)typeof(formMain).GetField("oemFolderDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			dialog.SelectedPath = folder;
			click("browseButton");
			// Dialogs raised while browsing are dropped so each test asserts only on its own.
			dialogs.Clear();
		}

		private void map(TreeNode node, params string[] names)
		{
			// IndexOf gives -1 for a name not in the list, and SetSelected then throws.
			foreach (string name in names)
				files.SetSelected(files.Items.IndexOf(name), true);
			// Null is allowed here so the missing-node warning can be tested.
			tree.SelectedNode = node;
			click("mapButton");
		}

		private string[] row(int index)
		{
			// Columns come back as file name, shortcut name, target folder, matching the expected
			// arrays below.
			return mappings.Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
		}

		[Fact]
		public void StartShowsNewUuidRegeditAndGames()
		{
			Assert.Equal("OEM Helper (version OEM R4)", form.Text);
			// Guid.Parse throws on anything that is not a GUID, which fails the test.
			Guid.Parse(find<TextBox>("oemUUIDTextBox").Text);
			Assert.Equal("REGEDIT4\r\n\r\n", find<TextBox>("oemRGUReg").Text);
			Assert.True(tree.Nodes[0].Nodes[0].IsExpanded, "Games is visible under Programs");
		}

		[Fact]
		public void NewUuidPutsAnotherGuid()
		{
			string before = find<TextBox>("oemUUIDTextBox").Text;
			click("newGUIDButton");
			Assert.NotEqual(before, find<TextBox>("oemUUIDTextBox").Text);
			Guid.Parse(find<TextBox>("oemUUIDTextBox").Text);
		}

		[Fact]
		public void BrowseListsNamesAndSkipsExistingFiles()
		{
			// Any file of these kinds disables its group, even though old.dsm and old.rgu do not
			// match the form's UUID.
			string[] existing = { "old.dsm", "old.rgu", "option.xml", "initflashfiles.txt" };
			string[] all = existing.Concat(new[] { "app.exe" }).OrderBy(n => n).ToArray();
			browse(all);
			Assert.Equal(folder, find<TextBox>("oemPathTextBox").Text);
			Assert.Equal(all, files.Items.Cast<string>().OrderBy(n => n));
			foreach (string group in new[] { "groupDSM", "groupRGU", "groupOption", "groupInitFlash" })
			{
				Assert.False(find<GroupBox>(group).Enabled, group);
				Assert.EndsWith("already exist, skipping.", find<GroupBox>(group).Text);
			}

			find<TextBox>("oemNameTextBox").Text = "Name";
			find<TextBox>("oemDescTextBox").Text = "Description";
			click("generateButton");
			Assert.Equal(new[] { "Success" }, dialogs);
			Assert.Equal(all, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
			// Every file still holds "keep", so generate overwrote nothing and added nothing.
			Assert.All(Directory.GetFiles(folder), f => Assert.Equal("keep", File.ReadAllText(f)));
		}

		[Fact]
		public void AddPutsAFolderUnderTheSelectedNode()
		{
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			// The label is trimmed, so " Tools " becomes a node "Tools" after Games, and the box
			// is cleared.
			find<TextBox>("menuNewItemTextBox").Text = " Tools ";
			click("addNewButton");
			Assert.Equal(new[] { "Games", "Tools" }, tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal("", find<TextBox>("menuNewItemTextBox").Text);
		}

		[Fact]
		public void AddWarnsWithoutNodeOrLabel()
		{
			tree.SelectedNode = null;
			find<TextBox>("menuNewItemTextBox").Text = "Tools";
			click("addNewButton");
			tree.SelectedNode = tree.Nodes[1];
			find<TextBox>("menuNewItemTextBox").Text = " ";
			click("addNewButton");
			Assert.Equal(new[] { "Parent not selected", "Menu label missing" }, dialogs);
			Assert.Empty(tree.Nodes[1].Nodes);
			// Games keeps only its existing child; neither warning added a node.
			Assert.Single(tree.Nodes[0].Nodes[0].Nodes);
		}

		[Fact]
		public void MapOneFileAsksForTheShortcutName()
		{
			browse("app.exe", "game.exe", "setup");
			// Applies only to the first map; the later prompts are closed, so the name falls back
			// to the file name without its extension, or the whole name when there is none.
			answer = "My App";
			map(tree.Nodes[1], "app.exe");
			answer = null;
			map(tree.Nodes[0].Nodes[0].Nodes[0], "game.exe");
			map(tree.Nodes[1], "setup");
			Assert.Equal(new[] { "Rename EXE", "Rename EXE", "Rename EXE" }, dialogs);
			Assert.Equal(new[] { "app.exe", "My App", "Startup" }, row(0));
			// The Games node under Programs under Start Menu maps to the folder path built from
			// those labels; the second root is Startup.
			Assert.Equal(new[] { "game.exe", "game", @"Start Menu\Programs\Games" }, row(1));
			Assert.Equal(new[] { "setup", "setup", "Startup" }, row(2));
			Assert.Empty(files.Items);
			Assert.Null(tree.SelectedNode);
		}

		[Fact]
		public void MapSeveralFilesTakesDefaultNames()
		{
			browse("app.exe", "game.exe", "setup", "readme.txt");
			// Mapping several files at once shows no prompt and takes default names.
			map(tree.Nodes[0], "app.exe", "game.exe", "setup");
			Assert.Empty(dialogs);
			Assert.Equal(new[] { "app.exe", "app", "Start Menu" }, row(0));
			Assert.Equal(new[] { "game.exe", "game", "Start Menu" }, row(1));
			Assert.Equal(new[] { "setup", "setup", "Start Menu" }, row(2));
			Assert.Equal(new[] { "readme.txt" }, files.Items.Cast<string>());
			Assert.Null(tree.SelectedNode);
		}

		[Fact]
		public void MapWarnsWithoutFileOrNode()
		{
			browse("app.exe");
			map(tree.Nodes[0]);
			map(null, "app.exe");
			Assert.Equal(new[] { "Exe not selected", "Mapping not selected" }, dialogs);
			Assert.Empty(mappings.Items);
		}

		[Fact]
		public void RemovePutsFilesBack()
		{
			browse("app.exe", "game.exe", "tool.exe");
			map(tree.Nodes[1], "app.exe", "game.exe", "tool.exe");
			// Removing rows 0 and 2 leaves game.exe and returns the other two files, in no fixed
			// order, hence OrderBy.
			mappings.Items[0].Selected = true;
			mappings.Items[2].Selected = true;
			click("removeButton");
			Assert.Equal(new[] { "game.exe", "game", "Startup" }, row(0));
			Assert.Single(mappings.Items);
			Assert.Equal(new[] { "app.exe", "tool.exe" }, files.Items.Cast<string>().OrderBy(n => n));
		}

		[Fact]
		public void SelectNoneClearsTheFileSelection()
		{
			browse("app.exe", "game.exe");
			files.SetSelected(0, true);
			files.SetSelected(1, true);
			click("selectNoneButton");
			Assert.Empty(files.SelectedItems);
		}

		[Fact]
		public void GenerateWritesThePackageAndResetsTheForm()
		{
			browse("app.exe", "game.exe", "tool.exe");
			string uuid = find<TextBox>("oemUUIDTextBox").Text;
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			find<TextBox>("menuNewItemTextBox").Text = "Tools";
			click("addNewButton");
			// Surrounding spaces are trimmed, giving "My App.lnk".
			answer = " My App ";
			map(tree.Nodes[1], "app.exe");
			answer = null;
			map(tree.Nodes[0].Nodes[0].Nodes[0], "game.exe");
			map(tree.Nodes[0].Nodes[0].Nodes[1], "tool.exe");
			// The trailing blank line is dropped in the written .rgu, which is UTF-16 with a byte
			// order mark.
			find<TextBox>("oemRGUReg").Text = "REGEDIT4\r\n\r\n[HKEY_LOCAL_MACHINE\\Software\\Oem]\r\n\r\n";
			find<TextBox>("oemNameTextBox").Text = " Smith & Sons ";
			find<TextBox>("oemDescTextBox").Text = "Tools for \"all\" <devices>";
			find<CheckBox>("oemEnableCheckBox").Checked = true;
			dialogs.Clear();
			click("generateButton");

			Assert.Equal(new[] { "Success" }, dialogs);
			Assert.Equal(0, new FileInfo(Path.Combine(folder, uuid + ".dsm")).Length);
			// Opening with FileShare.None succeeds only if the form left no handle open on the
			// .dsm.
			File.Open(Path.Combine(folder, uuid + ".dsm"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("REGEDIT4\r\n\r\n[HKEY_LOCAL_MACHINE\\Software\\Oem]\r\n")),
				File.ReadAllBytes(Path.Combine(folder, uuid + ".rgu")));
			// The name is trimmed, &, quotes and angle brackets are escaped, the checkbox gives
			// checked="True", and the XML declaration ends with a bare CR.
			Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r<Items>\n\t<Item name=\"Smith &amp; Sons\" group=\"OEM\" checked=\"True\">\n"
				+ "\t\t<Tip>Tools for &quot;all&quot; &lt;devices&gt;</Tip>\n\t\t<Guid type=\"p\">" + uuid + "</Guid>\n\t</Item>\n</Items>\n",
				File.ReadAllText(Path.Combine(folder, "option.xml")));
			Assert.Equal("41#\"\\Windows\\app.exe\"", File.ReadAllText(Path.Combine(folder, "My App.lnk")));
			Assert.Equal("41#\"\\Windows\\game.exe\"", File.ReadAllText(Path.Combine(folder, "game.lnk")));
			Assert.Equal("41#\"\\Windows\\tool.exe\"", File.ReadAllText(Path.Combine(folder, "tool.lnk")));
			byte[] init = File.ReadAllBytes(Path.Combine(folder, "initflashfiles.txt"));
			Assert.Equal(Encoding.Unicode.GetPreamble(), init.Take(2));
			// The added Tools folder gets its own Directory line, placed before the mapping into
			// it.
			Assert.Equal("Directory(\"\\Windows\\Startup\"):-File(\"My App.lnk\", \"\\Windows\\My App.lnk\")\r\n"
				+ "Directory(\"\\Windows\\Start Menu\\Programs\\Games\"):-File(\"game.lnk\", \"\\Windows\\game.lnk\")\r\n"
				+ "Directory(\"Programs\"):-Directory(\"Tools\")\r\n"
				+ "Directory(\"\\Windows\\Start Menu\\Programs\\Tools\"):-File(\"tool.lnk\", \"\\Windows\\tool.lnk\")\r\n",
				Encoding.Unicode.GetString(init, 2, init.Length - 2));

			// After success the form is reset and a new UUID is drawn.
			Assert.Equal("", find<TextBox>("oemPathTextBox").Text);
			Assert.Equal("", find<TextBox>("oemNameTextBox").Text);
			Assert.Equal("REGEDIT4\r\n\r\n", find<TextBox>("oemRGUReg").Text);
			Assert.NotEqual(uuid, find<TextBox>("oemUUIDTextBox").Text);
			Assert.Empty(mappings.Items);
			Assert.Empty(files.Items);
		}

		[Fact]
		public void GenerateChecksWriteNothing()
		{
			TextBox uuid = find<TextBox>("oemUUIDTextBox");
			TextBox path = find<TextBox>("oemPathTextBox");
			TextBox rgu = find<TextBox>("oemRGUReg");
			// Whitespace counts as empty for the UUID and the RGU text; each bad setup gives one
			// warning.
			uuid.Text = " ";
			path.Text = folder;
			click("generateButton");
			uuid.Text = "1234";
			path.Text = "";
			click("generateButton");
			path.Text = folder;
			rgu.Text = " \r\n";
			click("generateButton");
			rgu.Text = "REGEDIT4";
			path.Text = Path.Combine(folder, "missing");
			click("generateButton");
			Assert.Equal(new[] { "UUID is empty", "Folder is empty", "RGU is empty", "Folder not found" }, dialogs);
			// None of the four failed checks wrote anything.
			Assert.Empty(Directory.GetFileSystemEntries(folder));
		}

		[Fact]
		public void GenerateWithoutNameOrDescriptionSkipsOnlyOptionXml()
		{
			// With an empty name or a blank description, the .dsm and .rgu are still written but
			// option.xml is not.
			foreach (string name in new[] { "", "My OEM" })
			{
				find<TextBox>("oemPathTextBox").Text = folder;
				find<TextBox>("oemNameTextBox").Text = name;
				find<TextBox>("oemDescTextBox").Text = " ";
				string uuid = find<TextBox>("oemUUIDTextBox").Text;
				click("generateButton");
				Assert.True(File.Exists(Path.Combine(folder, uuid + ".dsm")));
				Assert.True(File.Exists(Path.Combine(folder, uuid + ".rgu")));
				Assert.Equal("", find<TextBox>("oemPathTextBox").Text);
			}
			Assert.Equal(new[] { "Folder is empty", "Success", "Folder is empty", "Success" }, dialogs);
			Assert.False(File.Exists(Path.Combine(folder, "option.xml")));
		}

		[Fact]
		public void GenerateFailureShowsTheErrorAndEnds()
		{
			browse("app.exe");
			map(tree.Nodes[1], "app.exe");
			// A directory named app.lnk makes writing the shortcut fail.
			Directory.CreateDirectory(Path.Combine(folder, "app.lnk"));
			find<TextBox>("oemNameTextBox").Text = "Name";
			find<TextBox>("oemDescTextBox").Text = "Description";
			click("generateButton");
			// DoEvents lets the pending close run before IsDisposed is checked.
			Application.DoEvents();
			Assert.Equal(new[] { "Rename EXE", "Error" }, dialogs);
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void AboutShowsTheCredit()
		{
			closer.Start();
			form.MainMenuStrip.Items["menuAbout"].PerformClick();
			closer.Stop();
			// The About dialog has an empty title.
			Assert.Equal(new[] { "" }, dialogs);
		}

		[Fact]
		public void ExitMenuAndButtonEndTheProgram()
		{
			((ToolStripMenuItem)form.MainMenuStrip.Items["menuFile"]).DropDownItems["menuFileExit"].PerformClick();
			Application.DoEvents();
			Assert.True(form.IsDisposed);
			// A second form is needed because Exit disposed the first; Dispose later disposes this
			// one.
			form = new formMain();
			form.Show();
			click("exitButton");
			Application.DoEvents();
			Assert.True(form.IsDisposed);
		}
	}
}
