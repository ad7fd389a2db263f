/*
 * Profile dialog that edits first name, last name and e-mail in three text boxes. The caller sets
 * the properties before ShowDialog and reads them back after an OK result. Enter acts as OK and
 * Escape as Cancel, and nothing is checked or trimmed.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// Edits the signed-on user's profile: first name, last name and e-mail.
	/// </summary>
	[RCS("$Header$")]
	public class VCardEditor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label firstNameLabel;
		private System.Windows.Forms.TextBox firstNameTextBox;
		private System.Windows.Forms.Label lastNameLabel;
		private System.Windows.Forms.TextBox lastNameTextBox;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.TextBox emailTextBox;

		public VCardEditor()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.firstNameLabel = new System.Windows.Forms.Label();
			this.firstNameTextBox = new System.Windows.Forms.TextBox();
			this.lastNameLabel = new System.Windows.Forms.Label();
			this.lastNameTextBox = new System.Windows.Forms.TextBox();
			this.emailLabel = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// firstNameLabel
			// 
			this.firstNameLabel.Location = new System.Drawing.Point(16, 16);
			this.firstNameLabel.Name = "firstNameLabel";
			this.firstNameLabel.Size = new System.Drawing.Size(96, 20);
			this.firstNameLabel.Text = "First name:";
			// 
			// firstNameTextBox
			// 
			this.firstNameTextBox.Location = new System.Drawing.Point(120, 16);
			this.firstNameTextBox.Name = "firstNameTextBox";
			this.firstNameTextBox.Size = new System.Drawing.Size(216, 20);
			this.firstNameTextBox.TabIndex = 0;
			// 
			// lastNameLabel
			// 
			this.lastNameLabel.Location = new System.Drawing.Point(16, 44);
			this.lastNameLabel.Name = "lastNameLabel";
			this.lastNameLabel.Size = new System.Drawing.Size(96, 20);
			this.lastNameLabel.Text = "Last name:";
			// 
			// lastNameTextBox
			// 
			this.lastNameTextBox.Location = new System.Drawing.Point(120, 44);
			this.lastNameTextBox.Name = "lastNameTextBox";
			this.lastNameTextBox.Size = new System.Drawing.Size(216, 20);
			this.lastNameTextBox.TabIndex = 1;
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(16, 72);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(96, 20);
			this.emailLabel.Text = "E-mail:";
			// 
			// emailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(120, 72);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.Size = new System.Drawing.Size(216, 20);
			this.emailTextBox.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(186, 106);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 10;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(269, 106);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Cancel";
			// 
			// VCardEditor
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 140);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.okButton,
				this.cancelButton,
				this.firstNameLabel,
				this.firstNameTextBox,
				this.lastNameLabel,
				this.lastNameTextBox,
				this.emailLabel,
				this.emailTextBox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VCardEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "VelveTia Profile";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Each property reads or writes its text box directly, so a value set before the dialog is
		/// shown is what the user sees and edits.
		/// </summary>
		public string FirstName
		{
			get { return firstNameTextBox.Text; }
			set { firstNameTextBox.Text = value; }
		}

		public string LastName
		{
			get { return lastNameTextBox.Text; }
			set { lastNameTextBox.Text = value; }
		}

		public string EMailAddress
		{
			get { return emailTextBox.Text; }
			set { emailTextBox.Text = value; }
		}
	}
}
