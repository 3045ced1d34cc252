/*
 * Builds the About dialog: a fixed border, auto-sizing form whose heading text and version line
 * come from the executing assembly's attributes. Its labels, a clickable link and an OK button are
 * stacked top-down in a flow panel. It copies the main form's icon, so the main form must exist
 * first, and the caller chooses its position.
 */
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

	class AboutDialog : Form {
		protected FlowLayoutPanel flow;
		protected Button btnOk;

		public AboutDialog() {
			Assembly assembly = this.GetType().Assembly;
			// Each attribute must be present on the assembly, because GetCustomAttributes
			// otherwise returns an empty array and indexing [0] throws.
			AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
			string title = titleAttribute.Title;
			AssemblyFileVersionAttribute versionAttribute = (AssemblyFileVersionAttribute)assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0];
			string version = versionAttribute.Version.Substring(0, 7);
			AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
			string copyright = copyrightAttribute.Copyright;

			this.Text = "About " + title;
			this.AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Icon = mainProgram.mainForm.Icon;
			StartPosition = FormStartPosition.Manual;

			flow = new FlowLayoutPanel();
			flow.Parent = this;
			flow.AutoSize = true;
			flow.FlowDirection = FlowDirection.TopDown;

			Label label = new Label();
			label.Parent = flow;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.None;
			label.Text = title + " Version " + version;
			label.Font = new Font(FontFamily.GenericSerif, 24f, FontStyle.Italic);

			label = new Label();
			label.Parent = flow;
			label.Text = "© 2024 by Jordan Ellery";
			label.AutoSize = true;
			label.Anchor = AnchorStyles.None;
			label.Margin = new Padding(this.Font.Height);
			label.Font = new Font(FontFamily.GenericSerif, 16f);

			LinkLabel link = new LinkLabel();
			link.Parent = flow;
			link.AutoSize = true;
			link.Anchor = AnchorStyles.None;
			link.Margin = new Padding(this.Font.Height);
			link.Text = "Brightfield Labs";
			link.Font = new Font(FontFamily.GenericSerif, 16f);
			// The link area starts at 0 and spans 16 characters, which is the whole link text.
			link.LinkArea = new LinkArea(0, 16);
			link.LinkClicked += (sender, e) => {
				Process.Start("http://www.brightfield-labs.example");
			};

			btnOk = new Button();
			btnOk.Text = "&OK";
			btnOk.Parent = flow;
			btnOk.AutoSize = true;
			btnOk.Anchor = AnchorStyles.None;
			btnOk.Margin = new Padding(this.Font.Height);
			// The control box is hidden, so this DialogResult is what closes the dialog when it is
			// shown modally.
			btnOk.DialogResult = DialogResult.OK;
		}
	}
