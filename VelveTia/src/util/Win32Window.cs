using System.Windows.Forms;
using bedrock.util;

namespace velvetia.util {
	/// <summary>Window tricks the Forms classes don't offer directly.</summary>
	[RCS("$Header$")]
	public class Win32Window {
		/// <summary>Shows or hides a form on top of the others, leaving the focus where it was.</summary>
		public static void SetVisibleNoActivate(Form form, bool visible) {
			Form active = Form.ActiveForm;
			form.TopMost = true;
			form.Visible = visible;
			if (active != null && active != form)
				active.Activate();
		}
	}
}
