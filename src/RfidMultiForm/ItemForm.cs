/*
 * Edits one tag registration in a modal dialog. The constructor copies an Item's name, program and
 * options into text boxes, joining the options with tabs in a single box. The OK button writes the
 * boxes back into that same Item object, splitting the options on tabs. Two browse buttons fill
 * the program and option boxes from file dialogs and share lastDirectory, so the next dialog opens
 * in the folder of the last file chosen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace RfidMultiForm
{
	/// <summary>
	/// One registration holds a tag id, a display name, a program path and that program's
	/// arguments; params lets callers pass the arguments one by one or as an array.
	/// </summary>
	public class Item{
		public string id;
		public string name;
		public string program;
		public string[] options;

		public Item(string id, string name, string program, params string[] options){
			this.id = id;
			this.name = name;
			this.program = program;
			this.options = options;
		}
	}
	public class ItemForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Tab joins the options into textBoxOption and splits them back out, so an option that
		/// contains a tab becomes two options.
		/// </summary>
		const char Separator = '\t' ;
		private System.Windows.Forms.TextBox textBoxId;
		private System.Windows.Forms.Label labelId;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label labelProgram;
		private System.Windows.Forms.TextBox textBoxProgram;
		private System.Windows.Forms.TextBox textBoxOption;
		private System.Windows.Forms.Button buttonFileDialog1;
		private System.Windows.Forms.Button buttonFileDialog2;
		private System.Windows.Forms.Label labelOption;
		
		public Item item;
		private string lastDirectory = "";

		public ItemForm(Item item)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.item = item;
			textBoxId.Text = item.id.ToString(); 
			textBoxName.Text = item.name;
			textBoxProgram.Text = item.program;
			// Each option gets a leading tab, and the first tab is then removed; e.g.
			// {"a.txt","b.txt"} becomes "\ta.txt\tb.txt", then "a.txt\tb.txt".
			foreach (string option in item.options){
				textBoxOption.Text = textBoxOption.Text + Separator + option;
			}
			textBoxOption.Text =  Regex.Replace(textBoxOption.Text,@"^\t","");

		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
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

		#region Windows フォーム デザイナで生成されたコード
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			item.name = textBoxName.Text;
			item.program = textBoxProgram.Text;
			// The Item is changed in place, so the caller sees the edits through its own
			// reference. An empty box yields one empty-string option rather than none.
			item.options = textBoxOption.Text.Split(Separator );
		}

		private void buttonFileDialog1_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = Application.StartupPath;
			openFileDialog.Filter = "exe files (*.exe)|*.exe|all files (*.*)|*.*" ;
			openFileDialog.FilterIndex = 1 ;
			openFileDialog.RestoreDirectory = true ;
			openFileDialog.Multiselect = false ;
			if (lastDirectory != "") openFileDialog.InitialDirectory = lastDirectory;
			if(openFileDialog.ShowDialog() == DialogResult.OK ){
				textBoxProgram.Text = openFileDialog.FileName;
				// The greedy first group keeps everything before the last backslash; e.g.
				// C:\tools\app.exe gives C:\tools.
				Match match = Regex.Match(openFileDialog.FileName,@"(.*)\\(.*)$");
				if (match.Success) lastDirectory = match.Groups[1].Value;
			}
			// The designer sets this button's DialogResult to OK, which would close the form, so
			// resetting it to None keeps the dialog open after browsing.
			DialogResult = DialogResult.None;
		}

		private void buttonFileDialog2_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.InitialDirectory = Application.StartupPath;
			openFileDialog.Filter = "all files (*.*)|*.*" ;
			openFileDialog.FilterIndex = 1 ;
			openFileDialog.RestoreDirectory = true ;
			openFileDialog.Multiselect = true ;
			if (lastDirectory != "") openFileDialog.InitialDirectory = lastDirectory;
			if(openFileDialog.ShowDialog() == DialogResult.OK ){
				foreach(string filename in openFileDialog.FileNames ){
					// Each name is put in front of the existing text, so several files end up in
					// reverse order. If the box was empty, a trailing tab remains, and splitting
					// it gives an empty last option.
					textBoxOption.Text = filename + Separator + textBoxOption.Text ;
				}
				Match match = Regex.Match(openFileDialog.FileName,@"(.*)\\(.*)$");
				if (match.Success) lastDirectory =  match.Groups[1].Value;
			}
			DialogResult = DialogResult.None;

		}

		private void InitializeComponent()
		{
			this.textBoxId = new System.Windows.Forms.TextBox();
			this.labelId = new System.Windows.Forms.Label();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelProgram = new System.Windows.Forms.Label();
			this.textBoxProgram = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxOption = new System.Windows.Forms.TextBox();
			this.labelOption = new System.Windows.Forms.Label();
			this.buttonFileDialog1 = new System.Windows.Forms.Button();
			this.buttonFileDialog2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxId
			// 
			this.textBoxId.Location = new System.Drawing.Point(72, 32);
			this.textBoxId.Name = "textBoxId";
			this.textBoxId.ReadOnly = true;
			this.textBoxId.Size = new System.Drawing.Size(160, 19);
			this.textBoxId.TabIndex = 0;
			this.textBoxId.Text = "";
			// 
			// labelId
			// 
			this.labelId.Location = new System.Drawing.Point(16, 32);
			this.labelId.Name = "labelId";
			this.labelId.Size = new System.Drawing.Size(24, 23);
			this.labelId.TabIndex = 1;
			this.labelId.Text = "ID:";
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(8, 8);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(216, 16);
			this.labelTitle.TabIndex = 2;
			this.labelTitle.Text = "IDに対応するキーワードなどを登録します";
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(16, 72);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(48, 16);
			this.labelName.TabIndex = 3;
			this.labelName.Text = "Name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(72, 72);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(160, 19);
			this.textBoxName.TabIndex = 4;
			this.textBoxName.Text = "";
			// 
			// labelProgram
			// 
			this.labelProgram.Location = new System.Drawing.Point(8, 112);
			this.labelProgram.Name = "labelProgram";
			this.labelProgram.Size = new System.Drawing.Size(56, 16);
			this.labelProgram.TabIndex = 5;
			this.labelProgram.Text = "Program:";
			// 
			// textBoxProgram
			// 
			this.textBoxProgram.Location = new System.Drawing.Point(72, 112);
			this.textBoxProgram.Name = "textBoxProgram";
			this.textBoxProgram.Size = new System.Drawing.Size(160, 19);
			this.textBoxProgram.TabIndex = 6;
			this.textBoxProgram.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(40, 192);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(56, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "登録";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(136, 192);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "キャンセル";
			// 
			// textBoxOption
			// 
			this.textBoxOption.Location = new System.Drawing.Point(72, 152);
			this.textBoxOption.Name = "textBoxOption";
			this.textBoxOption.Size = new System.Drawing.Size(160, 19);
			this.textBoxOption.TabIndex = 10;
			this.textBoxOption.Text = "";
			// 
			// labelOption
			// 
			this.labelOption.Location = new System.Drawing.Point(16, 152);
			this.labelOption.Name = "labelOption";
			this.labelOption.Size = new System.Drawing.Size(48, 16);
			this.labelOption.TabIndex = 9;
			this.labelOption.Text = "Option:";
			// 
			// buttonFileDialog1
			// 
			this.buttonFileDialog1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonFileDialog1.Location = new System.Drawing.Point(248, 112);
			this.buttonFileDialog1.Name = "buttonFileDialog1";
			this.buttonFileDialog1.Size = new System.Drawing.Size(56, 23);
			this.buttonFileDialog1.TabIndex = 11;
			this.buttonFileDialog1.Text = "参照";
			this.buttonFileDialog1.Click += new System.EventHandler(this.buttonFileDialog1_Click);
			// 
			// buttonFileDialog2
			// 
			this.buttonFileDialog2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonFileDialog2.Location = new System.Drawing.Point(248, 152);
			this.buttonFileDialog2.Name = "buttonFileDialog2";
			this.buttonFileDialog2.Size = new System.Drawing.Size(56, 23);
			this.buttonFileDialog2.TabIndex = 12;
			this.buttonFileDialog2.Text = "参照";
			this.buttonFileDialog2.Click += new System.EventHandler(this.buttonFileDialog2_Click);
			// 
			// ItemForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(312, 222);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonFileDialog2,
																		  this.buttonFileDialog1,
																		  this.textBoxOption,
																		  this.labelOption,
																		  this.buttonCancel,
																		  this.buttonOK,
																		  this.textBoxProgram,
																		  this.labelProgram,
																		  this.textBoxName,
																		  this.labelName,
																		  this.labelTitle,
																		  this.labelId,
																		  this.textBoxId});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ItemForm";
			this.Text = "ItemForm";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
