/*
 * Each test saves folders through Program.SaveSetting, loads them back, and opens EditForm on that
 * list, just as Main does. It then works the editor through controls looked up by name, through
 * context-menu items, and through protected event methods called by reflection. Answer is called
 * before any step that opens modal dialogs. Its timer keeps ticking inside the dialog's own
 * message loop and applies the queued answers there. SetUp places both test folders and the
 * settings location under one folder, and TearDown deletes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace AFFilter.Tests
{
	/// <summary>
	/// Drives EditForm as Program builds it, through its controls, with the settings file and the
	/// folders in a folder of their own. Modal dialogs are answered from a timer, which ticks
	/// inside their message loops.
	/// </summary>
	[TestFixture, RequiresSTA]
	public class EditFormTests
	{
		/// <summary>
		/// Holds everything the tests create, including the settings file and exported rule files,
		/// so one recursive delete clears it all.
		/// </summary>
		private string root;
		private string dirA;
		private string dirB;
		private EditForm form;
		/// <summary>
		/// The timer from the most recent Answer call. Each call replaces it.
		/// </summary>
		private Timer answering;

		[SetUp]
		public void SetUp()
		{
			// The folder picker under Mono shows only the folders below the home folder.
			root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AFFilterTests");
			// FullName gives the absolute path, which is the string the folder list shows and the
			// assertions compare.
			dirA = Directory.CreateDirectory(Path.Combine(root, "a")).FullName;
			dirB = Directory.CreateDirectory(Path.Combine(root, "b")).FullName;
			// On Unix, Environment.SpecialFolder.ApplicationData follows XDG_CONFIG_HOME.
			// Program.SettingFile therefore resolves to root/config/AFFilter/AFFilter.xml, away
			// from the real settings.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
		}

		[TearDown]
		public void TearDown()
		{
			// Disposing stops a timer whose queue was not used up, so leftover answers cannot
			// reach the next test's dialogs.
			if (answering != null)
				answering.Dispose();
			if (form != null)
				form.Dispose();
			form = null;
			Directory.Delete(root, true);
		}

		/// <summary>
		/// Saves the folders, then starts the editor over what was saved, as Program does, and
		/// returns the list it was given.
		/// </summary>
		private ArrayList Start(params FilterDefine[] saved)
		{
			// Saving and then loading gives EditForm the same deserialized list that Main would
			// pass. Returning the list lets a test check afterwards that the editor left it
			// unchanged.
			Program.SaveSetting(new ArrayList(saved));
			ArrayList given = Program.LoadSetting();
			form = new EditForm(given);
			form.Show();
			return given;
		}

		/// <summary>
		/// Each keyword becomes a PathFilter with default action, target and mode. Its ToString is
		/// the keyword, so Texts gives the keywords back.
		/// </summary>
		private static FilterDefine Folder(string path, params string[] keywords)
		{
			FilterDefine define = new FilterDefine(path);
			foreach (string keyword in keywords)
				define.keyworddefines.Add(new PathFilter { Keyword = keyword });
			return define;
		}

		private Control Find(string name)
		{
			// Searches nested controls as well. A missing name throws IndexOutOfRangeException
			// instead of returning null.
			return form.Controls.Find(name, true)[0];
		}

		private ListBox Folders
		{
			get { return (ListBox)Find("listFolder"); }
		}

		private MultiDDListBox Rules
		{
			get { return (MultiDDListBox)Find("listDefine"); }
		}

		private void Click(string button)
		{
			((Button)Find(button)).PerformClick();
		}

		/// <summary>
		/// Looks in the folder menu, the cmTarget submenu and the rule menu, and clicks the item in
		/// every collection that holds the name.
		/// </summary>
		private void Menu(string item)
		{
			ToolStripItemCollection folderMenu = Folders.ContextMenuStrip.Items;
			foreach (ToolStripItemCollection items in new[] { folderMenu, ((ToolStripMenuItem)folderMenu["cmTarget"]).DropDownItems, Rules.ContextMenuStrip.Items })
			{
				if (items.ContainsKey(item))
					items[item].PerformClick();
			}
		}

		/// <summary>
		/// Uses ToString for each item, so folders read as their paths and rules read as their
		/// keyword, short date or "size unit" text.
		/// </summary>
		private static string[] Texts(IList items)
		{
			string[] texts = new string[items.Count];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = items[i].ToString();
			return texts;
		}

		/// <summary>
		/// Calls a protected event method of a control, as the window system would.
		/// </summary>
		private static void Raise(Control control, string method, EventArgs e)
		{
			// Instance plus NonPublic finds protected OnX methods. Invoking one raises the event
			// as if the window system had sent it.
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
		}

		private static void PointAt(Control control, Point point)
		{
			// Moves the real pointer, because the events raised here carry no usable position:
			// Dropped passes 0,0 and the double-click gets EventArgs.Empty.
			Cursor.Position = control.PointToScreen(point);
		}

		private static DragEventArgs Dropped(IDataObject data)
		{
			// Key state 1 is the left button. Effect starts as None, so a DragEnter handler that
			// refuses simply leaves it there.
			return new DragEventArgs(data, 1, 0, 0, DragDropEffects.All, DragDropEffects.None);
		}

		/// <summary>
		/// Answers the modal dialogs that the next step opens, one answer each, in order.
		/// </summary>
		private void Answer(params Action<Form>[] answers)
		{
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			// The dialog answered last is skipped, so one that is still closing is not answered
			// twice, and the next answer waits for a new dialog.
			Form last = null;
			answering = new Timer();
			answering.Interval = 50;
			answering.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
				{
					if (dialog.Modal && dialog != last)
					{
						last = dialog;
						// The timer stops when the final answer is taken, so it never ticks again
						// and calls Dequeue on an empty queue, which would throw.
						if (queue.Count == 1)
							answering.Stop();
						queue.Dequeue()(dialog);
						// Only one dialog is answered per tick.
						return;
					}
				}
			};
			answering.Start();
		}

		private static Action<Form> Reply(DialogResult result)
		{
			// Setting DialogResult on a modal form closes it, and ShowDialog returns that value.
			return delegate(Form dialog) { dialog.DialogResult = result; };
		}

		/// <summary>
		/// For NewDefForm the AcceptButton is btnOK, so this runs btnOK_Click.
		/// </summary>
		private static void Accept(Form dialog)
		{
			((Button)dialog.AcceptButton).PerformClick();
		}

		/// <summary>
		/// Types a path into a file dialog's name box and accepts it.
		/// </summary>
		private static Action<Form> FileName(string path)
		{
			return delegate(Form dialog)
			{
				foreach (Control control in dialog.Controls)
				{
					// The exact type test skips ComboBox subclasses. The file name box is taken to
					// be the plain editable combo box, unlike the DropDownList ones.
					if (control.GetType() == typeof(ComboBox) && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
						control.Text = path;
				}
				Accept(dialog);
			};
		}

		[Test]
		public void StartListsTheSavedFolders()
		{
			Start(Folder(dirA), Folder(dirB));
			Assert.AreEqual(new[] { dirA, dirB }, Texts(Folders.Items));
		}

		/// <summary>
		/// Under Mono the system folder is empty, so every folder brings the system-folder question.
		/// </summary>
		[Test]
		public void PlusButtonAddsThePickedFolderUnlessTheQuestionIsAnsweredNo()
		{
			Start();
			// Accept takes the picker's default folder, and Yes answers the question that follows.
			// In the second round, No leaves the count at one.
			Answer(Accept, Reply(DialogResult.Yes));
			Click("btnFolPlus");
			Assert.AreEqual(1, Folders.Items.Count);
			Answer(Accept, Reply(DialogResult.No));
			Click("btnFolPlus");
			Assert.AreEqual(1, Folders.Items.Count);
		}

		[Test]
		public void DroppedFoldersAreAddedAndADropHoldingAFileIsRefused()
		{
			Start();
			string file = Path.Combine(root, "file.txt");
			File.WriteAllText(file, "");
			// Mixing a folder with a file must be refused as a whole at DragEnter.
			DragEventArgs refused = Dropped(new DataObject(DataFormats.FileDrop, new[] { dirB, file }));
			Raise(Folders, "OnDragEnter", refused);
			Assert.AreEqual(DragDropEffects.None, refused.Effect);

			Answer(Reply(DialogResult.Yes));
			// Yes answers the question that the dropped folder brings.
			Raise(Folders, "OnDragDrop", Dropped(new DataObject(DataFormats.FileDrop, new[] { dirA })));
			Assert.AreEqual(new[] { dirA }, Texts(Folders.Items));
			Assert.AreEqual(0, Folders.SelectedIndex);
		}

		[Test]
		public void ChangeButtonSetsTheFolderPickedInTheDialog()
		{
			Start(Folder(dirA));
			Folders.SelectedIndex = 0;
			Answer(delegate(Form dialog)
			{
				TreeView tree = null;
				foreach (Control control in dialog.Controls)
					tree = (control as TreeView) ?? tree;
				// The picker opens on dirA's node, and its parent is root, the value the assertion
				// expects.
				tree.SelectedNode = tree.SelectedNode.Parent;
				Accept(dialog);
			});
			Click("btnFolChange");
			Assert.AreEqual(new[] { root }, Texts(Folders.Items));
		}

		[Test]
		public void ScopeIsSetFromTheMenuAndCycledByADoubleClickOnTheIcon()
		{
			Start(Folder(dirA));
			Folders.SelectedIndex = 0;
			FilterDefine define = (FilterDefine)Folders.Items[0];
			Menu("cmOnly");
			Assert.AreEqual(FolderCheck.Only, define.status);

			Rectangle row = Folders.GetItemRectangle(0);
			// A point near the right end of the row is taken as the scope icon. The scope then
			// cycles from Only to Ignore to IncBelow.
			PointAt(Folders, new Point(row.Right - 5, row.Top + 5));
			Raise(Folders, "OnDoubleClick", EventArgs.Empty);
			Assert.AreEqual(FolderCheck.Ignore, define.status);
			Raise(Folders, "OnDoubleClick", EventArgs.Empty);
			Assert.AreEqual(FolderCheck.IncBelow, define.status);
		}

		[Test]
		public void MinusButtonRemovesTheSelectedFolderAndItsRules()
		{
			Start(Folder(dirA, "*.tmp"), Folder(dirB));
			Folders.SelectedIndex = 0;
			Click("btnFolMinus");
			Assert.AreEqual(new[] { dirB }, Texts(Folders.Items));
			Assert.AreEqual(0, Rules.Items.Count);
			// No folder is selected after the removal, so the minus button is disabled.
			Assert.IsFalse(Find("btnFolMinus").Enabled);
		}

		[Test]
		public void SwitchingFoldersShowsEachFoldersRulesAndKeepsTheirEdits()
		{
			Start(Folder(dirA, "*.tmp", "*.bak"), Folder(dirB, "*.log"));
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 0;
			// Removing a rule from the first folder must survive switching to the second folder
			// and back.
			Click("btnDefMinus");
			Folders.SelectedIndex = 1;
			Assert.AreEqual(new[] { "*.log" }, Texts(Rules.Items));
			Folders.SelectedIndex = 0;
			Assert.AreEqual(new[] { "*.bak" }, Texts(Rules.Items));
		}

		[Test]
		public void PlusButtonAppendsTheRuleMadeInTheDialog()
		{
			Start(Folder(dirA, "*.tmp"));
			Folders.SelectedIndex = 0;
			Answer(delegate(Form dialog)
			{
				((ComboBox)dialog.Controls["cmbKind"]).SelectedIndex = 2;
				((NumericUpDown)dialog.Controls["numSize"]).Value = 10;
				((ComboBox)dialog.Controls["cmbSizeUnit"]).SelectedItem = SizeUnit.MB;
				((ComboBox)dialog.Controls["cmbAction"]).SelectedItem = FilterAction.Filtered;
				Accept(dialog);
			});
			Click("btnDefPlus");
			// "10 MB" is SizeFilter.ToString of Size 10 and SizeUnit.MB.
			Assert.AreEqual(new[] { "*.tmp", "10 MB" }, Texts(Rules.Items));
			Assert.AreEqual(FilterAction.Filtered, ((SizeFilter)Rules.Items[1]).Action);
		}

		[Test]
		public void EditShowsTheRuleAndReplacesItWithTheEditedOne()
		{
			Start(Folder(dirA, "*.tmp"));
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 0;
			string shown = null;
			Answer(delegate(Form dialog)
			{
				shown = dialog.Controls["txtKeyword"].Text;
				dialog.Controls["txtKeyword"].Text = "*.bak";
				Accept(dialog);
			});
			Menu("cmEdit");
			Assert.AreEqual("*.tmp", shown);
			Assert.AreEqual(new[] { "*.bak" }, Texts(Rules.Items));
		}

		[Test]
		public void DeleteRemovesEverySelectedRule()
		{
			Start(Folder(dirA, "1", "2", "3"));
			Folders.SelectedIndex = 0;
			// Selects rows 0 and 2 together, so the delete must remove both and keep "2".
			Rules.SetSelected(0, true);
			Rules.SetSelected(2, true);
			Menu("cmDelete");
			Assert.AreEqual(new[] { "2" }, Texts(Rules.Items));
		}

		[Test]
		public void UpAndDownButtonsMoveTheSelectedRule()
		{
			Start(Folder(dirA, "1", "2", "3"));
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 2;
			// The rule at index 2 moves to 1, and then Down moves it back.
			Click("btnDefUp");
			Assert.AreEqual(new[] { "1", "3", "2" }, Texts(Rules.Items));
			Click("btnDefDown");
			Assert.AreEqual(new[] { "1", "2", "3" }, Texts(Rules.Items));
		}

		[Test]
		public void ShiftSelectionMovesNothingWhenASelectedRuleIsAtTheEdge()
		{
			Start(Folder(dirA, "1", "2", "3"));
			Folders.SelectedIndex = 0;
			Rules.SetSelected(0, true);
			Rules.SetSelected(2, true);
			// A move of -1 is blocked by index 0, and a move of +1 by index 2, so the order and
			// the selection both stay as they were.
			Rules.ShiftSelection(-1);
			Rules.ShiftSelection(1);
			Assert.AreEqual(new[] { "1", "2", "3" }, Texts(Rules.Items));
			Assert.AreEqual(new[] { 0, 2 }, Rules.SelectedIndices);
		}

		/// <summary>
		/// Selects two rows and starts a drag with the list itself as data. It moves the pointer
		/// below the last rule and then onto the target row, with a QueryContinueDrag at each stop,
		/// before dropping.
		/// </summary>
		private void Drag(int first, int second, int row)
		{
			Rules.ClearSelected();
			Rules.SetSelected(first, true);
			Rules.SetSelected(second, true);
			Raise(Rules, "OnDragEnter", Dropped(new DataObject(Rules)));
			// The pointer passes below the last rule before it comes to the row.
			Rectangle last = Rules.GetItemRectangle(Rules.Items.Count - 1);
			PointAt(Rules, new Point(last.Left + 5, last.Bottom + 2));
			Raise(Rules, "OnQueryContinueDrag", new QueryContinueDragEventArgs(1, false, DragAction.Continue));
			Rectangle rect = Rules.GetItemRectangle(row);
			PointAt(Rules, new Point(rect.Left + 5, rect.Top + 2));
			Raise(Rules, "OnQueryContinueDrag", new QueryContinueDragEventArgs(1, false, DragAction.Continue));
			Raise(Rules, "OnDragDrop", Dropped(new DataObject(Rules)));
		}

		/// <summary>
		/// First the example in MultiDDListBox.MoveSelection's comment, then two rules dragged up.
		/// </summary>
		[Test]
		public void DraggedRulesMoveBeforeTheRowTheyAreDroppedOn()
		{
			Start(Folder(dirA, "A", "B", "C", "D", "E"));
			Folders.SelectedIndex = 0;
			// B and E go before D: taking them out leaves A C D, and putting them before D gives A
			// C B E D, with B and E now at 2 and 3. In the second drag, E and D go before C, which
			// gives A E D C B.
			Drag(1, 4, 3);
			Assert.AreEqual(new[] { "A", "C", "B", "E", "D" }, Texts(Rules.Items));
			Assert.AreEqual(new[] { 2, 3 }, Rules.SelectedIndices);
			Drag(3, 4, 1);
			Assert.AreEqual(new[] { "A", "E", "D", "C", "B" }, Texts(Rules.Items));
			Assert.AreEqual(new[] { 1, 2 }, Rules.SelectedIndices);
		}

		[Test]
		public void CutRulesArePastedIntoAnotherFolder()
		{
			Start(Folder(dirA, "*.tmp", "*.bak"), Folder(dirB));
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 1;
			// Cut removes the rule from the first folder, and Paste adds it to the second.
			Menu("cmCut");
			Assert.AreEqual(new[] { "*.tmp" }, Texts(Rules.Items));
			Folders.SelectedIndex = 1;
			Menu("cmPaste");
			Assert.AreEqual(new[] { "*.bak" }, Texts(Rules.Items));
		}

		[Test]
		public void ExportedRulesImportIntoAnotherFolder()
		{
			string file = Path.Combine(root, "rules.xml");
			Start(Folder(dirA, "*.tmp", "*.bak"), Folder(dirB));
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 1;
			// Exports the selected "*.bak" rule, which Import then adds to dirB.
			Answer(FileName(file));
			Menu("cmExport");
			Folders.SelectedIndex = 1;
			Answer(FileName(file));
			Menu("cmImport");
			Assert.AreEqual(new[] { "*.bak" }, Texts(Rules.Items));
		}

		[Test]
		public void ImportWarnsOfAFileThatCannotBeReadAndAddsNothingFromAFileWithoutRules()
		{
			string file = Path.Combine(root, "rules.xml");
			File.WriteAllText(file, "not xml");
			Start(Folder(dirA, "*.tmp"));
			Folders.SelectedIndex = 0;
			string warned = null;
			// The first answer fills in the open dialog. The second records the title of the
			// warning box that follows.
			Answer(FileName(file), delegate(Form dialog)
			{
				warned = dialog.Text;
				dialog.DialogResult = DialogResult.Cancel;
			});
			Menu("cmImport");
			Assert.AreEqual("Warning", warned);

			// A root element without a keydef element holds no rules, so Import adds nothing.
			File.WriteAllText(file, "<KeywordDefines />");
			Answer(FileName(file));
			Menu("cmImport");
			Assert.AreEqual(new[] { "*.tmp" }, Texts(Rules.Items));
		}

		[Test]
		public void OkSavesEveryFolderWithItsRulesAndCancelSavesNothing()
		{
			ArrayList given = Start(Folder(dirA, "*.tmp"), Folder(dirB));
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 0;
			Click("btnDefMinus");
			Menu("cmOnly");
			// Cancel leaves the settings file unchanged. The removal and the scope change went
			// only to the editor's copies, so the given list also keeps its rule and its loaded
			// status.
			Click("btnCancel");
			Assert.AreEqual(new[] { "*.tmp" }, Texts(((FilterDefine)Program.LoadSetting()[0]).keyworddefines));
			// The caller's folders are left as they were given.
			Assert.AreEqual(new[] { "*.tmp" }, Texts(((FilterDefine)given[0]).keyworddefines));
			Assert.AreEqual(FolderCheck.Ignore, ((FilterDefine)given[0]).status);

			// A new editor over the saved list checks that OK writes both folders, with the
			// removal included.
			form = new EditForm(Program.LoadSetting());
			form.Show();
			Folders.SelectedIndex = 0;
			Rules.SelectedIndex = 0;
			Click("btnDefMinus");
			Click("btnOK");
			ArrayList saved = Program.LoadSetting();
			Assert.AreEqual(new[] { dirA, dirB }, Texts(saved));
			Assert.AreEqual(0, ((FilterDefine)saved[0]).keyworddefines.Count);
		}

		/// <summary>
		/// Abort keeps the editor open, and what is edited after it is saved by the next OK.
		/// </summary>
		[Test]
		public void AbortAfterAFailedSaveKeepsTheEditorOpenWithItsEdits()
		{
			Start(Folder(dirA, "*.tmp", "*.bak"));
			string config = Path.Combine(root, "config");
			// Replacing the config folder with a file makes SaveSetting's CreateDirectory fail, so
			// OK brings the Abort/Retry/Ignore question.
			Directory.Delete(config, true);
			File.WriteAllText(config, "");
			Folders.SelectedIndex = 0;
			Answer(Reply(DialogResult.Abort));
			Click("btnOK");
			Assert.IsTrue(form.Visible);

			// With the file removed, the next OK can create the folder and save.
			File.Delete(config);
			Rules.SelectedIndex = 0;
			Click("btnDefMinus");
			Click("btnOK");
			Assert.AreEqual(new[] { "*.bak" }, Texts(((FilterDefine)Program.LoadSetting()[0]).keyworddefines));
		}

		[Test]
		public void OkOnAnInvalidRegexShowsTheErrorAndKeepsTheRuleDialogOpen()
		{
			// "(" is not a valid pattern, so btnOK_Click must refuse it.
			using (NewDefForm dialog = new NewDefForm(new PathFilter { SymbolAs = SymbolAs.Regex, Keyword = "(" }))
			{
				dialog.Show();
				string error = null;
				Answer(delegate(Form box)
				{
					error = box.Text;
					box.DialogResult = DialogResult.OK;
				});
				// The warning box is modal, so the timer answers it while Accept is still inside
				// btnOK_Click.
				Accept(dialog);
				Assert.AreEqual("Warning", error);
				Assert.IsNull(dialog.Define);
				Assert.IsTrue(dialog.Visible);
			}
		}

		[Test]
		public void SettingsFileKeepsEveryRuleKind()
		{
			FilterDefine define = new FilterDefine(dirA);
			define.status = FolderCheck.IncBelow;
			define.keyworddefines.Add(new PathFilter { Action = FilterAction.Filtered, FileTarget = FileTarget.Extension, SymbolAs = SymbolAs.Regex, Keyword = "tmp$" });
			define.keyworddefines.Add(new DateFilter { DateTarget = DateTarget.LastWrite, Date = new DateTime(2026, 1, 2) });
			define.keyworddefines.Add(new SizeFilter { Size = 10, SizeUnit = SizeUnit.GB });
			// One rule of each kind goes through the settings file, so the XmlArrayItem types on
			// keyworddefines are checked in both directions.
			Program.SaveSetting(new ArrayList { define });

			FilterDefine back = (FilterDefine)Program.LoadSetting()[0];
			Assert.AreEqual(dirA, back.folder);
			Assert.AreEqual(FolderCheck.IncBelow, back.status);
			PathFilter path = (PathFilter)back.keyworddefines[0];
			Assert.AreEqual(new object[] { FilterAction.Filtered, FileTarget.Extension, SymbolAs.Regex, "tmp$" }, new object[] { path.Action, path.FileTarget, path.SymbolAs, path.Keyword });
			DateFilter date = (DateFilter)back.keyworddefines[1];
			Assert.AreEqual(new object[] { DateTarget.LastWrite, new DateTime(2026, 1, 2) }, new object[] { date.DateTarget, date.Date });
			SizeFilter size = (SizeFilter)back.keyworddefines[2];
			Assert.AreEqual(new object[] { 10L, SizeUnit.GB }, new object[] { size.Size, size.SizeUnit });
		}
	}
}
