/*
 * A TextBox sized to the shared column width that turns Return into Tab, so entry moves on to the
 * next control.
 */
using System.Windows.Forms;

class MyTextBox : TextBox
{
    static RegReader regReader = mainProgram.regReader;
    public object Requested;
    public bool WriteRegisters;
    public bool changed;

    public MyTextBox()
    {
        this.Width = MainForm.colWidths14[1];
        this.Requested = "";
        WriteRegisters = true;
        changed = false;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode == Keys.Return)
        {
            // Suppressing the key press keeps Return out of the box before the Tab is sent.
            e.SuppressKeyPress = true;
            SendKeys.Send("{TAB}");
        }
    }
}
