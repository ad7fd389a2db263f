/*
 * An IconView that lays every icon in a single horizontal row. It sizes its auto-scroll area to
 * match, so the strip scrolls sideways.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Design; 
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using bedrock.util;

namespace velvetia.client {
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/StripIconView.cs,v 1.1.1.1 2003/02/27 03:52:47 devuser Exp $")]
  public class StripIconView : IconView {
	private System.ComponentModel.IContainer components = null;

	public StripIconView() {
	  InitializeComponent();
	}

	protected override void Dispose( bool disposing ) {
	  if( disposing ) {
		if (components != null) 
		  components.Dispose();
	  }
	  base.Dispose( disposing );
	}

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
	  this.AutoScroll = true;
	  this.AutoScrollMinSize = new System.Drawing.Size(583, 128);
	  this.Name = "StripIconView";
	  this.Size = new System.Drawing.Size(600, 128);
	}
	#endregion

	/// <summary>
	/// Rows are fixed at one and columns equal the icon count. For example, 3 icons with IconSize
	/// 32 and HGap 8 give a width of 8 + 3 × 40 = 128. The scroll area is never narrower than the
	/// control, and the height leaves room for the horizontal scrollbar.
	/// </summary>
	public override void UpdateDimensions() {
      mDrawHeight = Height-(SystemInformation.HorizontalScrollBarHeight);
      
	  mCols = Datasource.IconCount();
	  mRows = 1;
	  
      mDrawWidth = HGap + (mCols * (IconSize + HGap));
      
	  AutoScrollMinSize = new Size(Math.Max(Width,mDrawWidth),mDrawHeight);
	}
  }
}
