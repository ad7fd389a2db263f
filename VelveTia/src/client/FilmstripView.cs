/*
 * Pairs a one-row icon strip docked on top with a picture pane that fills the rest. Selection
 * drives everything. DisplayPicture and SelectIndex set the strip's selection, the strip raises
 * SelectedIndexChanged, and the handler loads that index's image path from the datasource. Keys
 * and clearing go to the strip.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// The film-strip view of an album: a one-row strip of icons above a large picture of the
	/// one selected.
	/// </summary>
	[RCS("$Header$")]
	public class FilmstripView : AlbumViewType
	{
		public StripIconView iconView;
		private PictureView pictureView;

		public FilmstripView()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.iconView = new StripIconView();
			this.pictureView = new PictureView();
			this.SuspendLayout();
			// 
			// iconView
			// 
			this.iconView.Dock = System.Windows.Forms.DockStyle.Top;
			this.iconView.Name = "iconView";
			this.iconView.TabIndex = 0;
			this.iconView.SelectedIndexChanged += new System.EventHandler(this.iconView_SelectedIndexChanged);
			// 
			// pictureView
			// 
			this.pictureView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureView.Name = "pictureView";
			this.pictureView.TabIndex = 1;
			// 
			// FilmstripView
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.pictureView, this.iconView });
			this.Name = "FilmstripView";
			this.Size = new System.Drawing.Size(600, 480);
			this.ResumeLayout(false);
		}
		#endregion

		public StripIconView Icons { get { return iconView; } }
		public PictureView PictureView { get { return pictureView; } }
		public int[] SelectedIndices { get { return iconView.SelectedIndices; } }

		public override IIconViewDatasource Datasource
		{
			get { return iconView.Datasource; }
			set {
				iconView.Datasource = value;
				// Blanks the pane, because the old picture belongs to the previous datasource.
				pictureView.ImagePath = null;
			}
		}

		/// <summary>Selects that icon; the selection change shows its picture.</summary>
		public void DisplayPicture(int index)
		{
			iconView.SelectedIndex = index;
		}

		private void iconView_SelectedIndexChanged(object sender, EventArgs e)
		{
			int index = iconView.SelectedIndex;
			// With no selection (-1) or a missing icon, the pane goes blank and no path is asked
			// for.
			pictureView.ImagePath = (index < 0 || Datasource.IconIsMissing(index)) ? null : Datasource.ImagePath(index);
		}

		public override void ProcessKey(Keys key) { iconView.ProcessKey(key); }
		public override void SelectIndex(int index) { iconView.SelectIndex(index); }
		public override void ClearSelection() { iconView.ClearSelection(); }
	}
}
