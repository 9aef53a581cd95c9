/*
 * Lets the user edit a list of folders, each with its own ordered list of filter rules, and saves
 * the list when the dialog is confirmed. The constructor works on copies of the caller's folders.
 * The left list box shows the folders, and the right list box shows the rules of the folder
 * recorded in lastselindex. UpdateLastSelectItem writes the right list back into that folder
 * before the selection changes, before a folder is deleted and before closing. On OK,
 * OnFormClosing rebuilds filterdefs from the folder list and saves it through Program.SaveSetting.
 * Rules can also move through the clipboard under a private format, or to and from XML files as
 * KeywordDefines.
 */
using System.Collections;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using AFFilter.Properties;
using System.Collections.Generic;

namespace AFFilter
{
	public class EditForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Working list of folders: it starts as copies of the caller's entries, is rebuilt from
		/// listFolder on OK, and is what Defines returns.
		/// </summary>
		private ArrayList filterdefs;
		/// <summary>
		/// Clipboard format name shared by SetClipboard, cmPaste_Click and the Paste enabling in
		/// lstdefMenu_Opening.
		/// </summary>
		private const string AFDefine = "AFFilter_Defines";
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private MultiDDListBox listDefine;
		/// <summary>
		/// Owner-drawn list whose items are FilterDefine objects in the order they will be saved.
		/// </summary>
		private System.Windows.Forms.ListBox listFolder;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ContextMenuStrip lstdefMenu;
		private ToolStripMenuItem cmEdit;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem cmCut;
		private ToolStripMenuItem cmCopy;
		private ToolStripMenuItem cmPaste;
		private ToolStripMenuItem cmDelete;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip tooltip;
		private System.Windows.Forms.Button btnFolMinus;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem cmImport;
		private ToolStripMenuItem cmExport;
		private System.Windows.Forms.ContextMenuStrip lstfoldMenu;
		private ToolStripMenuItem cmCngFolder;
		private ToolStripSeparator cmSep4;
		private ToolStripMenuItem cmTarget;
		private ToolStripMenuItem cmIgnore;
		private ToolStripMenuItem cmIncBelow;
		private ToolStripMenuItem cmOnly;
		private Button btnFolPlus;
		private Button btnDefMinus;
		private Button btnDefPlus;
		private Button btnDefDown;
		private Button btnDefUp;
		private Button btnFolChange;
		private ToolStripMenuItem cmDelFolder;

		public EditForm(ArrayList basedefs)
		{
			// ArrayList.Clone is a shallow copy, so adding or removing folders here leaves the
			// caller's list unchanged. Each FilterDefine is copied too, so Cancel also leaves the
			// caller's folders and their rules unchanged.
			filterdefs = (ArrayList)basedefs.Clone();
			for (int i = 0; i < filterdefs.Count; i++)
				filterdefs[i] = new FilterDefine((FilterDefine)filterdefs[i]);
			Initialize();
		}

