/*
 * Turns dialog controls into one rule. The constructor fills every kind's controls, taking values
 * from the given rule for its own kind and defaults for the other kinds, so switching Kind always
 * shows something. cmbKind_SelectedIndexChanged enables only the chosen kind's controls.
 * btnOK_Click builds a new rule of that kind from the controls and stores it in define. The given
 * rule is never changed, and define stays null after Cancel or a refused regular expression.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AFFilter.Properties;

namespace AFFilter
{
	/// <summary>
	/// Dialog that makes a new rule, or a changed copy of the rule it is given. After ShowDialog
	/// returns OK, Define holds the rule made from the controls.
	/// </summary>
	public class NewDefForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Null until btnOK_Click succeeds, and always a newly built rule, never the one passed to
		/// the constructor.
		/// </summary>
		private KeywordDefine define;
		private System.Windows.Forms.Label lblKind;
		private System.Windows.Forms.Label lblAction;
		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.Label lblKeyword;
		private System.Windows.Forms.Label lblDate;
		private System.Windows.Forms.Label lblSize;
		private System.Windows.Forms.ComboBox cmbKind;
		private System.Windows.Forms.ComboBox cmbAction;
		private System.Windows.Forms.ComboBox cmbFileTarget;
		private System.Windows.Forms.ComboBox cmbSymbolAs;
		private System.Windows.Forms.TextBox txtKeyword;
		private System.Windows.Forms.ComboBox cmbDateTarget;
		private System.Windows.Forms.DateTimePicker dtpDate;
		private System.Windows.Forms.NumericUpDown numSize;
		private System.Windows.Forms.ComboBox cmbSizeUnit;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// A null rule opens the dialog for a new path rule.
		/// </summary>
		public NewDefForm(KeywordDefine define)
		{
			InitializeComponent();
			PathFilter path = define as PathFilter ?? new PathFilter();
			// A default DateTime lies below a DateTimePicker's MinDate, and setting dtpDate.Value
			// to it would throw, so the default date is today.
			DateFilter date = define as DateFilter ?? new DateFilter { Date = DateTime.Today };
			SizeFilter size = define as SizeFilter ?? new SizeFilter();
			// The indexes follow the Items order "Path", "Date", "Size". Null gives 0, the path
			// kind. Setting SelectedIndex raises cmbKind_SelectedIndexChanged, which sets the
			// controls' enabled state.
			cmbKind.SelectedIndex = (define is DateFilter) ? 1 : (define is SizeFilter) ? 2 : 0;
			// With a null rule, the action shown is the default action of the new PathFilter.
			Fill(cmbAction, typeof(FilterAction), (define ?? path).Action);
			Fill(cmbFileTarget, typeof(FileTarget), path.FileTarget);
			Fill(cmbSymbolAs, typeof(SymbolAs), path.SymbolAs);
			txtKeyword.Text = path.Keyword;
			Fill(cmbDateTarget, typeof(DateTarget), date.DateTarget);
			dtpDate.Value = date.Date;
			numSize.Value = size.Size;
			Fill(cmbSizeUnit, typeof(SizeUnit), size.SizeUnit);
		}

		public KeywordDefine Define
		{
			get { return define; }
		}

		/// <summary>
		/// The items are the enum's values in declaration order, so btnOK_Click can cast
		/// SelectedItem straight back to the enum type.
		/// </summary>
		private static void Fill(ComboBox combo, Type type, object value)
		{
			foreach (object item in Enum.GetValues(type))
				combo.Items.Add(item);
			combo.SelectedItem = value;
		}

		/// <summary>
		/// cmbAction is left out because every kind has an action.
		/// </summary>
		private void cmbKind_SelectedIndexChanged(object sender, EventArgs e)
		{
			cmbFileTarget.Enabled = cmbSymbolAs.Enabled = txtKeyword.Enabled = (cmbKind.SelectedIndex == 0);
			cmbDateTarget.Enabled = dtpDate.Enabled = (cmbKind.SelectedIndex == 1);
			numSize.Enabled = cmbSizeUnit.Enabled = (cmbKind.SelectedIndex == 2);
		}

		/// <summary>
		/// A regular expression that does not parse is refused and the dialog stays open.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			if (cmbKind.SelectedIndex == 0)
			{
				PathFilter path = new PathFilter();
				path.FileTarget = (FileTarget)cmbFileTarget.SelectedItem;
				path.SymbolAs = (SymbolAs)cmbSymbolAs.SelectedItem;
				path.Keyword = txtKeyword.Text;
				// Only regular expressions are checked. A wildcard keyword, even an empty one, is
				// kept as typed.
				if (path.SymbolAs == SymbolAs.Regex)
				{
					try
					{
						// The Regex is built only to see whether the pattern parses, and an
						// invalid pattern throws ArgumentException.
						new Regex(path.Keyword);
					}
					catch (ArgumentException)
					{
						MessageBox.Show(Resources.RegexError, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						// Returning before define is set or DialogResult is changed keeps the
						// dialog open with Define still null.
						return;
					}
				}
				define = path;
			}
			else if (cmbKind.SelectedIndex == 1)
			{
				DateFilter date = new DateFilter();
				date.DateTarget = (DateTarget)cmbDateTarget.SelectedItem;
				// Taking .Date drops the time of day, so the stored date is at midnight.
				date.Date = dtpDate.Value.Date;
				define = date;
			}
			else
			{
				SizeFilter size = new SizeFilter();
				// numSize.Maximum is int.MaxValue, so the value always fits in a long.
				size.Size = (long)numSize.Value;
				size.SizeUnit = (SizeUnit)cmbSizeUnit.SelectedItem;
				define = size;
			}
			// The action is set after the branches, so it applies to whichever kind was built.
			define.Action = (FilterAction)cmbAction.SelectedItem;
			DialogResult = DialogResult.OK;
			Close();
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.lblKind = new System.Windows.Forms.Label();
			this.lblAction = new System.Windows.Forms.Label();
			this.lblPath = new System.Windows.Forms.Label();
			this.lblKeyword = new System.Windows.Forms.Label();
			this.lblDate = new System.Windows.Forms.Label();
			this.lblSize = new System.Windows.Forms.Label();
			this.cmbKind = new System.Windows.Forms.ComboBox();
			this.cmbAction = new System.Windows.Forms.ComboBox();
			this.cmbFileTarget = new System.Windows.Forms.ComboBox();
			this.cmbSymbolAs = new System.Windows.Forms.ComboBox();
			this.txtKeyword = new System.Windows.Forms.TextBox();
			this.cmbDateTarget = new System.Windows.Forms.ComboBox();
			this.dtpDate = new System.Windows.Forms.DateTimePicker();
			this.numSize = new System.Windows.Forms.NumericUpDown();
			this.cmbSizeUnit = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numSize)).BeginInit();
			this.SuspendLayout();
			// 
			// lblKind
			// 
			this.lblKind.Location = new System.Drawing.Point(12, 15);
			this.lblKind.Name = "lblKind";
			this.lblKind.Size = new System.Drawing.Size(60, 15);
			this.lblKind.Text = "Kind";
			// 
			// lblAction
			// 
			this.lblAction.Location = new System.Drawing.Point(12, 42);
			this.lblAction.Name = "lblAction";
			this.lblAction.Size = new System.Drawing.Size(60, 15);
			this.lblAction.Text = "Action";
			// 
			// lblPath
			// 
			this.lblPath.Location = new System.Drawing.Point(12, 69);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(60, 15);
			this.lblPath.Text = "Path";
			// 
			// lblKeyword
			// 
			this.lblKeyword.Location = new System.Drawing.Point(12, 96);
			this.lblKeyword.Name = "lblKeyword";
			this.lblKeyword.Size = new System.Drawing.Size(60, 15);
			this.lblKeyword.Text = "Keyword";
			// 
			// lblDate
			// 
			this.lblDate.Location = new System.Drawing.Point(12, 123);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new System.Drawing.Size(60, 15);
			this.lblDate.Text = "Date";
			// 
			// lblSize
			// 
			this.lblSize.Location = new System.Drawing.Point(12, 150);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(60, 15);
			this.lblSize.Text = "Size";
			// 
			// cmbKind
			// 
			this.cmbKind.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbKind.Items.AddRange(new object[] {
            "Path",
            "Date",
            "Size"});
			this.cmbKind.Location = new System.Drawing.Point(78, 12);
			this.cmbKind.Name = "cmbKind";
			this.cmbKind.Size = new System.Drawing.Size(120, 21);
			this.cmbKind.SelectedIndexChanged += new System.EventHandler(this.cmbKind_SelectedIndexChanged);
			// 
			// cmbAction
			// 
			this.cmbAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAction.Location = new System.Drawing.Point(78, 39);
			this.cmbAction.Name = "cmbAction";
			this.cmbAction.Size = new System.Drawing.Size(120, 21);
			// 
			// cmbFileTarget
			// 
			this.cmbFileTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFileTarget.Location = new System.Drawing.Point(78, 66);
			this.cmbFileTarget.Name = "cmbFileTarget";
			this.cmbFileTarget.Size = new System.Drawing.Size(120, 21);
			// 
			// cmbSymbolAs
			// 
			this.cmbSymbolAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSymbolAs.Location = new System.Drawing.Point(204, 66);
			this.cmbSymbolAs.Name = "cmbSymbolAs";
			this.cmbSymbolAs.Size = new System.Drawing.Size(120, 21);
			// 
			// txtKeyword
			// 
			this.txtKeyword.Location = new System.Drawing.Point(78, 93);
			this.txtKeyword.Name = "txtKeyword";
			this.txtKeyword.Size = new System.Drawing.Size(246, 20);
			// 
			// cmbDateTarget
			// 
			this.cmbDateTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDateTarget.Location = new System.Drawing.Point(78, 120);
			this.cmbDateTarget.Name = "cmbDateTarget";
			this.cmbDateTarget.Size = new System.Drawing.Size(120, 21);
			// 
			// dtpDate
			// 
			this.dtpDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpDate.Location = new System.Drawing.Point(204, 120);
			this.dtpDate.Name = "dtpDate";
			this.dtpDate.Size = new System.Drawing.Size(120, 20);
			// 
			// numSize
			// 
			this.numSize.Location = new System.Drawing.Point(78, 147);
			this.numSize.Maximum = new decimal(new int[] {
            int.MaxValue,
            0,
            0,
            0});
			this.numSize.Name = "numSize";
			this.numSize.Size = new System.Drawing.Size(120, 20);
			// 
			// cmbSizeUnit
			// 
			this.cmbSizeUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSizeUnit.Location = new System.Drawing.Point(204, 147);
			this.cmbSizeUnit.Name = "cmbSizeUnit";
			this.cmbSizeUnit.Size = new System.Drawing.Size(120, 21);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(168, 183);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(249, 183);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// NewDefForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(336, 218);
			this.Controls.Add(this.lblKind);
			this.Controls.Add(this.lblAction);
			this.Controls.Add(this.lblPath);
			this.Controls.Add(this.lblKeyword);
			this.Controls.Add(this.lblDate);
			this.Controls.Add(this.lblSize);
			this.Controls.Add(this.cmbKind);
			this.Controls.Add(this.cmbAction);
			this.Controls.Add(this.cmbFileTarget);
			this.Controls.Add(this.cmbSymbolAs);
			this.Controls.Add(this.txtKeyword);
			this.Controls.Add(this.cmbDateTarget);
			this.Controls.Add(this.dtpDate);
			this.Controls.Add(this.numSize);
			this.Controls.Add(this.cmbSizeUnit);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewDefForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Rule";
			((System.ComponentModel.ISupportInitialize)(this.numSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
