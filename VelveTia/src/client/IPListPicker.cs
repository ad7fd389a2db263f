/*
 * A comma-separated entry box with autocomplete over a sorted list box. Typing in the last word
 * fills in the first list entry that starts with it and selects the added part. Space, semicolon
 * or comma accept it with a comma, and double-clicking an entry appends it. TextChanged keeps
 * mWordStarts current, and SetCurrentWordIndex uses it to find the caret's word for KeyDown and
 * TextChanged.
 */
namespace velvetia.client {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;
	
	using bedrock.util;

	/// <summary>
	/// Iplementation of a ComboBox that populates the TextBox with the values from the
	/// selected Item in the dropdown. Unlike the regular ComboBox, the focus is placed
	/// on the TextBox and can not be placed in the dropdown.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/IPListPicker.cs,v 1.5 2003/04/25 23:53:04 cvsuser Exp $")]
	public class IPListPicker : UserControl
	{
		private ListBox listBox;
		private TextBox input;
		
		/// <summary>
		/// Set in KeyDown and read by KeyUp and TextChanged.
		/// </summary>
		private Keys mLastKey;
		private const string mSep = ",";
		private bool mWeChangedText = false;
		private bool mDontProcessKey = true;
		/// <summary>
		/// Ascending start offset of each comma-separated word; the first is always 0.
		/// </summary>
		private int[] mWordStarts = new int[1];
		private int mCurrentWordIndex = 0;
		private string mCurrentWord = "";

		/// <summary>
		/// Initializes a new instance of IPListPicker
		/// </summary>
		public IPListPicker()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// The list to display for the user to choose from.
		/// </summary>
		public object[] List
		{
			set 
			{ 
				// Sorts the caller's array in place; autocomplete takes the first match in this
				// order.
				Array.Sort(value);
				listBox.Items.Clear();
				listBox.Items.AddRange(value);
			}
		}
		
		/// <summary>
		/// Read-only. Returns an ArrayList consisting of the values the
		/// the user has put in the input.
		/// </summary>
		public ArrayList Values
		{
			get 
			{ 
				ArrayList result = new ArrayList();
				if (input.Text.Length == 0 && SelectedUser.Length > 0) {
					result.Add(SelectedUser);
					return result;
				}
				Hashtable already = new Hashtable();
				// Drops empty pieces and exact duplicates without trimming, so "a,,b,a" gives [a,
				// b].
				foreach(string s in input.Text.Split(mSep.ToCharArray())) {
					if (s.Length > 0 && already[s] == null) {
						already[s] = already;
						result.Add(s);
					}
				}
				return result;
			}
		}
		
		/// <summary>
		/// The values that the user put in the input box.
		/// </summary>
		public override string Text
		{
			get 
			{ 
				return input.Text;
			}
		
			set 
			{ 
				input.Text = value;
			}
		}

		/// <summary>
		/// Read-only. Returns the currently selected user.
		/// </summary>
		public string SelectedUser 
		{
			get 
			{
				if (listBox.SelectedIndex >= 0) {
					return listBox.SelectedItem as String;
				} else {
					return String.Empty;
				}
			}
		}
		
		/// <summary>
		/// Sets focus on the input TextBox.
		/// </summary>
		public new bool Focus()
		{
			return input.Focus();
		}
		
		private void InitializeComponent() {
			this.input = new System.Windows.Forms.TextBox();
			this.listBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// input
			// 
			this.input.AcceptsTab = true;
			this.input.Dock = System.Windows.Forms.DockStyle.Top;
			this.input.Name = "input";
			this.input.Size = new System.Drawing.Size(232, 20);
			this.input.TabIndex = 0;
			this.input.Text = "";
			this.input.KeyDown += new System.Windows.Forms.KeyEventHandler(this.input_KeyDown);
			this.input.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.input_KeyPress);
			this.input.TextChanged += new System.EventHandler(this.input_TextChanged);
			this.input.KeyUp += new System.Windows.Forms.KeyEventHandler(this.input_KeyUp);
			// 
			// listBox
			// 
			this.listBox.BackColor = System.Drawing.SystemColors.Control;
			this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox.Location = new System.Drawing.Point(0, 20);
			this.listBox.Name = "listBox";
			this.listBox.Size = new System.Drawing.Size(232, 121);
			this.listBox.TabIndex = 1;
			this.listBox.DoubleClick += new System.EventHandler(this.listBox_DoubleClick);
			// 
			// IPListPicker
			// 
			this.Controls.Add(this.listBox);
			this.Controls.Add(this.input);
			this.Name = "IPListPicker";
			this.Size = new System.Drawing.Size(232, 150);
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Adds the string to the input TextBox.
		/// </summary>
		/// <param name="s">String to append to the current values.</param>
		public void AppendText(string s)
		{
			input.SelectionStart = input.Text.Length;
			input.SelectionLength = 0;
			// TextChanged still refreshes mWordStarts but skips autocomplete while this is set.
			mWeChangedText = true;
			input.Text += s;
			mWeChangedText = false;
		}
		