		private void Initialize()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.Icon = Resources.Main;
			// No folder is selected yet, so lastselindex stays -1, the rule list starts empty, and
			// UpdateDefineControls disables adding rules.
			listFolder.Items.AddRange(filterdefs.ToArray());
			UpdateDefineControls();
		}

		/// <summary>
		/// After OK, holds the folders in list order with their rules. On Cancel, it is not rebuilt
		/// from the list box.
		/// </summary>
		public System.Collections.ArrayList Defines
		{
			get { return filterdefs; }
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// OnFormClosing reads DialogResult, so it must be set before Close for the save to
			// run.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// The rule list is flushed first, so the rules of the folder shown last are in its
		/// keyworddefines before the folders are copied and saved.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			//最後に選択していた項目に変更を適用する
			UpdateLastSelectItem();
			if (DialogResult == DialogResult.OK)
			{
				// Clear and then AddRange makes filterdefs match the list box exactly, including
				// added, removed and reordered folders.
				filterdefs.Clear();
				filterdefs.AddRange(listFolder.Items);
				//すべてのフィルター情報を出力
				while (true)
				{
					try
					{
						Program.SaveSetting(filterdefs);
					}
					catch (Exception ex)
					{
						DialogResult result = MessageBox.Show(ex.Message, Resources.FileError, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
						if (result == DialogResult.Retry)
							continue;
						else if (result == DialogResult.Abort)
						{
							e.Cancel = true;
							// The dialog stays open, so the rule list again belongs to the selected folder.
							lastselindex = listFolder.SelectedIndex;
						}
					}
					break;
				}
			}
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Index of the folder whose rules listDefine currently shows, or -1 when none is shown.
		/// UpdateLastSelectItem resets it to -1 after writing the rules back.
		/// </summary>
		private int lastselindex = -1;
		/// <summary>
		/// Index last under the mouse, or -1. The tooltip text is set only when the hovered index
		/// changes.
		/// </summary>
		private int lasthovindex = -1;

		/// <summary>
		/// Draws the status icon at the right edge of the row, then the folder path in the space
		/// left of it, with its middle trimmed if it is too long.
		/// </summary>
		private void listFolder_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index == -1)
				return;
			e.DrawBackground();
			Graphics g = e.Graphics;
			object item = this.listFolder.Items[e.Index];
			if (item is FilterDefine)
			{
				FilterDefine define = (FilterDefine)item;
				Bitmap bmp;
				switch (define.status)
				{
					case FolderCheck.Ignore:
						bmp = Resources.Ignore;
						break;
					case FolderCheck.Only:
						bmp = Resources.FolderOnly;
						break;
					default:
						bmp = Resources.IncFolder;
						break;
				}
				// The icon's right edge sits one pixel inside the row. For example, a row ending
				// at 200 with a 16-pixel icon gives x = 183.
				Rectangle rect = new Rectangle(e.Bounds.Right - 1 - bmp.Width, e.Bounds.Top + 1, bmp.Width, bmp.Height);
				g.DrawImage(bmp, rect, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
				// After this shift, rect.Right equals the icon's left edge (183 in the example).
				rect.X -= bmp.Width;

				Rectangle region = e.Bounds;
				// The text region ends one pixel before the icon. With bounds from 0 to 200 and
				// rect.Right at 183, the width drops by 18 to 182.
				region.Width -= region.Right - rect.Right + 1;

				StringFormat format = System.Drawing.StringFormat.GenericDefault;
				format.Alignment = StringAlignment.Near;
				format.LineAlignment = StringAlignment.Center;
				format.Trimming = StringTrimming.EllipsisPath;
				format.FormatFlags |= StringFormatFlags.NoWrap;
				SolidBrush brush = new SolidBrush(e.ForeColor);
				g.DrawString(define.folder, e.Font, brush, region, format);
				brush.Dispose();
			}
			else
			{
				SolidBrush brush = new SolidBrush(e.ForeColor);
				g.DrawString(item.ToString(), e.Font, brush, new PointF(0, 0));
				brush.Dispose();
			}
		}

		/// <summary>
		/// The rule list is usable once any folder exists, adding a rule needs a selected folder,
		/// and removing needs a selected rule.
		/// </summary>
		private void UpdateDefineControls()
		{
			listDefine.Enabled = listFolder.Items.Count > 0;
			btnDefPlus.Enabled = listFolder.SelectedItem != null;
			btnDefMinus.Enabled = listDefine.SelectedItem != null;
		}

		/// <summary>
		/// Asks for confirmation when the path lies under the system directory or Program Files, or
		/// when its first three characters match the system directory's. For example, "C:\Data" and
		/// "C:\WINDOWS\system32" both start with "C:\". Answering No adds nothing.
		/// </summary>
		private void AddFilterFolder(string folder)
		{
			if (folder.StartsWith(Environment.SystemDirectory, true, CultureInfo.CurrentCulture)
				|| folder.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), true, CultureInfo.CurrentCulture)
				|| (string.Compare(folder.Substring(0, 3), Environment.SystemDirectory.Substring(0, 3), true) == 0))
			{
				if (MessageBox.Show(Resources.SysFolderNotice, Resources.Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
					== DialogResult.No)
				{
					return;
				}
			}
			// The new folder goes to the end with no rules, and the selection is left unchanged.
			listFolder.Items.Add(new FilterDefine(folder));
		}

		private void btnAddFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.ShowNewFolderButton = true;
			dlg.Description = Resources.SelFilterFolder;
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			AddFilterFolder(dlg.SelectedPath);
			// Re-enables the rule list once the first folder exists.
			UpdateDefineControls();
		}

		/// <summary>
		/// The rules are written back before removal, because removing items shifts indexes and
		/// lastselindex would no longer match the folder it recorded.
		/// </summary>
		private void cmDelFolder_Click(object sender, EventArgs e)
		{
			//最後に選択していた項目に変更を適用する
			UpdateLastSelectItem();
			listFolder.BeginUpdate();
			// Removes selected items until none is selected.
			while (listFolder.SelectedIndex != -1)
			{
				this.listFolder.Items.RemoveAt(listFolder.SelectedIndex);
			}
			listFolder.EndUpdate();
			// No folder is shown after deletion, so the rule list is emptied.
			listDefine.Items.Clear();
			UpdateDefineControls();
		}

		/// <summary>
		/// After deleting, the button and the menu item stay enabled only if a folder is still
		/// selected.
		/// </summary>
		private void btnDelFolder_Click(object sender, System.EventArgs e)
		{
			cmDelFolder_Click(sender, e);
			if (listFolder.SelectedIndex == -1)
			{
				btnFolMinus.Enabled = false;
				cmDelFolder.Enabled = false;
			}
			else
			{
				btnFolMinus.Enabled = true;
				cmDelFolder.Enabled = true;
			}
		}

		/// <summary>
		/// Replaces the rules of the folder at lastselindex with the current contents of
		/// listDefine, then sets -1 so a second call does nothing. It must run before listDefine is
		/// reloaded or before folder indexes shift.
		/// </summary>
		private void UpdateLastSelectItem()
		{
			if (lastselindex == -1)
				return;
			FilterDefine item = (FilterDefine)listFolder.Items[lastselindex];
			item.keyworddefines.Clear();
			item.keyworddefines.AddRange(listDefine.Items);
			lastselindex = -1;
		}

		/// <summary>
		/// Saves the rules of the folder shown before, then loads the rules of the newly selected
		/// folder.
		/// </summary>
		private void listFolder_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateLastSelectItem();
			listDefine.Items.Clear();
			lastselindex = listFolder.SelectedIndex;
			if (listFolder.SelectedIndex != -1)
			{
				FilterDefine define = (FilterDefine)listFolder.SelectedItem;
				// The rules are copied into the list box, so edits there reach the folder only
				// when UpdateLastSelectItem runs.
				listDefine.Items.AddRange(define.keyworddefines.ToArray());
				lastselindex = listFolder.SelectedIndex;
				btnDefPlus.Enabled = true;
				btnFolChange.Enabled = true;
				btnFolMinus.Enabled = true;
			}
			else
			{
				btnDefPlus.Enabled = false;
				btnFolChange.Enabled = false;
				btnFolMinus.Enabled = false;
			}
		}

		/// <summary>
		/// Setting the tooltip only when the hovered index changes keeps it from being reset on
		/// every mouse move within one row.
		/// </summary>
		private void listFolder_MouseMove(object sender, MouseEventArgs e)
		{
			Point mpos = listFolder.PointToClient(Control.MousePosition);
			int index = listFolder.IndexFromPoint(mpos);
			if ((index != -1) && (index != lasthovindex))
			{
				mpos.Offset(8, 8);
				tooltip.SetToolTip(listFolder, listFolder.Items[index].ToString());
			}
			lasthovindex = index;
		}

		/// <summary>
		/// A double click on the text part of a row picks a new path. A double click on the
		/// rightmost 15 pixels cycles the status Ignore, IncBelow, Only, then Ignore again.
		/// </summary>
		private void listFolder_DoubleClick(object sender, System.EventArgs e)
		{
			Point mpos = listFolder.PointToClient(Control.MousePosition);
			//ダブルクリックされた場所を調べる
			int index = listFolder.IndexFromPoint(mpos);
			if (index != -1)
			{
				FilterDefine define = (FilterDefine)listFolder.Items[index];
				Rectangle rect = listFolder.GetItemRectangle(index);
				//アイコン部分（矩形の右から15ピクセル区間）以外にカーソルがある場合はフォルダ変更用
				rect.Width -= 15;
				if (rect.Contains(mpos))
				{
					ChangeTargetFolder(ref define);
				}
				else
				{
					//アイコン部分は対象設定変更用
					switch (define.status)
					{
						case FolderCheck.Ignore:
							define.status = FolderCheck.IncBelow;
							break;
						case FolderCheck.IncBelow:
							define.status = FolderCheck.Only;
							break;
						case FolderCheck.Only:
							define.status = FolderCheck.Ignore;
							break;
					}
				}
				// Storing the item again and refreshing redraws the row with the new path or icon.
				listFolder.Items[index] = define;
				listFolder.Refresh();
			}
		}

		/// <summary>
		/// The drop is offered as a link only when every dragged path is an existing directory.
		/// </summary>
		private void listFolder_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				foreach (string file in files)
				{
					// Leaving without setting Effect keeps it at its default, so a drag that
					// includes any file is refused.
					if (!Directory.Exists(file))
						return;
				}
				e.Effect = DragDropEffects.Link;
			}
		}

		/// <summary>
		/// Each dropped directory may ask the system-folder question. Selecting the last item then
		/// loads its rules. With an empty list this sets -1.
		/// </summary>
		private void listFolder_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
				return;
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			foreach (string file in files)
			{
				if (Directory.Exists(file))
				{
					AddFilterFolder(file);
				}
			}
			listFolder.SelectedIndex = listFolder.Items.Count - 1;
			UpdateDefineControls();
		}

		/// <summary>
		/// The menu does not open without a selected folder. Otherwise exactly one status item is
		/// checked, matching the folder.
		/// </summary>
		private void lstfoldMenu_Opening(object sender, CancelEventArgs e)
		{
			if (listFolder.SelectedItem == null)
			{
				e.Cancel = true;
				return;
			}
			cmIgnore.Checked = false;
			cmIncBelow.Checked = false;
			cmOnly.Checked = false;
			switch (((FilterDefine)this.listFolder.SelectedItem).status)
			{
				case FolderCheck.Ignore:
					cmIgnore.Checked = true;
					break;
				case FolderCheck.IncBelow:
					cmIncBelow.Checked = true;
					break;
				case FolderCheck.Only:
					cmOnly.Checked = true;
					break;
			}
		}

		/// <summary>
		/// Opens the browser at the current path. Cancel leaves the path unchanged, and the rules
		/// and status are kept in every case.
		/// </summary>
		private void ChangeTargetFolder(ref FilterDefine define)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.ShowNewFolderButton = true;
			dlg.SelectedPath = define.folder;
			dlg.Description = Resources.SelNewFilterFolder;
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			define.folder = dlg.SelectedPath;
		}

		/// <summary>
		/// Shared by the menu item and btnFolChange.
		/// </summary>
		private void cmCngFolder_Click(object sender, EventArgs e)
		{
			if (listFolder.SelectedIndex == -1)
				return;
			FilterDefine define = (FilterDefine)listFolder.SelectedItem;
			ChangeTargetFolder(ref define);
			listFolder.Items[listFolder.SelectedIndex] = define;
			listFolder.Refresh();
		}

		/// <summary>
		/// Shared by the three status menu items. The sender decides which status is set.
		/// </summary>
		private void OnClickFolderTarget(object sender, EventArgs e)
		{
			if (listFolder.SelectedIndex == -1)
				return;
			FilterDefine define = (FilterDefine)listFolder.SelectedItem;

			if (sender == cmIgnore)
				define.status = FolderCheck.Ignore;
			else if (sender == cmIncBelow)
				define.status = FolderCheck.IncBelow;
			else if (sender == cmOnly)
				define.status = FolderCheck.Only;

			listFolder.Items[listFolder.SelectedIndex] = define;
			listFolder.Refresh();
		}

		/// <summary>
		/// Draws icons right to left: the action (Append or Filter), a wildcard or regex icon for a
		/// PathFilter, then the target (file target, creation or last-write date, or file size).
		/// The rule text fills the rest of the row.
		/// </summary>
		private void listDefine_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index == -1)
				return;
			e.DrawBackground();
			Graphics g = e.Graphics;
			object item = listDefine.Items[e.Index];
			if (item is KeywordDefine)
			{
				KeywordDefine define = (KeywordDefine)item;
				Bitmap bmp = (define.Action == FilterAction.Append) ? Resources.Append : Resources.Filter;
				Rectangle rect = new Rectangle(e.Bounds.Right - 1 - bmp.Width, e.Bounds.Top + 1, bmp.Width, bmp.Height);
				g.DrawImage(bmp, rect, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
				rect.X -= bmp.Width;
				if (define is PathFilter)
				{
					bmp = (((PathFilter)define).SymbolAs == SymbolAs.WildCard) ? Resources.Wildcard : Resources.Regex;
					g.DrawImage(bmp, rect, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
					rect.X -= bmp.Width;
				}

				if (define is PathFilter)
					switch (((PathFilter)define).FileTarget)
					{
						case FileTarget.DirectFolder:
							bmp = Resources.DirectryFolder;
							break;
						case FileTarget.Extension:
							bmp = Resources.Extension;
							break;
						case FileTarget.FileName:
							bmp = Resources.FileName;
							break;
						case FileTarget.Folder:
							bmp = Resources.Folder;
							break;
						case FileTarget.FullPath:
							bmp = Resources.FullPath;
							break;
					}
				else if (define is DateFilter)
					bmp = (((DateFilter)define).DateTarget == DateTarget.Creation)
						? Resources.Create : Resources.LastWrite;
				else
					bmp = Resources.FileSize;
				g.DrawImage(bmp, rect, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
				rect.X -= bmp.Width;

				Rectangle region = e.Bounds;
				// Same arithmetic as the folder rows: the text ends one pixel left of the leftmost
				// icon.
				region.Width -= region.Right - rect.Right + 1;

				StringFormat format = System.Drawing.StringFormat.GenericDefault;
				format.Alignment = StringAlignment.Near;
				format.LineAlignment = StringAlignment.Center;
				format.Trimming = StringTrimming.EllipsisCharacter;
				format.FormatFlags |= StringFormatFlags.NoWrap;
				SolidBrush brush = new SolidBrush(e.ForeColor);
				g.DrawString(define.ToString(), e.Font, brush, region, format);
				brush.Dispose();
			}
			else
			{
				SolidBrush brush = new SolidBrush(e.ForeColor);
				g.DrawString(item.ToString(), e.Font, brush, new PointF(0, 0));
				brush.Dispose();
			}
		}

		/// <summary>
		/// In multiple selection, Up requires the first selected index to be above 0, and Down
		/// requires the last selected index to be before the end. For example, with 5 rules and {1,
		/// 4} selected, Up is enabled and Down is disabled.
		/// </summary>
		private void listDefine_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool enable = listDefine.SelectedItem != null;
			btnDefMinus.Enabled = enable;
			btnDefUp.Enabled = enable;
			btnDefDown.Enabled = enable;
			int cnt = listDefine.SelectedIndices.Count;
			if (cnt > 0)
			{
				btnDefUp.Enabled = (listDefine.SelectedIndex > 0);
				btnDefDown.Enabled = (listDefine.SelectedIndices[cnt - 1] != listDefine.Items.Count - 1);
			}
		}

		/// <summary>
		/// Passing null opens an empty dialog. Any result other than Cancel appends the new rule to
		/// the shown folder.
		/// </summary>
		private void btnDefPlus_Click(object sender, EventArgs e)
		{
			if (listFolder.SelectedIndex == -1)
				return;
			NewDefForm dlg = new NewDefForm(null);
			if (dlg.ShowDialog() == DialogResult.Cancel)
				return;
			listDefine.Items.Add(dlg.Define);
		}

		private void btnDelDefine_Click(object sender, System.EventArgs e)
		{
			DeleteSelectedDefine();
		}

		private void DeleteSelectedDefine()
		{
			listDefine.BeginUpdate();
			// The last selected rule goes first: Mono's ListBox drops the selection of the items
			// after a removed one.
			while (listDefine.SelectedIndex != -1)
			{
				this.listDefine.Items.RemoveAt(listDefine.SelectedIndices[listDefine.SelectedIndices.Count - 1]);
			}
			listDefine.EndUpdate();
			// No rule remains selected, so every button that needs a selection is turned off.
			btnDefUp.Enabled = btnDefDown.Enabled = btnDefMinus.Enabled = false;
		}

		/// <summary>
		/// Without a folder the menu stays closed. Edit needs exactly one rule, Paste needs
		/// AFDefine data on the clipboard, and Cut, Copy, Delete and Export need at least one rule
		/// selected.
		/// </summary>
		private void lstdefMenu_Opening(object sender, CancelEventArgs e)
		{
			if (listFolder.SelectedIndex == -1)
			{
				e.Cancel = true;
				return;
			}
			bool sel = listDefine.SelectedIndices.Count > 0;
			cmCopy.Enabled = sel;
			cmCut.Enabled = sel;
			cmDelete.Enabled = sel;
			cmEdit.Enabled = (listDefine.SelectedIndices.Count == 1);
			cmPaste.Enabled = Clipboard.ContainsData(AFDefine);
			cmExport.Enabled = (listDefine.SelectedItems.Count > 0);
		}

		/// <summary>
		/// Copies the selected rules into an array in list order and replaces the clipboard
		/// contents with it. With nothing selected, the clipboard is left as it was.
		/// </summary>
		private void SetClipboard()
		{
			int cnt = this.listDefine.SelectedItems.Count;
			if (cnt == 0)
				return;
			KeywordDefine[] defs = new KeywordDefine[cnt];
			listDefine.SelectedItems.CopyTo(defs, 0);
			Clipboard.Clear();
			Clipboard.SetData(AFDefine, defs);
		}

		/// <summary>
		/// The copy must come first, because deleting clears the selection that SetClipboard reads.
		/// </summary>
		private void cmCut_Click(object sender, System.EventArgs e)
		{
			SetClipboard();
			DeleteSelectedDefine();
		}

		private void cmCopy_Click(object sender, System.EventArgs e)
		{
			SetClipboard();
		}

		/// <summary>
		/// Pasted rules are appended after the existing ones in the shown folder.
		/// </summary>
		private void cmPaste_Click(object sender, System.EventArgs e)
		{
			if (Clipboard.ContainsData(AFDefine) == false)
				return;
			KeywordDefine[] defs = (KeywordDefine[])Clipboard.GetData(AFDefine);
			foreach(KeywordDefine def in defs)
			{
				listDefine.Items.Add(def);
			}
		}

		private void cmDelete_Click(object sender, System.EventArgs e)
		{
			DeleteSelectedDefine();
		}

		/// <summary>
		/// The edited rule takes the place of the original at the same position.
		/// </summary>
		private void cmEdit_Click(object sender, System.EventArgs e)
		{
			NewDefForm dlg = new NewDefForm((KeywordDefine)listDefine.SelectedItem);
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			listDefine.Items[listDefine.SelectedIndex] = dlg.Define;
			this.Refresh();
		}

		/// <summary>
		/// Loads a KeywordDefines XML file and appends its rules to the shown folder. Retry repeats
		/// the whole load. Cancel leaves setdef null, so nothing is added.
		/// </summary>
		private void cmImport_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = "*.xml";
			dlg.CheckFileExists = true;
			dlg.Filter = Resources.XMLFilterForKD + Resources.ALLFilter;
			if (dlg.ShowDialog() == DialogResult.Cancel)
				return;
			KeywordDefines setdef = null;
			FileStream fs = null;
			while (true)
			{
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(KeywordDefines));
					fs = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read);
					setdef = (KeywordDefines)serializer.Deserialize(fs);
					break;
				}
				catch (Exception ex)
				{
					if (MessageBox.Show(ex.Message, Resources.Warning, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
						break;
				}
				finally
				{
					// The stream is closed after every attempt, so a retry can reopen the file.
					if (fs != null)
					{
						fs.Close();
						fs = null;
					}
				}
			}
			// Covers a cancelled load and a file that holds no rule list.
			if (setdef == null || setdef.keydef == null)
				return;
			foreach (KeywordDefine def in setdef.keydef)
				listDefine.Items.Add(def);
			listDefine.Refresh();
		}

		/// <summary>
		/// Writes only the selected rules, in list order, and FileMode.Create replaces an existing
		/// file.
		/// </summary>
		private void cmExport_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.DefaultExt = ".xml";
			dlg.FileName = "keydefs.xml";
			dlg.Filter = Resources.XMLFilterForKD + Resources.ALLFilter;
			if (dlg.ShowDialog() == DialogResult.Cancel)
				return;
			KeywordDefines setdef = new KeywordDefines();
			setdef.keydef = new ArrayList(listDefine.SelectedItems);
			FileStream fs = null;
			while (true)
			{
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(KeywordDefines));
					fs = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write);
					serializer.Serialize(fs, setdef);
					break;
				}
				catch (Exception ex)
				{
					string msg;
					// XmlSerializer reports serialization failures as InvalidOperationException,
					// so those get the fixed message and other errors show their own text.
					if (ex is InvalidOperationException)
						msg = Resources.WrongXMLFile;
					else
						msg = ex.Message;
					if (MessageBox.Show(msg, Resources.Warning, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
						break;
				}
				finally
				{
					if (fs != null)
					{
						fs.Close();
						fs = null;
					}
				}
			}
		}

		/// <summary>
		/// Moves the selected rules by one position: -1 here and +1 for the down button.
		/// </summary>
		private void OnBtnUpClick(object sender, EventArgs e)
		{
			listDefine.ShiftSelection(-1);
		}

		private void OnBtnDownClick(object sender, EventArgs e)
		{
			listDefine.ShiftSelection(1);
		}

		/// <summary>
		/// 使用されているリソースに対し、後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container holds the menus and the tooltip created in
			// InitializeComponent.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditForm));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.listFolder = new System.Windows.Forms.ListBox();
			this.lstfoldMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.cmCngFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.cmDelFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.cmSep4 = new System.Windows.Forms.ToolStripSeparator();
			this.cmTarget = new System.Windows.Forms.ToolStripMenuItem();
			this.cmIgnore = new System.Windows.Forms.ToolStripMenuItem();
			this.cmIncBelow = new System.Windows.Forms.ToolStripMenuItem();
			this.cmOnly = new System.Windows.Forms.ToolStripMenuItem();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lstdefMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.cmEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.cmCut = new System.Windows.Forms.ToolStripMenuItem();
			this.cmCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.cmPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.cmDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.cmImport = new System.Windows.Forms.ToolStripMenuItem();
			this.cmExport = new System.Windows.Forms.ToolStripMenuItem();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.btnFolMinus = new System.Windows.Forms.Button();
			this.btnFolPlus = new System.Windows.Forms.Button();
			this.btnDefMinus = new System.Windows.Forms.Button();
			this.btnDefPlus = new System.Windows.Forms.Button();
			this.btnDefDown = new System.Windows.Forms.Button();
			this.btnDefUp = new System.Windows.Forms.Button();
			this.btnFolChange = new System.Windows.Forms.Button();
			this.listDefine = new AFFilter.MultiDDListBox();
			this.lstfoldMenu.SuspendLayout();
			this.lstdefMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// listFolder
			// 
			this.listFolder.AllowDrop = true;
			this.listFolder.ContextMenuStrip = this.lstfoldMenu;
			this.listFolder.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listFolder.FormattingEnabled = true;
			resources.ApplyResources(this.listFolder, "listFolder");
			this.listFolder.Name = "listFolder";
			this.listFolder.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listFolder_DrawItem);
			this.listFolder.SelectedIndexChanged += new System.EventHandler(this.listFolder_SelectedIndexChanged);
			this.listFolder.DragDrop += new System.Windows.Forms.DragEventHandler(this.listFolder_DragDrop);
			this.listFolder.DoubleClick += new System.EventHandler(this.listFolder_DoubleClick);
			this.listFolder.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listFolder_MouseMove);
			this.listFolder.DragEnter += new System.Windows.Forms.DragEventHandler(this.listFolder_DragEnter);
			// 
			// lstfoldMenu
			// 
			this.lstfoldMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmCngFolder,
            this.cmDelFolder,
            this.cmSep4,
            this.cmTarget});
			this.lstfoldMenu.Name = "lstfoldMenu";
			resources.ApplyResources(this.lstfoldMenu, "lstfoldMenu");
			this.lstfoldMenu.Opening += new System.ComponentModel.CancelEventHandler(this.lstfoldMenu_Opening);
			// 
			// cmCngFolder
			// 
			this.cmCngFolder.Name = "cmCngFolder";
			resources.ApplyResources(this.cmCngFolder, "cmCngFolder");
			this.cmCngFolder.Click += new System.EventHandler(this.cmCngFolder_Click);
			// 
			// cmDelFolder
			// 
			this.cmDelFolder.Name = "cmDelFolder";
			resources.ApplyResources(this.cmDelFolder, "cmDelFolder");
			this.cmDelFolder.Click += new System.EventHandler(this.cmDelFolder_Click);
			// 
			// cmSep4
			// 
			this.cmSep4.Name = "cmSep4";
			resources.ApplyResources(this.cmSep4, "cmSep4");
			// 
			// cmTarget
			// 
			this.cmTarget.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmIgnore,
            this.cmIncBelow,
            this.cmOnly});
			this.cmTarget.Name = "cmTarget";
			resources.ApplyResources(this.cmTarget, "cmTarget");
			// 
			// cmIgnore
			// 
			this.cmIgnore.Name = "cmIgnore";
			resources.ApplyResources(this.cmIgnore, "cmIgnore");
			this.cmIgnore.Click += new System.EventHandler(this.OnClickFolderTarget);
			// 
			// cmIncBelow
			// 
			this.cmIncBelow.Name = "cmIncBelow";
			resources.ApplyResources(this.cmIncBelow, "cmIncBelow");
			this.cmIncBelow.Click += new System.EventHandler(this.OnClickFolderTarget);
			// 
			// cmOnly
			// 
			this.cmOnly.Name = "cmOnly";
			resources.ApplyResources(this.cmOnly, "cmOnly");
			this.cmOnly.Click += new System.EventHandler(this.OnClickFolderTarget);
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lstdefMenu
			// 
			this.lstdefMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmEdit,
            this.toolStripSeparator1,
            this.cmCut,
            this.cmCopy,
            this.cmPaste,
            this.cmDelete,
            this.toolStripSeparator2,
            this.cmImport,
            this.cmExport});
			this.lstdefMenu.Name = "lstdefMenu";
			resources.ApplyResources(this.lstdefMenu, "lstdefMenu");
			this.lstdefMenu.Opening += new System.ComponentModel.CancelEventHandler(this.lstdefMenu_Opening);
			// 
			// cmEdit
			// 
			this.cmEdit.Name = "cmEdit";
			resources.ApplyResources(this.cmEdit, "cmEdit");
			this.cmEdit.Click += new System.EventHandler(this.cmEdit_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// cmCut
			// 
			this.cmCut.Name = "cmCut";
			resources.ApplyResources(this.cmCut, "cmCut");
			this.cmCut.Click += new System.EventHandler(this.cmCut_Click);
			// 
			// cmCopy
			// 
			this.cmCopy.Name = "cmCopy";
			resources.ApplyResources(this.cmCopy, "cmCopy");
			this.cmCopy.Click += new System.EventHandler(this.cmCopy_Click);
			// 
			// cmPaste
			// 
			this.cmPaste.Name = "cmPaste";
			resources.ApplyResources(this.cmPaste, "cmPaste");
			this.cmPaste.Click += new System.EventHandler(this.cmPaste_Click);
			// 
			// cmDelete
			// 
			this.cmDelete.Name = "cmDelete";
			resources.ApplyResources(this.cmDelete, "cmDelete");
			this.cmDelete.Click += new System.EventHandler(this.cmDelete_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// cmImport
			// 
			this.cmImport.Name = "cmImport";
			resources.ApplyResources(this.cmImport, "cmImport");
			this.cmImport.Click += new System.EventHandler(this.cmImport_Click);
			// 
			// cmExport
			// 
			this.cmExport.Name = "cmExport";
			resources.ApplyResources(this.cmExport, "cmExport");
			this.cmExport.Click += new System.EventHandler(this.cmExport_Click);
			// 
			// btnFolMinus
			// 
			resources.ApplyResources(this.btnFolMinus, "btnFolMinus");
			this.btnFolMinus.Image = global::AFFilter.Properties.Resources.btn_minus;
			this.btnFolMinus.Name = "btnFolMinus";
			this.btnFolMinus.UseVisualStyleBackColor = true;
			this.btnFolMinus.Click += new System.EventHandler(this.btnDelFolder_Click);
			// 
			// btnFolPlus
			// 
			this.btnFolPlus.Image = global::AFFilter.Properties.Resources.btn_plus;
			resources.ApplyResources(this.btnFolPlus, "btnFolPlus");
			this.btnFolPlus.Name = "btnFolPlus";
			this.btnFolPlus.UseVisualStyleBackColor = true;
			this.btnFolPlus.Click += new System.EventHandler(this.btnAddFolder_Click);
			// 
			// btnDefMinus
			// 
			this.btnDefMinus.Image = global::AFFilter.Properties.Resources.btn_minus;
			resources.ApplyResources(this.btnDefMinus, "btnDefMinus");
			this.btnDefMinus.Name = "btnDefMinus";
			this.btnDefMinus.UseVisualStyleBackColor = true;
			this.btnDefMinus.Click += new System.EventHandler(this.btnDelDefine_Click);
			// 
			// btnDefPlus
			// 
			this.btnDefPlus.Image = global::AFFilter.Properties.Resources.btn_plus;
			resources.ApplyResources(this.btnDefPlus, "btnDefPlus");
			this.btnDefPlus.Name = "btnDefPlus";
			this.btnDefPlus.UseVisualStyleBackColor = true;
			this.btnDefPlus.Click += new System.EventHandler(this.btnDefPlus_Click);
			// 
			// btnDefDown
			// 
			resources.ApplyResources(this.btnDefDown, "btnDefDown");
			this.btnDefDown.Image = global::AFFilter.Properties.Resources.btn_down;
			this.btnDefDown.Name = "btnDefDown";
			this.btnDefDown.UseVisualStyleBackColor = true;
			this.btnDefDown.Click += new System.EventHandler(this.OnBtnDownClick);
			// 
			// btnDefUp
			// 
			resources.ApplyResources(this.btnDefUp, "btnDefUp");
			this.btnDefUp.Image = global::AFFilter.Properties.Resources.btn_up;
			this.btnDefUp.Name = "btnDefUp";
			this.btnDefUp.UseVisualStyleBackColor = true;
			this.btnDefUp.Click += new System.EventHandler(this.OnBtnUpClick);
			// 
			// btnFolChange
			// 
			resources.ApplyResources(this.btnFolChange, "btnFolChange");
			this.btnFolChange.Image = global::AFFilter.Properties.Resources.Change;
			this.btnFolChange.Name = "btnFolChange";
			this.btnFolChange.UseVisualStyleBackColor = true;
			this.btnFolChange.Click += new System.EventHandler(this.cmCngFolder_Click);
			// 
			// listDefine
			// 
			this.listDefine.AllowDrop = true;
			this.listDefine.ContextMenuStrip = this.lstdefMenu;
			this.listDefine.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listDefine.FormattingEnabled = true;
			resources.ApplyResources(this.listDefine, "listDefine");
			this.listDefine.Name = "listDefine";
			this.listDefine.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listDefine.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listDefine_DrawItem);
			this.listDefine.SelectedIndexChanged += new System.EventHandler(this.listDefine_SelectedIndexChanged);
			// 
			// EditForm
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.btnDefPlus);
			this.Controls.Add(this.btnDefMinus);
			this.Controls.Add(this.btnDefDown);
			this.Controls.Add(this.btnDefUp);
			this.Controls.Add(this.btnFolMinus);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.listFolder);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.listDefine);
			this.Controls.Add(this.btnFolChange);
			this.Controls.Add(this.btnFolPlus);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "EditForm";
			this.lstfoldMenu.ResumeLayout(false);
			this.lstdefMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
