/*
 * A checkbox drawn as a button whose Value picks its caption and back colour from two-entry
 * arrays, such as HaltRun with RedGreen; texts and colors must be set before Value is.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

class MyToggleButton : CheckBox
{
    static public string[] HaltRun = { "Halted", "Running" };
    static public string[] StartStop = { "Start", "Stop" };
    static public string[] OffOn = { "Off", " On" };
    static public string[] DisabledEnabled = { "Disabled", " Enabled"};
    static public Color[] GreenRed = { Color.PaleGreen, Color.LightPink };
    static public Color[] RedGreen = { Color.LightPink, Color.PaleGreen };
    static public Color[] GrayGreen = { Color.LightGray, Color.PaleGreen };

    public object Requested;
    public bool WriteRegisters;
    public string[] texts = null;
    public Color[] colors = null;

    public MyToggleButton()
    {
        this.Appearance = Appearance.Button;
        this.Width = MainForm.colWidths9[1];
        this.Margin = Padding.Empty;
        Requested = -1;
        WriteRegisters = true;
    }

    public int Value
    {
        get { return Convert.ToInt32(Checked); }
        set
        {
            // Only the low bit counts, so 2 becomes 0 and 3 becomes 1, keeping the index inside
            // the two-entry arrays.
            value &= 1;
            this.Checked = (value == 1);
            this.Text = texts[value];
            // A disabled button keeps whatever back colour it already has.
            if (this.Enabled)
                this.BackColor = colors[value];
        }
    }
} // class MyToggleButton