		private void listBox_DoubleClick(object sender, System.EventArgs e)
		{
			if (input.Text.Length > 0 && !input.Text.EndsWith(mSep))
				AppendText(mSep);
			AppendText((string)((ListBox)sender).SelectedItem);
		}
	
		private void input_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			mLastKey = e.KeyCode;
			switch (mLastKey) {
			case Keys.Space:
			case Keys.OemSemicolon:
			case Keys.Oemcomma:
				mDontProcessKey = true;
				// Only in the last word: append a comma unless the text is empty or already ends
				// with one. Moving the caret to the end accepts a selected completion, so "bob"
				// with "ob" selected becomes "bob,".
				if (mCurrentWordIndex == mWordStarts.Length - 1) {
					if (input.Text.Length == 0 || input.Text.EndsWith(mSep))
						return;
					AppendText(mSep);
				}
				input.SelectionStart = input.Text.Length;
				input.SelectionLength = 0;
				break;
			default:
				mDontProcessKey = false;
				break;
			}
		}
		
		/// <summary>
		/// In "ann,bo" (starts {0,4}), caret 5 gives index 1 and word "bo", and caret 2 gives "ann"
		/// without its comma.
		/// </summary>
		private void SetCurrentWordIndex() 
		{
			int start = input.SelectionStart;
			for (int i = 0; i < mWordStarts.Length; i++) {
				if (start >= mWordStarts[i]) {
					if (i == mWordStarts.Length - 1 || start < mWordStarts[i + 1]) {
						mCurrentWordIndex = i;
						break;
					}
				}
			}
			if (mCurrentWordIndex == mWordStarts.Length - 1)
				mCurrentWord = input.Text.Substring(mWordStarts[mCurrentWordIndex],
					input.Text.Length - mWordStarts[mCurrentWordIndex]); 
			else 
				mCurrentWord = input.Text.Substring(mWordStarts[mCurrentWordIndex], 
					mWordStarts[mCurrentWordIndex + 1] - mWordStarts[mCurrentWordIndex] - mSep.Length); 
		}
		
		/// <summary>
		/// Sizes the array by counting separators; a trailing separator adds an empty word at the
		/// end, so "a," gives {0,2} and "" gives {0}.
		/// </summary>
		private int[] FindWordStarts(string s, string sep) 
		{
			int length = s.Length;
			int counter = 0;
			int temp;
			int wordCount;
			for (wordCount = 1; counter < length && 
				(temp = s.IndexOf(sep, counter)) != -1; wordCount++)
				counter = temp + sep.Length;
			temp = 0;
			int[] result = new int[wordCount]; 
			for (counter = 0; counter < wordCount; counter++) {
				result[counter] = temp;
				temp = s.IndexOf(sep, temp) + sep.Length;
			}
			return result;
		}

		private void input_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (mLastKey) {
			// Arrows move the caret between words without a text change, so the current word is
			// recomputed here.
			case Keys.Left:
			case Keys.Right:
				SetCurrentWordIndex();
				break;
			}
		}

		private void input_TextChanged(object sender, System.EventArgs e)
		{
			// Refreshed before the early returns so offsets stay right after backspaces and our
			// own edits; Backspace skips autocomplete so deleted text isn't filled straight back.
			mWordStarts = FindWordStarts(input.Text, mSep);
			if (mLastKey == Keys.Back)
				return;
			if (mWeChangedText)
				return;
			int originalLength = input.Text.Length;
			if (originalLength == 0)
				return;
			SetCurrentWordIndex();
			if (mCurrentWordIndex == mWordStarts.Length - 1) {
				foreach (string s in listBox.Items) {
					if (s.StartsWith(mCurrentWord)) {
						// For "ann,b" (length 5, start 4) and "bob": inserts "ob" at 5 and selects
						// those 2 characters, so further typing replaces them.
						int selectLength = mWordStarts[mCurrentWordIndex] + s.Length -
							originalLength;
						input.SelectionStart = originalLength;
						input.SelectionLength = 0;
						mWeChangedText = true;
						input.SelectedText = s.Substring(originalLength - 
							mWordStarts[mCurrentWordIndex]);
						input.SelectionStart = originalLength;
						input.SelectionLength = selectLength;
						mWeChangedText = false;
						break;
					}
				}
			}
		}

		private void input_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Swallows separator keys; KeyDown has already added the comma.
			if (mDontProcessKey)
				e.Handled = true;
		}
	}
}
