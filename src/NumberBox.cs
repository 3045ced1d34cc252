/*
 * A numeric box showing six decimals whose Requested value accepts only values within
 * Minimum..Maximum. The Enter key moves focus on, as Tab does.
 */
using System.Windows.Forms;

class NumberBox : NumericUpDown 
{
	static RegReader regReader = mainProgram.regReader;
	private decimal requested;
	public bool WriteRegisters;

	public NumberBox()
	{
		Width = MainForm.colWidths14[1];
		DecimalPlaces = 6;
		Margin = Padding.Empty;
		// Set on the field, so it bypasses the range check in Requested.
		requested = -1;
		WriteRegisters = true;
	}

	protected override void OnKeyDown( KeyEventArgs e )
	{
		base.OnKeyDown(e);
		if (e.KeyCode == System.Windows.Forms.Keys.Return)
		{
			e.SuppressKeyPress = true;
			SendKeys.Send("{TAB}");
		}

	}
	public decimal Requested
	{
		get { return requested; }
		set {
			if (value >= this.Minimum && value <= this.Maximum)
				requested = value;
			else
			{
				mainProgram.reportError(string.Format("{0} Value ({1} MHz) is out of range.", this.Name, value));
				// For example, with range 0..10, a request of 12 is reported and Requested falls
				// back to the current Value.
				requested = this.Value; // need to reset requested to something!
			}
		}
	}
}
