/*
 * A preferences dialog that shows stored flags and sound paths in checkboxes and buttons, and
 * saves each change as soon as it is made. Each time the form is activated, it reads every value
 * through IO and sets the controls. Every checkbox handler writes its value back through
 * IO.SetReg. Some handlers also update live state in MainWindow, ChatWindow or AlbumManager. Sound
 * buttons play, choose or clear a stored path, where an empty path stands for the default sound
 * and SoundTextLabel turns the path into the button caption.
 */
namespace velvetia.client {
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using velvetia.util;

[bedrock.util.RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/Preferences.cs,v 1.9 2003/04/30 02:30:41 devuser Exp $")]
public class Preferences : System.Windows.Forms.Form {
  private System.Windows.Forms.Button button1;
  private System.Windows.Forms.CheckBox AutoLoginCheckBox;
  private System.Windows.Forms.CheckBox DeletePromptCheckBox;
  private System.Windows.Forms.CheckBox AlertSoundCheckBox;
  private System.Windows.Forms.CheckBox ShowTimeStampCheckBox;
  private System.Windows.Forms.CheckBox ResampleImagesCheckBox;
  private System.Windows.Forms.Button AlertSoundPlayButton;
  private System.Windows.Forms.Button ChatSoundPlayButton;
  private System.Windows.Forms.Button ChooseAlertSoundButton;
  private System.Windows.Forms.Button ChooseChatSoundButton;
  private System.Windows.Forms.Button ClearChatSoundButton;
  private System.Windows.Forms.Button ClearAlertSoundButton;
  /// <summary>
  /// Belongs to components, so Dispose releases it; its text for each button is set only when the
  /// pointer hovers over that button.
  /// </summary>
  private System.Windows.Forms.ToolTip toolTip;
  private System.Windows.Forms.CheckBox DontPopupPicturesCheckbox;
 
	public Preferences() {
		// Required for Windows Form Designer support
		InitializeComponent();
	}

  /// <summary>
  /// The controls are disposed by the base Form; this extra step releases what components holds,
  /// which is the tooltip.
  /// </summary>
  protected override void Dispose( bool disposing ) {
    if( disposing )
      if (components != null) 
        components.Dispose();
    base.Dispose( disposing );
  }

  /// <summary>
  /// Created first in InitializeComponent so that the ToolTip can be handed this container when it
  /// is built.
  /// </summary>
  private System.ComponentModel.IContainer components;

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
    this.components = new System.ComponentModel.Container();
    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Preferences));
    this.button1 = new System.Windows.Forms.Button();
    this.AutoLoginCheckBox = new System.Windows.Forms.CheckBox();
    this.DeletePromptCheckBox = new System.Windows.Forms.CheckBox();
    this.AlertSoundCheckBox = new System.Windows.Forms.CheckBox();
    this.ShowTimeStampCheckBox = new System.Windows.Forms.CheckBox();
    this.ResampleImagesCheckBox = new System.Windows.Forms.CheckBox();
    this.AlertSoundPlayButton = new System.Windows.Forms.Button();
    this.ChatSoundPlayButton = new System.Windows.Forms.Button();
    this.ChooseAlertSoundButton = new System.Windows.Forms.Button();
    this.ChooseChatSoundButton = new System.Windows.Forms.Button();
    this.ClearChatSoundButton = new System.Windows.Forms.Button();
    this.ClearAlertSoundButton = new System.Windows.Forms.Button();
    this.toolTip = new System.Windows.Forms.ToolTip(this.components);
    this.DontPopupPicturesCheckbox = new System.Windows.Forms.CheckBox();
    this.SuspendLayout();
    // 
    // button1
    // 
    this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.button1.Location = new System.Drawing.Point(152, 232);
    this.button1.Name = "button1";
    this.button1.Size = new System.Drawing.Size(80, 23);
    this.button1.TabIndex = 0;
    this.button1.Text = "OK";
    this.button1.Click += new System.EventHandler(this.button1_Click);
    // 
    // AutoLoginCheckBox
    // 
    this.AutoLoginCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.AutoLoginCheckBox.Location = new System.Drawing.Point(16, 40);
    this.AutoLoginCheckBox.Name = "AutoLoginCheckBox";
    this.AutoLoginCheckBox.Size = new System.Drawing.Size(208, 24);
    this.AutoLoginCheckBox.TabIndex = 1;
    this.AutoLoginCheckBox.Text = "Automatic Login";
    this.AutoLoginCheckBox.CheckedChanged += new System.EventHandler(this.AutoLoginCheckBox_CheckedChanged);
    // 
    // DeletePromptCheckBox
    // 
    this.DeletePromptCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.DeletePromptCheckBox.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
    this.DeletePromptCheckBox.Location = new System.Drawing.Point(16, 16);
    this.DeletePromptCheckBox.Name = "DeletePromptCheckBox";
    this.DeletePromptCheckBox.Size = new System.Drawing.Size(208, 24);
    this.DeletePromptCheckBox.TabIndex = 2;
    this.DeletePromptCheckBox.Text = "Delete Files Without Prompting";
    this.DeletePromptCheckBox.CheckedChanged += new System.EventHandler(this.DeletePromptCheckBox_CheckedChanged);
    // 
    // AlertSoundCheckBox
    // 
    this.AlertSoundCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.AlertSoundCheckBox.Location = new System.Drawing.Point(16, 112);
    this.AlertSoundCheckBox.Name = "AlertSoundCheckBox";
    this.AlertSoundCheckBox.Size = new System.Drawing.Size(208, 24);
    this.AlertSoundCheckBox.TabIndex = 3;
    this.AlertSoundCheckBox.Text = "Use Alert Sounds";
    this.AlertSoundCheckBox.CheckedChanged += new System.EventHandler(this.AlertSoundCheckBox_CheckedChanged);
    // 
    // ShowTimeStampCheckBox
    // 
    this.ShowTimeStampCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.ShowTimeStampCheckBox.Location = new System.Drawing.Point(16, 88);
    this.ShowTimeStampCheckBox.Name = "ShowTimeStampCheckBox";
    this.ShowTimeStampCheckBox.Size = new System.Drawing.Size(208, 24);
    this.ShowTimeStampCheckBox.TabIndex = 5;
    this.ShowTimeStampCheckBox.Text = "Show Time in Chat Window";
    this.ShowTimeStampCheckBox.CheckedChanged += new System.EventHandler(this.ShowTimeStampCheckBox_CheckedChanged);
    // 
    // ResampleImagesCheckBox
    // 
    this.ResampleImagesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.ResampleImagesCheckBox.Location = new System.Drawing.Point(16, 64);
    this.ResampleImagesCheckBox.Name = "ResampleImagesCheckBox";
    this.ResampleImagesCheckBox.Size = new System.Drawing.Size(208, 24);
    this.ResampleImagesCheckBox.TabIndex = 6;
    this.ResampleImagesCheckBox.Text = "Resample Images (faster sharing)";
    this.ResampleImagesCheckBox.CheckedChanged += new System.EventHandler(this.ResampleImagesCheckBox_CheckedChanged);
    // 
    // AlertSoundPlayButton
    // 
    this.AlertSoundPlayButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.AlertSoundPlayButton.Location = new System.Drawing.Point(8, 166);
    this.AlertSoundPlayButton.Name = "AlertSoundPlayButton";
    this.AlertSoundPlayButton.Size = new System.Drawing.Size(72, 24);
    this.AlertSoundPlayButton.TabIndex = 7;
    this.AlertSoundPlayButton.Text = "Alert Sound";
    this.AlertSoundPlayButton.Click += new System.EventHandler(this.AlertSoundPlayButton_Click);
    // 
    // ChatSoundPlayButton
    // 
    this.ChatSoundPlayButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.ChatSoundPlayButton.Location = new System.Drawing.Point(8, 198);
    this.ChatSoundPlayButton.Name = "ChatSoundPlayButton";
    this.ChatSoundPlayButton.Size = new System.Drawing.Size(72, 23);
    this.ChatSoundPlayButton.TabIndex = 8;
    this.ChatSoundPlayButton.Text = "Chat Sound";
    this.ChatSoundPlayButton.Click += new System.EventHandler(this.ChatSoundPlayButton_Click);
    // 
    // ChooseAlertSoundButton
    // 
    this.ChooseAlertSoundButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.ChooseAlertSoundButton.ForeColor = System.Drawing.Color.Blue;
    this.ChooseAlertSoundButton.Location = new System.Drawing.Point(112, 166);
    this.ChooseAlertSoundButton.Name = "ChooseAlertSoundButton";
    this.ChooseAlertSoundButton.Size = new System.Drawing.Size(120, 23);
    this.ChooseAlertSoundButton.TabIndex = 9;
    this.ChooseAlertSoundButton.Text = "default...";
    this.ChooseAlertSoundButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    this.ChooseAlertSoundButton.Click += new System.EventHandler(this.ChooseAlertSoundButton_Click_1);
    this.ChooseAlertSoundButton.MouseHover += new System.EventHandler(this.ChooseAlertSoundButton_MouseHover);
    // 
    // ChooseChatSoundButton
    // 
    this.ChooseChatSoundButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.ChooseChatSoundButton.ForeColor = System.Drawing.Color.Blue;
    this.ChooseChatSoundButton.Location = new System.Drawing.Point(112, 198);
    this.ChooseChatSoundButton.Name = "ChooseChatSoundButton";
    this.ChooseChatSoundButton.Size = new System.Drawing.Size(120, 23);
    this.ChooseChatSoundButton.TabIndex = 10;
    this.ChooseChatSoundButton.Text = "default...";
    this.ChooseChatSoundButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    this.ChooseChatSoundButton.Click += new System.EventHandler(this.ChooseChatSoundButton_Click);
    this.ChooseChatSoundButton.MouseHover += new System.EventHandler(this.ChooseChatSoundButton_MouseHover);
    // 
    // ClearChatSoundButton
    // 
    this.ClearChatSoundButton.BackColor = System.Drawing.SystemColors.Control;
    this.ClearChatSoundButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
    this.ClearChatSoundButton.Image = ((System.Drawing.Bitmap)(resources.GetObject("ClearChatSoundButton.Image")));
    this.ClearChatSoundButton.Location = new System.Drawing.Point(80, 198);
    this.ClearChatSoundButton.Name = "ClearChatSoundButton";
    this.ClearChatSoundButton.Size = new System.Drawing.Size(24, 23);
    this.ClearChatSoundButton.TabIndex = 12;
    this.ClearChatSoundButton.Click += new System.EventHandler(this.ClearChatSoundButton_Click);
    this.ClearChatSoundButton.MouseHover += new System.EventHandler(this.ClearChatSoundButton_MouseHover);
    // 
    // ClearAlertSoundButton
    // 
    this.ClearAlertSoundButton.BackColor = System.Drawing.SystemColors.Control;
    this.ClearAlertSoundButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
    this.ClearAlertSoundButton.Image = ((System.Drawing.Bitmap)(resources.GetObject("ClearAlertSoundButton.Image")));
    this.ClearAlertSoundButton.Location = new System.Drawing.Point(80, 166);
    this.ClearAlertSoundButton.Name = "ClearAlertSoundButton";
    this.ClearAlertSoundButton.Size = new System.Drawing.Size(24, 23);
    this.ClearAlertSoundButton.TabIndex = 13;
    this.ClearAlertSoundButton.Click += new System.EventHandler(this.ClearAlertSoundButton_Click);
    this.ClearAlertSoundButton.MouseHover += new System.EventHandler(this.ClearAlertSoundButton_MouseHover);
    // 
    // DontPopupPicturesCheckbox
    // 
    this.DontPopupPicturesCheckbox.FlatStyle = System.Windows.Forms.FlatStyle.System;
    this.DontPopupPicturesCheckbox.Location = new System.Drawing.Point(16, 136);
    this.DontPopupPicturesCheckbox.Name = "DontPopupPicturesCheckbox";
    this.DontPopupPicturesCheckbox.Size = new System.Drawing.Size(208, 24);
    this.DontPopupPicturesCheckbox.TabIndex = 14;
    this.DontPopupPicturesCheckbox.Text = "Don\'t Popup New Pictures";
    this.DontPopupPicturesCheckbox.CheckedChanged += new System.EventHandler(this.DontPopupPicturesCheckbox_CheckedChanged);
    // 
    // Preferences
    // 
    this.AcceptButton = this.button1;
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.CancelButton = this.button1;
    this.ClientSize = new System.Drawing.Size(240, 270);
    this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                this.DontPopupPicturesCheckbox,
                                                                this.ClearAlertSoundButton,
                                                                this.ClearChatSoundButton,
                                                                this.ChooseChatSoundButton,
                                                                this.ChooseAlertSoundButton,
                                                                this.ChatSoundPlayButton,
                                                                this.AlertSoundPlayButton,
                                                                this.ResampleImagesCheckBox,
                                                                this.ShowTimeStampCheckBox,
                                                                this.AlertSoundCheckBox,
                                                                this.DeletePromptCheckBox,
                                                                this.AutoLoginCheckBox,
                                                                this.button1});
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "Preferences";
    this.Text = "VelveTia Preferences";
    this.Load += new System.EventHandler(this.Preferences_Load);
    this.Activated += new System.EventHandler(this.Preferences_Activated);
    this.ResumeLayout(false);

  }

  /// <summary>
  /// Runs on every activation, not once, so the boxes pick up stored values changed elsewhere while
  /// the dialog was hidden. Setting Checked here raises the CheckedChanged handlers whenever a
  /// value actually differs, so each stored value is written back and pushed into the live objects.
  /// </summary>
  private void Preferences_Activated(object sender, System.EventArgs e) {
    AutoLoginCheckBox.Checked =  IO.GetRegBool("automaticLogin");
    DeletePromptCheckBox.Checked = IO.GetRegBool("DeleteWithoutPrompting");
    AlertSoundCheckBox.Checked = IO.GetRegBool("PlayAlertSounds");
    // Reads the stored flag rather than the checkbox so the sound controls match the setting even
    // when Checked did not change and no handler fired.
    EnableSoundControls( IO.GetRegBool("PlayAlertSounds") );
    ShowTimeStampCheckBox.Checked = IO.GetRegBool("ChatShowTimeStamp");
    DontPopupPicturesCheckbox.Checked = IO.GetRegBool("DontPopupNewPictures");
    // The checkbox shows the inverse of the stored flag: a stored true means full-size sharing, so
    // the box is cleared.
    ResampleImagesCheckBox.Checked = !IO.GetRegBool("ShareFullSizeImages");
    // The sound captions have no change handler, so they are refreshed here from the stored paths
    // on every activation.
    ChooseAlertSoundButton.Text = SoundTextLabel(IO.GetReg("AlertSound"));
    ChooseChatSoundButton.Text  = SoundTextLabel(IO.GetReg("ChatSound"));
  }

  /// <summary>
  /// All six sound buttons follow the alert-sound flag together, while AlertSoundCheckBox stays
  /// enabled so it can turn them back on.
  /// </summary>
  private void EnableSoundControls(bool enableSounds) {
    AlertSoundPlayButton.Enabled = 
      ChatSoundPlayButton.Enabled = 
      ChooseChatSoundButton.Enabled = 
      ChooseAlertSoundButton.Enabled = 
      ClearChatSoundButton.Enabled = 
      ClearAlertSoundButton.Enabled = enableSounds;
  }

  private void DeletePromptCheckBox_CheckedChanged(object sender, System.EventArgs e) {
    // Stores the value only and updates no live object, so any reader must go back to the stored
    // setting.
    IO.SetReg("DeleteWithoutPrompting", DeletePromptCheckBox.Checked);
  }

  private void AutoLoginCheckBox_CheckedChanged(object sender, System.EventArgs e) {
    // Stores the flag only; nothing here logs in, the value is just read back from storage later.
    IO.SetReg("automaticLogin",  AutoLoginCheckBox.Checked );
  }

  private void AlertSoundCheckBox_CheckedChanged(object sender, System.EventArgs e) {
    IO.SetReg("PlayAlertSounds", AlertSoundCheckBox.Checked );
    EnableSoundControls( AlertSoundCheckBox.Checked );
    // Pushes the choice to the main window at once so alerts follow it without a restart.
    MainWindow.Instance.UseAlertSound = AlertSoundCheckBox.Checked;
  }

  /// <summary>
  /// Each setting is saved as soon as its box changes, so this button only closes the dialog. It is
  /// also the Accept and Cancel button, so Enter and Esc close it the same way.
  /// </summary>
  private void button1_Click(object sender, System.EventArgs e) {
    this.Close();
  }

  /// <summary>
  /// Runs once before the form is first shown, before the first Activated, so positioning happens a
  /// single time.
  /// </summary>
  private void Preferences_Load(object sender, System.EventArgs e) {
    System.Drawing.Rectangle ScreenSize 
      = System.Windows.Forms.Screen.GetBounds(this.Bounds);
    // Centres the client area on the screen holding the form. A 1024x768 screen and the 240x270
    // client give X = 512 - 120 = 392 and Y = 384 - 135 = 249.
    int NewX = ScreenSize.Width/2 - this.ClientRectangle.Width/2;
    int NewY = ScreenSize.Height/2 - this.ClientRectangle.Height/2;
    this.Location = new Point(NewX, NewY);
  }

  private void ShowTimeStampCheckBox_CheckedChanged(object sender, System.EventArgs e) {
    // Sets the static ChatWindow flag first and then stores the value read back from it, so both
    // hold the same value.
    ChatWindow.ShowTimeStamp = ShowTimeStampCheckBox.Checked;
    IO.SetReg("ChatShowTimeStamp", ChatWindow.ShowTimeStamp);
  }

  private void ResampleImagesCheckBox_CheckedChanged(object sender, System.EventArgs e) {
    // Updates the live flag first, then stores that same value, so memory and the stored setting
    // cannot disagree.
    AlbumManager.mShareFullSizeImages = !ResampleImagesCheckBox.Checked;
    IO.SetReg("ShareFullSizeImages", AlbumManager.mShareFullSizeImages);
  }

  private void AlertSoundPlayButton_Click(object sender, System.EventArgs e) {
    // Plays from the AlertSound key, with the file name button.wav passed as the second argument
    // to IO.PlayRegSound. The chat button does the same with its own key and name.
    IO.PlayRegSound("AlertSound", "button.wav");
  }

  private void ChatSoundPlayButton_Click(object sender, System.EventArgs e) {
    IO.PlayRegSound("ChatSound", "tabla01.wav");
  }

  /// <summary>
  /// Opens in the user's documents folder, and the filter lists wav files first while still
  /// allowing any file. The sender is this button, so the cast updates its own caption.
  /// </summary>
  private void ChooseChatSoundButton_Click(object sender, System.EventArgs e) {
    OpenFileDialog open = new OpenFileDialog();
    open.Multiselect         = false;
    open.InitialDirectory    = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    open.Filter              = "wav files (*.wav)|*.wav|All files (*.*)|*.*";
    if (open.ShowDialog() == DialogResult.OK) {
      // Multiselect is off, so FileNames holds exactly one entry after OK. A cancelled dialog
      // leaves the stored sound unchanged.
      IO.SetReg("ChatSound", open.FileNames[0] );
      ((Button)sender).Text = SoundTextLabel( open.FileNames[0] );
    }
  }

  /// <summary>
  /// Mirrors the chat sound picker but stores under AlertSound. A cancelled dialog leaves both the
  /// stored value and the caption as they were.
  /// </summary>
  private void ChooseAlertSoundButton_Click_1(object sender, System.EventArgs e) {
    OpenFileDialog open = new OpenFileDialog();
    open.Multiselect         = false;
    open.InitialDirectory    = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    open.Filter              = "wav files (*.wav)|*.wav|All files (*.*)|*.*";
    if (open.ShowDialog() == DialogResult.OK) {
      IO.SetReg("AlertSound", open.FileNames[0] );
      ((Button)sender).Text = SoundTextLabel( open.FileNames[0] );
    }
  }

  /// <summary>
  /// The path must not be null. An empty path means the default sound, for example "" gives
  /// "default..." and "C:\\snd\\ding.wav" gives "ding...".
  /// </summary>
  public string SoundTextLabel(string path) {
    if (path.Length == 0) {
      return "default...";
    } else {
      // GetFileNameWithoutExtension drops the folder and the extension, so the caption shows only
      // the bare name.
      return Path.GetFileNameWithoutExtension( path ) + "...";
    }
  }

  private void ClearAlertSoundButton_Click(object sender, System.EventArgs e) {
    // Storing an empty string is how the default sound is selected, matching the empty check in
    // SoundTextLabel.
    IO.SetReg("AlertSound", "");
    ChooseAlertSoundButton.Text = SoundTextLabel("");
  }

  private void ClearChatSoundButton_Click(object sender, System.EventArgs e) {
    // Works like the alert clear button but on the ChatSound key and its caption.
    IO.SetReg("ChatSound", "");
    ChooseChatSoundButton.Text = SoundTextLabel("");
  }

  private void ClearAlertSoundButton_MouseHover(object sender, System.EventArgs e) {
    // SetToolTip replaces any earlier text for this control, so hovering again does not add a
    // second tip.
    toolTip.SetToolTip((Control)sender, "Use Default Alert Sound");
  }
  private void ClearChatSoundButton_MouseHover(object sender, System.EventArgs e) {
    toolTip.SetToolTip((Control)sender, "Use Default Chat Sound");
  }

  private void ChooseAlertSoundButton_MouseHover(object sender, System.EventArgs e) {
    toolTip.SetToolTip((Control)sender, "Choose Alert Sound");
  }

  private void ChooseChatSoundButton_MouseHover(object sender, System.EventArgs e) {
    toolTip.SetToolTip((Control)sender, "Choose Chat Sound");
  }

  private void DontPopupPicturesCheckbox_CheckedChanged(object sender, System.EventArgs e) {
        // Only stores the flag, unlike the timestamp and alert handlers, so no live object picks
        // up the change from this dialog.
        IO.SetReg("DontPopupNewPictures", DontPopupPicturesCheckbox.Checked);
  }

}
}
