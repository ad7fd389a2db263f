/*
 * A dialog that wraps a PrintLayoutControl. It forwards the chosen print style, the zoom and
 * outline options and the pages-wide and pages-tall counts to that control's properties, and hands
 * the Setup, Paper Size, Preview and Print buttons to the control's own handlers. One constructor
 * prints a single file path and the other prints an album with optional selections. Both must run
 * InitializeComponent before touching any control, because the fields stay null until then.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;

namespace velvetia.client
{
    [bedrock.util.RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/PrintForm.cs,v 1.8 2003/05/16 03:26:24 jdoe Exp $")]
    public class PrintForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox PrintStyleComboBox;
        private System.Windows.Forms.Button CancelPanelButton;
        private System.Windows.Forms.Button PreviewButton;
        private System.Windows.Forms.Button PrintButton;
        private velvetia.client.PrintLayoutControl printLayoutControl1;
        private System.Windows.Forms.CheckBox zoomCheckBox;
        private System.Windows.Forms.Button PageSetupButton;
        private System.Windows.Forms.CheckBox cutLineCheckBox;
        private System.Windows.Forms.Button PaperSizeButton;
        private System.Windows.Forms.NumericUpDown pagesWideNumericUpDown;
        private System.Windows.Forms.NumericUpDown pagesTallNumericUpDown;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clearing the checkboxes changes them from their designer default of true, so their
        /// CheckedChanged handlers also push false into the control's CutLine and zoomTrim. The
        /// page-count boxes are always shown for a single path.
        /// </summary>
        public PrintForm(String path)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // No SelectedIndex is set in this constructor, so the combo box starts with no
            // selected item.
            PrintStyleComboBox.Items.AddRange(velvetia.client.PrintLayoutControl.PrintStyles);
            printLayoutControl1.CutLine =  cutLineCheckBox.Checked=zoomCheckBox.Checked = false;
            printLayoutControl1.Path = path;
            pagesTallNumericUpDown.Visible = pagesWideNumericUpDown.Visible = true;

        }

        /// <summary>
        /// Page tiling is offered only when exactly one item is selected. With null or several
        /// selections, both counts are hidden and held at 1.
        /// </summary>
        public PrintForm(velvetia.protocol.AlbumElement album, int[] selections)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            printLayoutControl1.Album = album;
            printLayoutControl1.Selections = selections;

            // The outline box keeps its designer default here, so CutLine starts as true.
            printLayoutControl1.CutLine = cutLineCheckBox.Checked;
            if (selections == null)
            {
                pagesTallNumericUpDown.Visible = pagesWideNumericUpDown.Visible = false;
                pagesTallNumericUpDown.Value = pagesWideNumericUpDown.Value = 1;
            }
            else
                if (selections.Length == 1)
                {
                    pagesTallNumericUpDown.Visible = pagesWideNumericUpDown.Visible = true;
                }
                else
                {
                    pagesTallNumericUpDown.Visible = pagesWideNumericUpDown.Visible = false;
                    pagesTallNumericUpDown.Value = pagesWideNumericUpDown.Value = 1;
                }

            // The items must be added before SelectedIndex is set, or index 0 or 1 would be out of
            // range.
            PrintStyleComboBox.Items.AddRange(velvetia.client.PrintLayoutControl.PrintStyles);
            // Setting the index raises SelectedIndexChanged. That handler passes the index to the
            // control and recomputes page-count visibility, which can override the visibility
            // chosen above.
            PrintStyleComboBox.SelectedIndex = printLayoutControl1.IsPrintingGallery ? 1 : 0;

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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PrintForm));
            this.label1 = new System.Windows.Forms.Label();
            this.PrintStyleComboBox = new System.Windows.Forms.ComboBox();
            this.CancelPanelButton = new System.Windows.Forms.Button();
            this.PreviewButton = new System.Windows.Forms.Button();
            this.PrintButton = new System.Windows.Forms.Button();
            this.printLayoutControl1 = new velvetia.client.PrintLayoutControl();
            this.zoomCheckBox = new System.Windows.Forms.CheckBox();
            this.PageSetupButton = new System.Windows.Forms.Button();
            this.cutLineCheckBox = new System.Windows.Forms.CheckBox();
            this.PaperSizeButton = new System.Windows.Forms.Button();
            this.pagesWideNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.pagesTallNumericUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.pagesWideNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pagesTallNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Print Style:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PrintStyleComboBox
            // 
            this.PrintStyleComboBox.Location = new System.Drawing.Point(88, 8);
            this.PrintStyleComboBox.Name = "PrintStyleComboBox";
            this.PrintStyleComboBox.Size = new System.Drawing.Size(192, 21);
            this.PrintStyleComboBox.TabIndex = 2;
            this.PrintStyleComboBox.Text = "4 x 6";
            this.PrintStyleComboBox.SelectedIndexChanged += new System.EventHandler(this.PrintStyleComboBox_SelectedIndexChanged);
            // 
            // CancelPanelButton
            // 
            this.CancelPanelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelPanelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelPanelButton.Location = new System.Drawing.Point(80, 424);
            this.CancelPanelButton.Name = "CancelPanelButton";
            this.CancelPanelButton.Size = new System.Drawing.Size(56, 23);
            this.CancelPanelButton.TabIndex = 10;
            this.CancelPanelButton.Text = "Cancel";
            this.CancelPanelButton.Click += new System.EventHandler(this.CancelPanelButton_Click);
            // 
            // PreviewButton
            // 
            this.PreviewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PreviewButton.Location = new System.Drawing.Point(144, 424);
            this.PreviewButton.Name = "PreviewButton";
            this.PreviewButton.Size = new System.Drawing.Size(56, 23);
            this.PreviewButton.TabIndex = 9;
            this.PreviewButton.Text = "Preview";
            this.PreviewButton.Click += new System.EventHandler(this.PreviewButton_Click);
            // 
            // PrintButton
            // 
            this.PrintButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PrintButton.Location = new System.Drawing.Point(208, 424);
            this.PrintButton.Name = "PrintButton";
            this.PrintButton.TabIndex = 8;
            this.PrintButton.Text = "Print";
            this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
            // 
            // printLayoutControl1
            // 
            this.printLayoutControl1.Album = null;
            this.printLayoutControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.printLayoutControl1.BackColor = System.Drawing.SystemColors.Control;
            this.printLayoutControl1.CutLine = true;
            this.printLayoutControl1.Location = new System.Drawing.Point(8, 88);
            this.printLayoutControl1.Name = "printLayoutControl1";
            this.printLayoutControl1.Path = null;
            this.printLayoutControl1.SelectedIndex = 0;
            this.printLayoutControl1.Selections = null;
            this.printLayoutControl1.Size = new System.Drawing.Size(272, 328);
            this.printLayoutControl1.TabIndex = 11;
            this.printLayoutControl1.zoomTrim = true;
            this.printLayoutControl1.Click += new System.EventHandler(this.printLayoutControl1_Click);
            // 
            // zoomCheckBox
            // 
            this.zoomCheckBox.Checked = true;
            this.zoomCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.zoomCheckBox.Location = new System.Drawing.Point(88, 32);
            this.zoomCheckBox.Name = "zoomCheckBox";
            this.zoomCheckBox.Size = new System.Drawing.Size(88, 24);
            this.zoomCheckBox.TabIndex = 12;
            this.zoomCheckBox.Text = "zoom and fill";
            this.zoomCheckBox.CheckedChanged += new System.EventHandler(this.zoomCheckBox_CheckedChanged);
            // 
            // PageSetupButton
            // 
            this.PageSetupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.PageSetupButton.Location = new System.Drawing.Point(16, 424);
            this.PageSetupButton.Name = "PageSetupButton";
            this.PageSetupButton.Size = new System.Drawing.Size(56, 23);
            this.PageSetupButton.TabIndex = 13;
            this.PageSetupButton.Text = "Setup";
            this.PageSetupButton.Click += new System.EventHandler(this.PageSetupButton_Click);
            // 
            // cutLineCheckBox
            // 
            this.cutLineCheckBox.Checked = true;
            this.cutLineCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cutLineCheckBox.Location = new System.Drawing.Point(184, 32);
            this.cutLineCheckBox.Name = "cutLineCheckBox";
            this.cutLineCheckBox.Size = new System.Drawing.Size(96, 24);
            this.cutLineCheckBox.TabIndex = 15;
            this.cutLineCheckBox.Text = "outline";
            this.cutLineCheckBox.CheckedChanged += new System.EventHandler(this.cutLineCheckBox_CheckedChanged);
            // 
            // PaperSizeButton
            // 
            this.PaperSizeButton.Location = new System.Drawing.Point(88, 56);
            this.PaperSizeButton.Name = "PaperSizeButton";
            this.PaperSizeButton.Size = new System.Drawing.Size(96, 23);
            this.PaperSizeButton.TabIndex = 16;
            this.PaperSizeButton.Text = "Set Paper Size...";
            this.PaperSizeButton.Click += new System.EventHandler(this.PaperSizeButton_Click);
            // 
            // pagesWideNumericUpDown
            // 
            this.pagesWideNumericUpDown.Location = new System.Drawing.Point(192, 56);
            this.pagesWideNumericUpDown.Minimum = new System.Decimal(new int[] {
                                                                                   1,
                                                                                   0,
                                                                                   0,
                                                                                   0});
            this.pagesWideNumericUpDown.Name = "pagesWideNumericUpDown";
            this.pagesWideNumericUpDown.Size = new System.Drawing.Size(40, 20);
            this.pagesWideNumericUpDown.TabIndex = 17;
            this.pagesWideNumericUpDown.Value = new System.Decimal(new int[] {
                                                                                 1,
                                                                                 0,
                                                                                 0,
                                                                                 0});
            this.pagesWideNumericUpDown.ValueChanged += new System.EventHandler(this.pagesWideNumericUpDown_ValueChanged);
            // 
            // pagesTallNumericUpDown
            // 
            this.pagesTallNumericUpDown.Location = new System.Drawing.Point(240, 56);
            this.pagesTallNumericUpDown.Minimum = new System.Decimal(new int[] {
                                                                                   1,
                                                                                   0,
                                                                                   0,
                                                                                   0});
            this.pagesTallNumericUpDown.Name = "pagesTallNumericUpDown";
            this.pagesTallNumericUpDown.Size = new System.Drawing.Size(40, 20);
            this.pagesTallNumericUpDown.TabIndex = 18;
            this.pagesTallNumericUpDown.Value = new System.Decimal(new int[] {
                                                                                 1,
                                                                                 0,
                                                                                 0,
                                                                                 0});
            this.pagesTallNumericUpDown.ValueChanged += new System.EventHandler(this.pagesTallNumericUpDown_ValueChanged);
            // 
            // PrintForm
            // 
            this.AcceptButton = this.PrintButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.CancelPanelButton;
            this.ClientSize = new System.Drawing.Size(288, 454);
            this.Controls.Add(this.pagesTallNumericUpDown);
            this.Controls.Add(this.pagesWideNumericUpDown);
            this.Controls.Add(this.PaperSizeButton);
            this.Controls.Add(this.cutLineCheckBox);
            this.Controls.Add(this.PageSetupButton);
            this.Controls.Add(this.zoomCheckBox);
            this.Controls.Add(this.printLayoutControl1);
            this.Controls.Add(this.CancelPanelButton);
            this.Controls.Add(this.PreviewButton);
            this.Controls.Add(this.PrintButton);
            this.Controls.Add(this.PrintStyleComboBox);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PrintForm";
            this.Text = "VelveTia: Printing";
            ((System.ComponentModel.ISupportInitialize)(this.pagesWideNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pagesTallNumericUpDown)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Both page-count boxes are shown only for style 0 when the control is not printing a
        /// gallery.
        /// </summary>
        private void PrintStyleComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            printLayoutControl1.SelectedIndex = PrintStyleComboBox.SelectedIndex;
            pagesTallNumericUpDown.Visible =
            pagesWideNumericUpDown.Visible =
                PrintStyleComboBox.SelectedIndex == 0 & !printLayoutControl1.IsPrintingGallery;

        }

        private void printLayoutControl1_Click(object sender, System.EventArgs e)
        {
            // A click on the preview advances to the next style and wraps around. With 3 styles,
            // index 2 gives (2+1)%3 = 0, and an unselected index of -1 gives 0.
            int next = (PrintStyleComboBox.SelectedIndex + 1) % PrintStyleComboBox.Items.Count;

            // Setting the index raises SelectedIndexChanged, so the control and the visibility are
            // updated through that handler.
            PrintStyleComboBox.SelectedIndex = next;

        }

        private void zoomCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            printLayoutControl1.zoomTrim = zoomCheckBox.Checked;
        }
        private void CancelPanelButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void PreviewButton_Click(object sender, System.EventArgs e)
        {
            // Preview, Print and Setup pass the original sender and arguments straight to the
            // layout control's handlers.
            printLayoutControl1.printPreviewMenuItem_Click(sender, e);
        }

        private void PrintButton_Click(object sender, System.EventArgs e)
        {
            printLayoutControl1.print_Click(sender, e);
        }

        private void PageSetupButton_Click(object sender, System.EventArgs e)
        {
            printLayoutControl1.printPageSetupMenuItem_Click(sender, e);
        }

        private void cutLineCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            printLayoutControl1.CutLine = cutLineCheckBox.Checked;
        }

        private void PaperSizeButton_Click(object sender, System.EventArgs e)
        {
            // Paper Size opens the same page-setup handler as the Setup button.
            printLayoutControl1.printPageSetupMenuItem_Click(sender, e);		
        }

        private void pagesWideNumericUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            // Decimal is truncated to int. Minimum is 1, so the control always gets at least one
            // page.
            printLayoutControl1.PagesWide = (int) pagesWideNumericUpDown.Value;
        }

        private void pagesTallNumericUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            printLayoutControl1.PagesTall = (int) pagesTallNumericUpDown.Value;
        }


    }
}
