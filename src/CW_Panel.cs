/*
 * Builds the CW settings panel as a three-column table of caption, input and readback cells, and
 * turns user edits into text commands sent through mainProgram.sendCommand. Each input's Name
 * serves as the command keyword and as the key the change handlers switch on, so renaming a
 * control changes both its command and its routing. The handlers return before sending while
 * mainProgram.suppressEvents is set, which lets AllState.unpack load values silently.
 * initializeRegisters copies each control's Requested value in, and displayActuals copies the
 * register reader's text fields out.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

	class CW_Panel : TableLayoutPanel
	{
		public MyTextBox nameBox;
		public NumberBox freqBox;
		public MyLabel freqActual;
		public NumberBox freqStepBox;
		public MyLabel freqStepActual;
		public NumberBox offsetBox;
		public MyLabel offsetActual;
		public MyComboBox spurModeBox;
		public MyLabel spurModeActual;
		private RegReader regReader;
		public int rowCount;

		public CW_Panel() {
			nameBox = null;
			freqBox = null;
			freqActual = null;
			freqStepBox = null;
			freqStepActual = null;
			offsetBox = null;
			offsetActual = null;
			spurModeBox = null;
			spurModeActual = null;
			regReader = mainProgram.regReader;
			rowCount = 0;
			
			// With three columns, each row is filled by adding a caption, an input and a readback
			// label in turn, and every fourth control starts a new row.
			this.ColumnCount = 3;
			
			this.Dock = DockStyle.Fill;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			this.BorderStyle = BorderStyle.FixedSingle;
			this.Padding = this.Margin = new Padding(Font.Height);

			this.SuspendLayout();

			//---------------------------------------------------------------------

			Label label = new Label();
			this.Controls.Add(label);
			label.Text = "Main (CW) Panel";
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.BackColor = MainForm.labelColor;
			label.ForeColor = Color.White;
			label.Padding = new Padding(0,3,0,3);
			label.Margin = new Padding(0, 0, 10, Font.Height);
			
			// The header row comes from MainForm.columnTitle. The title starting with "Source"
			// becomes the editable name box, empty titles become labels without the header
			// colours, and every other title becomes a coloured header label.
			foreach(string s in MainForm.columnTitle) {
				if(s.StartsWith("Source")) {
					nameBox = new MyTextBox();
					this.Controls.Add(nameBox);
					nameBox.Text = s;
					nameBox.Name = "Name";
					nameBox.WriteRegisters = false;
					nameBox.AutoSize = true;
					nameBox.BackColor = MainForm.labelColor;
					nameBox.ForeColor = Color.White;
					nameBox.Margin = new Padding(0, 0, 0, Font.Height);
					// Name edits are sent on Leave instead of on every keystroke. TextChanged only
					// marks the box as changed, and textBox_Leave sends once.
					nameBox.TextChanged += new EventHandler(textBox_TextChanged);
					nameBox.Leave += new EventHandler(textBox_Leave);
				} else {
					label = new Label();
					this.Controls.Add(label);
					label.Text = s;
					label.AutoSize = true;
					if (s != "") {
						label.BackColor = MainForm.labelColor;
						label.ForeColor = Color.White;
					}
					label.Anchor = AnchorStyles.Left | AnchorStyles.Right;
					label.Padding = new Padding(0,3,0,3);
					label.Margin = new Padding(0, 0, 0, Font.Height);
				}
			}
			rowCount++;

			//---------------------------------------------------------------------

			rowCount++;
			rowCount++;
			label = new MyLabel("Frequency", this);
			label.TextAlign = ContentAlignment.MiddleRight;
			label.Anchor = AnchorStyles.Right;

			freqBox = new NumberBox();
			this.Controls.Add(freqBox);
			freqBox.Name = "Freq";
			// The frequency box steps by the default step until the step box changes;
			// NumberBox_ValueChanged then copies the new step into this Increment.
			freqBox.Increment = RegReader.FreqStepDefault;
			freqBox.Minimum = RegReader.FreqMin;
			freqBox.Maximum = RegReader.FreqMax;
			freqBox.Value = RegReader.freqDefault;
			// The handler is attached after the initial value is set, so building the panel sends
			// no command for this box; the other boxes follow the same order.
			freqBox.ValueChanged += new EventHandler(NumberBox_ValueChanged);

			freqActual = new MyLabel("MHz", this);

			//---------------------------------------------------------------------

			rowCount++;
			label = new MyLabel("Step Frequency", this);
			label.TextAlign = ContentAlignment.MiddleRight;
			label.Anchor = AnchorStyles.Right;

			freqStepBox = new NumberBox();
			this.Controls.Add(freqStepBox);
			freqStepBox.Name = "FSTEP";
			freqStepBox.Minimum = RegReader.FreqStepMin;
			freqStepBox.Maximum = RegReader.FreqStepMax;
			freqStepBox.Value = RegReader.FreqStepDefault;
			freqStepBox.AutoSize = false;
            freqStepBox.ValueChanged += new EventHandler(NumberBox_ValueChanged);

			freqStepActual = new MyLabel("MHz", this);

			//---------------------------------------------------------------------

			rowCount++;
			label = new MyLabel("Offset Freq", this);
			label.TextAlign = ContentAlignment.MiddleRight;
			label.Anchor = AnchorStyles.Right;

			offsetBox = new NumberBox();
			this.Controls.Add(offsetBox);
			offsetBox.Name = "OFFSET";
			offsetBox.Increment = 1.0000m;
			offsetBox.Minimum = RegReader.OffsetMin;
			offsetBox.Maximum = RegReader.OffsetMax;
			offsetBox.Value = RegReader.OffsetDefault;
			offsetBox.ValueChanged += new EventHandler(NumberBox_ValueChanged);

			offsetActual = new MyLabel("MHz", this);

			//---------------------------------------------------------------------

			rowCount++;
			label = new MyLabel("Spur Mode", this);
			label.TextAlign = ContentAlignment.MiddleRight;
			label.Anchor = AnchorStyles.Right;

			spurModeBox = new MyComboBox();
			this.Controls.Add(spurModeBox);
			spurModeBox.Name = "SDN";
			foreach (String name in RegReader.spurModeList)
				spurModeBox.Items.Add(name);
			spurModeBox.SelectedIndex = 0;
			// MaxIndex bounds the Requested property, so it must match the option count: three
			// options give MaxIndex 2.
			spurModeBox.MaxIndex = RegReader.spurModeList.Length - 1;
			spurModeBox.SelectionChangeCommitted += new EventHandler(ComboBox_SelectionChangeCommitted);

			spurModeActual = new MyLabel("", this);
			//---------------------------------------------------------------------

			this.ResumeLayout();
		}

		private void textBox_Leave(object sender, EventArgs e) {
			MyTextBox txt = (MyTextBox)sender;

			// Leave fires on every loss of focus, so the changed flag limits sending to edits made
			// since the last send.
			if(!txt.changed)
				return;
			txt.changed = false;
			
			if (mainProgram.suppressEvents)
				return;

			mainProgram.mainForm.sweepPanel.nameLabel.Text = txt.Text;

			string cmd = string.Format("Name {0}", txt.Text);
			mainProgram.sendCommand(cmd, txt.Name);
		}

		private void textBox_TextChanged(object sender, EventArgs e) {
			if (mainProgram.suppressEvents)
				return;
			
			MyTextBox txt = (MyTextBox)sender;
			txt.changed = true;
		}

		private void NumberBox_ValueChanged(object sender, EventArgs e) {
			NumberBox txt = (NumberBox)sender;

			decimal val = txt.Value;
			// The default command is the control name, the value and an M suffix, so the step box
			// at 0.5 gives "FSTEP 0.5 M".
			string cmd = string.Format("{0} {1} M", txt.Name, val);

			switch (txt.Name) {
				case "Freq":
					break;
				case "FSTEP":
					// The step is applied to freqBox.Increment before the suppressEvents check, so
					// loading a saved step also updates the frequency box's arrow step.
					freqBox.Increment = val;
					break;
				case "OFFSET":
					break;
				case "PHASE":
					cmd = string.Format("PHASE {0}", val);
					break;
				default:
					mainProgram.reportError(string.Format("CW Panel: {0}: Unknown NumberBox", txt.Name));
					return;
			}

			if (mainProgram.suppressEvents)
				return;

			mainProgram.sendCommand(cmd, txt.Name);

			switch (txt.Name) {
				case "OFFSET":
					// After an offset change, the frequency is queried again and all readbacks are
					// redisplayed.
					regReader.Query("Freq");
					mainProgram.mainForm.displayActuals();
					break;
			}
		}

		private void ComboBox_SelectionChangeCommitted(object sender, EventArgs e) {
			ComboBox cb = (ComboBox)sender;
			int x = cb.SelectedIndex;
			string cmd = "";
			switch (cb.Name) {
				case "SDN":
					if (!mainProgram.sp.IsOpen)
						mainProgram.regReader.spurMode = x;
					// The selected index picks the command argument from
					// RegReader.spurModeOptions, so that array must line up with the spurModeList
					// entries used to fill the box.
					cmd = string.Format("SDN {0}", RegReader.spurModeOptions[x]);
					break;
				default:
					mainProgram.reportError(string.Format("CW Panel: {0}: Unknown ComboBox", cb.Name));
					break;
			}

			// An empty command means an unknown combo box, which has already been reported, so
			// nothing is sent.
			if (cmd == "")
				return;

			mainProgram.sendCommand(cmd, cb.Name);

			switch (cb.Name) {
				case "INTFRAC":
					regReader.DallQuery();
					regReader.ListQuery();
					break;
			}
		}

		public void initializeRegisters() {
			// name tracks the control being set so that the warning names the one whose value
			// failed. The first failure skips all remaining assignments.
			string name = null;
			try {
				nameBox.Text			= (string)nameBox.Requested;
				name = freqBox.Name;
				freqBox.Value 			= freqBox.Requested;
				name = freqStepBox.Name;
				freqStepBox.Value 		= freqStepBox.Requested;
				name = offsetBox.Name;
				offsetBox.Value 		= offsetBox.Requested;
                name = spurModeBox.Name;
                spurModeBox.SelectedIndex	= spurModeBox.Requested;
			}
			catch {
				MessageBox.Show("Invalid Value for " + name, "Warning");
			}
		}

		public void displayActuals() {
			// The readback labels are copied from regReader's text fields, so they are only as
			// current as the reader's last update.
			freqStepActual.Text = regReader.freqStepText;
			offsetActual.Text 	= regReader.offsetText;
			spurModeActual.Text = regReader.spurModeText;
		}
	}
