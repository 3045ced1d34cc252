/*
 * Splits a status strip into a left label, set through the write-only Status1, and a bordered text
 * box on the right that Status reads and writes directly.
 */
using System.Windows.Forms;

class StatusLine : StatusStrip
{
    private ToolStripStatusLabel statusLabel1;

    public ToolStripTextBox statusBoxHolder = null;

    public StatusLine()
    {
        this.SizingGrip = false;
        statusLabel1 = new ToolStripStatusLabel();
        this.Items.Add(statusLabel1);
        statusLabel1.AutoSize = false;
        statusLabel1.Alignment = ToolStripItemAlignment.Left;
        statusLabel1.Width = MainForm.colWidths9[0];
        statusBoxHolder = new ToolStripTextBox();
        this.Items.Add(statusBoxHolder);

        statusBoxHolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

        statusBoxHolder.Alignment = ToolStripItemAlignment.Right;
        statusBoxHolder.Dock = DockStyle.Fill;
        statusBoxHolder.AutoSize = false;
        // The box spans columns 1 and 2 plus 25 pixels, so with widths of 100 and 120 it would be
        // 245 wide.
        statusBoxHolder.TextBox.Width = MainForm.colWidths9[1] + MainForm.colWidths9[2] + 25;
        statusBoxHolder.TextBox.AutoSize = false;
        statusBoxHolder.Anchor = AnchorStyles.Right;
        statusBoxHolder.Alignment = ToolStripItemAlignment.Right;

   }

    public string Status
    {
        // This reads the box's current text, so anything typed into it is returned too.
        get { return statusBoxHolder.TextBox.Text; }
        set { statusBoxHolder.TextBox.Text = value; }
    }

    public string Status1
    {
        set { statusLabel1.Text = value; }
    }
}
