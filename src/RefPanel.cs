/*
 * Holds the reference source choice (Internal or External) and the reference frequency, each
 * beside a label with the value read back. Committing a source choice sends "REFS <index>", and
 * changing the frequency sends "REFERENCE <value>M", unless mainProgram.suppressEvents is set.
 * initializeRegisters copies Requested values into the controls, and displayActuals fills the
 * labels from regReader.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class RefPanel : TableLayoutPanel
{
	public MyComboBox refSourceBox = null;
	public MyLabel refSourceActual = null;

	public NumberBox refFreqBox = null;
	public MyLabel refFreqActual = null;

	private RegReader regReader = mainProgram.regReader;

	public RefPanel()
	{
		ColumnCount = 3;
		AutoSize = true;
		// One font height of space below the panel.
		Margin = new Padding(0, 0, 0, this.Font.Height);
		BorderStyle = BorderStyle.FixedSingle;

		// **************************************************

		Label label = new MyLabel("Reference Source", this);
		label.TextAlign = ContentAlignment.MiddleCenter;
		label.Anchor = AnchorStyles.Right;

		refSourceBox = new MyComboBox();
		Controls.Add(refSourceBox);
		refSourceBox.Name = "REFS";
		refSourceBox.Items.Add("Internal");
		refSourceBox.Items.Add("External");
		// Index order matters: REFS sends the index itself, so Internal must stay at 0 and
		// External at 1.
		refSourceBox.SelectedIndex = 0;
		refSourceBox.MaxIndex = 2;
		refSourceBox.SelectionChangeCommitted += new EventHandler(ComboBox_SelectionChangeCommitted);

		refSourceActual = new MyLabel("", this);

		///////////////////////////// REFERENCE FREQUENCY ///////////////////////////////////////

		label = new MyLabel("Reference Freq  ", this);
		label.TextAlign = ContentAlignment.MiddleCenter;
		label.Anchor = AnchorStyles.Right;

		refFreqBox = new NumberBox();
		Controls.Add(refFreqBox);
		refFreqBox.Name = "REF";
		// Steps of 1 MHz. The six decimals come from NumberBox.
		refFreqBox.Increment = 1.0000m;
		refFreqBox.Minimum = RegReader.refFreqMin;
		refFreqBox.Maximum = RegReader.refFreqMax;
		// Range before Value, so the default cannot throw, and the handler is attached after, so
		// the default sends nothing.
		refFreqBox.Value = RegReader.refFreqDefault;
		refFreqBox.ValueChanged += new EventHandler(NumberBox_ValueChanged);

		refFreqActual = new MyLabel("MHz", this);

	}
	/////////////////////////////////////////////////////////////////////////////////////
	private void Button_Click(object sender, EventArgs e)
	{
		Button button = (Button)sender;
		string sendString = "";
		switch (button.Name)
		{
			case "RefCheck":
				sendString = string.Format("RefCheck");
				break;
			default:
				mainProgram.reportError(string.Format("Ref Panel: {0}: Unknown Button", button.Name));
				return;
		}
		if (mainProgram.suppressEvents)
			return;
		mainProgram.sendCommand(sendString);
	}
	private void NumberBox_ValueChanged(object sender, EventArgs e)
	{
		NumberBox box = (NumberBox)sender;
		decimal v = box.Value;
		string sendString = "";
		switch (box.Name)
		{
			case "REF":
				// The frequency goes out with an M suffix appended.
				sendString = string.Format("REFERENCE {0}M", v);
				break;
			case "PFD":
				sendString = string.Format("PFD {0}", v);
				break;
			default:
				mainProgram.reportError(string.Format("Ref Panel: {0}: Unknown NumberBox", box.Name));
				return;
		}
		if (mainProgram.suppressEvents)
		   return;
		if (sendString == "") return;
		// An empty string is passed as the second argument here, where the other handlers pass the
		// control's Name.
		mainProgram.sendCommand(sendString, "");
	}
	private void ComboBox_SelectionChangeCommitted(object sender, EventArgs e)
	{
		ComboBox comboBox = (ComboBox)sender;
		int i = comboBox.SelectedIndex;
		string sendString = "";
		switch (comboBox.Name)
		{
			case "REFS":
				// 0 = internal, 1 = external
				sendString = string.Format("REFS {0}", i);
				break;
			default:
				mainProgram.reportError(string.Format("Ref Panel: {0}: Unknown ComboBox", comboBox.Name));
				// This branch breaks rather than returns, so sendString stays empty and the check
				// below returns without sending.
				break;
		}

		// SelectionChangeCommitted comes only from a user's choice, not from setting SelectedIndex
		// in code. So this event firing while events are suppressed is reported as unexpected.
		if (mainProgram.suppressEvents)
		{
			mainProgram.reportError("ComboBox: Unexpected Event");
			return;
		}
		if (sendString == "") return;
		mainProgram.sendCommand(sendString, comboBox.Name);
	}
	private void ToggleButton_CheckedChanged(object sender, EventArgs e)
	{
		MyToggleButton t = (MyToggleButton)sender;
		string sendString = "";
		int v = Convert.ToInt32(t.Checked);
		t.Text = t.texts[v];
		t.BackColor = t.colors[v];

		switch (t.Name)
		{
			case "REFDB":
				sendString = string.Format("ReferenceDoubler {0}", v);
				break;
			case "REFDIV":
				sendString = string.Format("ReferenceDivider {0}", v);
				break;
			default:
				mainProgram.reportError(string.Format("Ref Panel: {0}: Unknown Toggle", t.Name));
				return;
		}
		if (mainProgram.suppressEvents)
			return;
		if (sendString == "") return;
		mainProgram.sendCommand(sendString, t.Name);
	}

	public void initializeRegisters()
	{
		// This raises no SelectionChangeCommitted, so no REFS command goes out. The frequency
		// assignment does raise ValueChanged when the value changes.
		refSourceBox.SelectedIndex = refSourceBox.Requested;
		refFreqBox.Value = refFreqBox.Requested;
	}
	public void displayActuals()
	{
		// Shows values read back from the synth; nothing is sent from here.
		refSourceActual.Text = regReader.refSourceText;
		refFreqActual.Text = regReader.refFreqText;
	}
}
