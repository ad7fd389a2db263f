/*
 * Keeps one list row per transfer, keyed by direction, user and path, with a timestamped event log
 * beneath a splitter. UpdateProgress creates or updates the row and stores the latest ProgressArgs
 * in its Tag. It then recounts unfinished transfers over all rows and pushes the count to the main
 * window. Clear empties the rows and the log together.
 */
namespace velvetia.client
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using bedrock.util;
	using velvetia.util;

	/// <summary>
	/// The transfers window: a row per file coming in or going out with how far it got, and the
	/// event log below. Shown from the main window's progress button.
	/// </summary>
	[RCS("$Header$")]
	public class ProgressForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView transfersListView;
		private System.Windows.Forms.ColumnHeader fileColumn;
		private System.Windows.Forms.ColumnHeader userColumn;
		private System.Windows.Forms.ColumnHeader directionColumn;
		private System.Windows.Forms.ColumnHeader progressColumn;
		private System.Windows.Forms.ListBox logListBox;
		private System.Windows.Forms.Splitter splitter;
		/// <summary>
		/// Maps each transfer key to its list row. Clear empties this map together with the list,
		/// so no key points at a removed row.
		/// </summary>
		private Hashtable mRows = new Hashtable();

		public ProgressForm()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.transfersListView = new System.Windows.Forms.ListView();
			this.fileColumn = new System.Windows.Forms.ColumnHeader();
			this.userColumn = new System.Windows.Forms.ColumnHeader();
			this.directionColumn = new System.Windows.Forms.ColumnHeader();
			this.progressColumn = new System.Windows.Forms.ColumnHeader();
			this.logListBox = new System.Windows.Forms.ListBox();
			this.splitter = new System.Windows.Forms.Splitter();
			this.SuspendLayout();
			// 
			// transfersListView
			// 
			this.transfersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.fileColumn, this.userColumn, this.directionColumn, this.progressColumn});
			this.transfersListView.Dock = System.Windows.Forms.DockStyle.Top;
			this.transfersListView.Name = "transfersListView";
			this.transfersListView.Size = new System.Drawing.Size(472, 160);
			this.transfersListView.TabIndex = 0;
			this.transfersListView.View = System.Windows.Forms.View.Details;
			this.fileColumn.Text = "File";
			this.fileColumn.Width = 200;
			this.userColumn.Text = "User";
			this.userColumn.Width = 90;
			this.directionColumn.Text = "";
			this.directionColumn.Width = 70;
			this.progressColumn.Text = "Progress";
			this.progressColumn.Width = 90;
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter.Name = "splitter";
			this.splitter.TabIndex = 1;
			// 
			// logListBox
			// 
			this.logListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.logListBox.Name = "logListBox";
			this.logListBox.TabIndex = 2;
			// 
			// ProgressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 320);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.logListBox, this.splitter, this.transfersListView});
			this.Name = "ProgressForm";
			this.Text = "VelveTia Transfers and Events";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProgressForm_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows one transfer's progress, and tells the main window how many are still running,
		/// which animates its progress button.
		/// </summary>
		public void UpdateProgress(object sender, ProgressArgs args)
		{
			string key = (args.inbound ? "in " : "out ") + args.username + " " + args.path;
			ListViewItem row = (ListViewItem)mRows[key];
			if (row == null) {
				row = transfersListView.Items.Add(args.name);
				row.SubItems.Add(args.username);
				row.SubItems.Add(args.inbound ? "receiving" : "sending");
				row.SubItems.Add("");
				mRows[key] = row;
			}
			row.Tag = args;
			// Aborted wins over everything. For example, 250 of 1000 shows 25%, while a zero
			// length with nothing completed already shows done.
			row.SubItems[3].Text = args.isAborted ? "aborted" :
				(args.completed >= args.length) ? "done" : (100 * args.completed / Math.Max(1, args.length)) + "%";
			// Counts over every row, not just this one, so the main window gets the total still
			// running.
			int running = 0;
			foreach (ListViewItem item in transfersListView.Items) {
				ProgressArgs a = (ProgressArgs)item.Tag;
				if (!a.isAborted && a.completed < a.length)
					++running;
			}
			if (MainWindow.Instance != null)
				MainWindow.Instance.InProgressCount = running;
		}

		public void Log(string s1, string s2)
		{
			logListBox.Items.Add(DateTime.Now.ToShortTimeString() + "  " + s1 + "  " + s2);
			logListBox.TopIndex = logListBox.Items.Count - 1;
		}

		public void Clear()
		{
			mRows.Clear();
			transfersListView.Items.Clear();
			logListBox.Items.Clear();
		}

		// The window lives as long as the log: closing it only hides it.
		private void ProgressForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}
	}
}
