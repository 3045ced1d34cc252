/*
 * Holds the RF level box and the RF output and synth power toggles, each beside a label with the
 * value read back. User changes send "PWR", "oen" or "pdn" commands through
 * mainProgram.sendCommand, unless mainProgram.suppressEvents is set. initializeRegisters pushes
 * each control's Requested value into it. displayActuals only copies text from regReader into the
 * labels.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class PowerPanel : TableLayoutPanel
{
	public NumberBox RfLevelBox = null;
	public MyLabel RfLevelActual = null;

	public MyToggleButton RfEnable = null;
	public MyLabel RFenableActual  = null;

	public MyToggleButton powerBtn = null;
	public MyLabel powerActual = null;

	private RegReader regReader = mainProgram.regReader;

	public PowerPanel()
	{
		ColumnCount = 3;
		AutoSize = true;
		AutoSizeMode = AutoSizeMode.GrowAndShrink;
		BorderStyle = BorderStyle.FixedSingle;
		// Leaves one font height of space above and below the panel.
		this.Margin = new Padding(0, this.Font.Height, 0, this.Font.Height);
		// *****************************************************

		Label label = null;

		label = new MyLabel("RF Level", this);
		label.TextAlign = ContentAlignment.MiddleRight;
		label.Anchor = AnchorStyles.Right;

		RfLevelBox = new NumberBox();
		Controls.Add(RfLevelBox);
		RfLevelBox.Name = "PWR";
		// Two decimals here, overriding the six that NumberBox sets.
		RfLevelBox.DecimalPlaces = 2;
		RfLevelBox.Increment = RegReader.RfLevelStep;
		RfLevelBox.Minimum = RegReader.RfLevelMin;
		RfLevelBox.Maximum = RegReader.RfLevelMax;
		// Minimum and Maximum are set before Value, because NumericUpDown throws when Value lies
		// outside its range. The handler is attached afterwards, so this initial value sends
		// nothing.
		RfLevelBox.Value = RegReader.RfLevelDefault;
		RfLevelBox.ValueChanged += new EventHandler(NumberBox_ValueChanged);

		RfLevelActual = new MyLabel("dBm    ", this);

		//------------------------------

		label = new MyLabel("RF Output", this);
		label.TextAlign = ContentAlignment.MiddleRight;
		label.Anchor = AnchorStyles.Right;

		RfEnable = new MyToggleButton();
		Controls.Add(RfEnable);
		RfEnable.Name = "OEN";
		RfEnable.texts = MyToggleButton.OffOn;
		RfEnable.colors = MyToggleButton.RedGreen;
		// Set before the CheckedChanged handler is attached, so the starting state sends no
		// command.
		RfEnable.Value = 1;
		RfEnable.CheckedChanged += new EventHandler(ToggleButton_CheckedChanged);


		RFenableActual = new MyLabel("", this);

		//--------------------------

		label = new MyLabel("Synth Power", this);
		label.TextAlign = ContentAlignment.MiddleRight;
		label.Anchor = AnchorStyles.Right;

		powerBtn = new MyToggleButton();
		Controls.Add(powerBtn);
		powerBtn.Name = "PDN";
		powerBtn.texts = MyToggleButton.OffOn;
		powerBtn.colors = MyToggleButton.RedGreen;
		powerBtn.Value = 1;
		powerBtn.CheckedChanged += new EventHandler(ToggleButton_CheckedChanged);

		powerActual = new MyLabel("", this);


	}
	private void NumberBox_ValueChanged(object sender, EventArgs e)
	{
		NumberBox box = (NumberBox)sender;
		string sendString = "";
		switch (box.Name)
		{
			case "PWR":
				sendString = string.Format("PWR {0}", box.Value);
				break;
			default:
				mainProgram.reportError(string.Format("Power Panel: {0}: Unknown NumberBox", box.Name));
				return;
		}
		// The command is built and unknown names are reported before this check, so errors still
		// show while sending is suppressed.
		if (mainProgram.suppressEvents) return;
		mainProgram.sendCommand(sendString, box.Name);
	}
	
	private void ToggleButton_CheckedChanged(object sender, EventArgs e)
	{
		MyToggleButton t = (MyToggleButton)sender;
		string sendString = "";
		// Unchecked gives 0 and checked gives 1. That indexes texts and colors, so both need at
		// least two entries; a checked Synth Power button sends "pdn 1".
		int v = Convert.ToInt32(t.Checked);
		t.Text = t.texts[v];
		t.BackColor = t.colors[v];
		switch (t.Name)
		{
			case "OEN":
				sendString = string.Format("oen {0}", v);
				break;
			case "PDN":
				sendString = string.Format("pdn {0}", v);
				break;
			default:
				mainProgram.reportError(string.Format("Power Panel: {0}: Unknown Toggle", t.Name));
				return;
		}
		if (mainProgram.suppressEvents) return;
		if (sendString == "") return;
		mainProgram.sendCommand(sendString, t.Name);
	}

	public void initializeRegisters()
	{
		// Assigning Value raises ValueChanged when the value differs, and that sends PWR unless
		// suppressEvents is set.
		RfLevelBox.Value = RfLevelBox.Requested;
		RfEnable.Value = (int)RfEnable.Requested;
		powerBtn.Value = (int)powerBtn.Requested;
	}
	public void displayActuals()
	{
		RfLevelActual.Text = regReader.RfLevelText;
		RFenableActual.Text = regReader.RFenabledText;
		powerActual.Text = regReader.powerOnText;
	}
}
