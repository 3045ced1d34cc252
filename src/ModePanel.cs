/*
 * Shows a drop-down of synthesizer modes and a label with the mode read back from the synth. When
 * the user commits a choice, the handler raises ModeChange and then sends a "Mode <item>" command,
 * unless mainProgram.suppressEvents is set. initializeRegisters moves the box to its Requested
 * index and raises ModeChange by hand. displayActuals copies the mode text from
 * mainProgram.regReader into the label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class ModePanel : TableLayoutPanel
{
	public MyComboBox modeBox = null;
	public MyLabel modeActual = null;

	public event EventHandler ModeChange;

	public ModePanel()
	{
		ColumnCount = 3;
		AutoSize = true;
		AutoSizeMode = AutoSizeMode.GrowAndShrink;
		BorderStyle = BorderStyle.FixedSingle;

		// Half the font height, e.g. a 14-pixel font gives 7, used as the bottom margin and as the
		// top and bottom padding.
		int vm = Font.Height >> 1;
		Margin = new Padding(0, 0, 0, vm);
		Padding = new Padding(0, vm, 0, vm);

		Label label = new MyLabel("Mode", this);
		label.TextAlign = ContentAlignment.MiddleRight;
		label.Anchor = AnchorStyles.Right;
		
		modeBox = new MyComboBox();
		Controls.Add(modeBox);
		modeBox.Name = "MODE";
		foreach (string astr in RegReader.synthModeList)
			modeBox.Items.Add(astr);
		// RegReader.synthModeList must not be empty, because setting index 0 on an empty list
		// throws.
		modeBox.SelectedIndex = 0;
		modeBox.UseText = true;
		modeBox.MaxIndex = RegReader.synthModeList.Length - 1;
		modeBox.SelectionChangeCommitted += new EventHandler(ComboBox_SelectionChangeCommitted);

		modeActual = new MyLabel(modeBox.SelectedItem.ToString(), this);	// starts out with the first choice selected

	}

	private void ComboBox_SelectionChangeCommitted(object sender, EventArgs e)
	{
		ComboBox comboBox = (ComboBox)sender;
		string sendString = "";
		switch (comboBox.Name)
		{
			case "MODE":
				// ModeChange is raised before the suppressEvents check, so subscribers still hear
				// of the change while sending is suppressed.
				if (ModeChange != null) ModeChange(sender, e);
				sendString = string.Format("Mode {0}", comboBox.SelectedItem);
				break;
			default:
				mainProgram.reportError("Mode Panel: Unknown ComboBox: " + comboBox.Name);
				return;
		}

		if (mainProgram.suppressEvents) return;
		if (sendString == "") return; // in case this isn't a command that can be sent by itself
		mainProgram.sendCommand(sendString, comboBox.Name);

	}
	public void initializeRegisters()
	{
		int n = modeBox.Requested;
		if (n != modeBox.SelectedIndex)
		{
			// Setting SelectedIndex in code does not raise SelectionChangeCommitted, so ModeChange
			// is raised here and no Mode command is sent from this path.
			modeBox.SelectedIndex = n;
			if (ModeChange != null) ModeChange(modeBox, EventArgs.Empty);	// makes sure MODE gets re-written to synth
		}
	}
	public void displayActuals()
	{
		modeActual.Text = mainProgram.regReader.synthModeText;
	}
}
