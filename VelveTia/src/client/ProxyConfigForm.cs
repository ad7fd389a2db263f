/*
 * Fills the fields from IO's saved proxy settings when the form is built, and writes them back
 * only when OK is clicked. The type list holds every ProxyType name. An unset type selects None,
 * and an unset port shows 1080.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;
	using jabber.connection;
	using velvetia.util;

	/// <summary>
	/// Sets the proxy the jabber connection goes through: its type (None, or one the jabber
	/// client speaks), host, port, and login. OK saves them for the next connection.
	/// </summary>
	[RCS("$Header$")]
	public class ProxyConfigForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label typeLabel;
		private System.Windows.Forms.ComboBox typeComboBox;
		private System.Windows.Forms.Label hostLabel;
		private System.Windows.Forms.TextBox hostTextBox;
		private System.Windows.Forms.Label portLabel;
		private System.Windows.Forms.TextBox portTextBox;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;

		public ProxyConfigForm()
		{
			InitializeComponent();
			// The names come straight from the ProxyType enum, so OK saves one of those names.
			typeComboBox.Items.AddRange(Enum.GetNames(typeof(ProxyType)));
			string type = IO.GetReg("ProxyType");
			// A saved type that is not in the list leaves nothing selected.
			typeComboBox.SelectedItem = (type.Length == 0) ? "None" : type;
			hostTextBox.Text = IO.GetReg("ProxyHost");
			portTextBox.Text = IO.GetRegInt("ProxyPort", 1080).ToString();
			usernameTextBox.Text = IO.GetReg("ProxyUsername");
			passwordTextBox.Text = IO.GetReg("ProxyPassword");
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.typeLabel = new System.Windows.Forms.Label();
			this.typeComboBox = new System.Windows.Forms.ComboBox();
			this.hostLabel = new System.Windows.Forms.Label();
			this.hostTextBox = new System.Windows.Forms.TextBox();
			this.portLabel = new System.Windows.Forms.Label();
			this.portTextBox = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// typeLabel
			// 
			this.typeLabel.Location = new System.Drawing.Point(16, 16);
			this.typeLabel.Name = "typeLabel";
			this.typeLabel.Size = new System.Drawing.Size(96, 20);
			this.typeLabel.Text = "Proxy:";
			// 
			// typeComboBox
			// 
			this.typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.typeComboBox.Location = new System.Drawing.Point(120, 16);
			this.typeComboBox.Name = "typeComboBox";
			this.typeComboBox.Size = new System.Drawing.Size(216, 21);
			this.typeComboBox.TabIndex = 0;
			// 
			// hostLabel
			// 
			this.hostLabel.Location = new System.Drawing.Point(16, 44);
			this.hostLabel.Name = "hostLabel";
			this.hostLabel.Size = new System.Drawing.Size(96, 20);
			this.hostLabel.Text = "Host:";
			// 
			// hostTextBox
			// 
			this.hostTextBox.Location = new System.Drawing.Point(120, 44);
			this.hostTextBox.Name = "hostTextBox";
			this.hostTextBox.Size = new System.Drawing.Size(216, 20);
			this.hostTextBox.TabIndex = 1;
			// 
			// portLabel
			// 
			this.portLabel.Location = new System.Drawing.Point(16, 72);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size(96, 20);
			this.portLabel.Text = "Port:";
			// 
			// portTextBox
			// 
			this.portTextBox.Location = new System.Drawing.Point(120, 72);
			this.portTextBox.Name = "portTextBox";
			this.portTextBox.Size = new System.Drawing.Size(216, 20);
			this.portTextBox.TabIndex = 2;
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point(16, 100);
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size(96, 20);
			this.usernameLabel.Text = "Username:";
			// 
			// usernameTextBox
			// 
			this.usernameTextBox.Location = new System.Drawing.Point(120, 100);
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.Size = new System.Drawing.Size(216, 20);
			this.usernameTextBox.TabIndex = 3;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(16, 128);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(96, 20);
			this.passwordLabel.Text = "Password:";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(120, 128);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(216, 20);
			this.passwordTextBox.TabIndex = 4;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(186, 162);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 10;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(269, 162);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Cancel";
			// 
			// ProxyConfigForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 196);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.okButton,
				this.cancelButton,
				this.typeLabel,
				this.typeComboBox,
				this.hostLabel,
				this.hostTextBox,
				this.portLabel,
				this.portTextBox,
				this.usernameLabel,
				this.usernameTextBox,
				this.passwordLabel,
				this.passwordTextBox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProxyConfigForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "VelveTia Proxy Settings";
			this.ResumeLayout(false);
		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			IO.SetReg("ProxyType", (string)typeComboBox.SelectedItem);
			IO.SetReg("ProxyHost", hostTextBox.Text.Trim());
			// The port is stored as trimmed text and read back as a number by GetRegInt, with 1080
			// as the default.
			IO.SetReg("ProxyPort", portTextBox.Text.Trim());
			// Username and password are stored exactly as typed, untrimmed, unlike host and port.
			IO.SetReg("ProxyUsername", usernameTextBox.Text);
			IO.SetReg("ProxyPassword", passwordTextBox.Text);
		}
	}
}
