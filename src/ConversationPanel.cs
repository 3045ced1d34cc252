/*
 * Gives a raw command console. Text typed in the input box is written to the serial port when the
 * box is validated, and the port's reply is placed above the earlier output, so the newest reply
 * appears at the top.
 */
using System.Drawing;
using System.Windows.Forms;

	class ConversationPanel : FlowLayoutPanel {
		public TextBox inputBox;
		TextBox outputBox;
		public ConversationPanel() {
			Text = "Conversational Panel";
			Dock = DockStyle.Fill;
			Font = new Font(FontFamily.GenericMonospace, 10.0f);
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FlowDirection = FlowDirection.TopDown;

			inputBox = new TextBox();
			Controls.Add(inputBox);
			inputBox.Width = 650;
			inputBox.KeyDown += new KeyEventHandler(inputBox_KeyDown);
			inputBox.Validated += new System.EventHandler(inputBox_Validated);
		
			outputBox = new TextBox();
			Controls.Add(outputBox);		
			outputBox.Dock = DockStyle.Fill;
			outputBox.AutoSize = true;
			outputBox.Multiline = true;
			outputBox.Height = this.Font.Height * 40;
			outputBox.Text = "";
			outputBox.ScrollBars = ScrollBars.Vertical;
		}

		void inputBox_KeyDown(object sender, KeyEventArgs e) {
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Return) {
				e.SuppressKeyPress = true;
				// Enter is swallowed and replaced by a Tab, which moves focus away and so raises
				// Validated, whose handler sends the line.
				SendKeys.Send("{TAB}");
			}
		}

		void inputBox_Validated(object sender, System.EventArgs args) {
			if (inputBox.Text == "")
				return;
			
			bool suppTimer = mainProgram.suppressTimer;
			// The timer flag is raised while the command and its reply are exchanged, then set
			// back to its earlier value.
			mainProgram.suppressTimer = true;

			mainProgram.sp.WritePort(inputBox.Text);
			if (!mainProgram.sp.IsOpen) {
				mainProgram.Status = inputBox.Text;
			}

			string output = mainProgram.sp.commInput();
			outputBox.Text = output + "\n" + outputBox.Text;
			inputBox.Text = "";
			inputBox.Focus();

			mainProgram.suppressTimer = suppTimer;
		}
	}
