/*
 * Lets the user pick one serial number from a modal list, with one radio button per entry, the
 * first one pre-selected, and OK and Cancel below; after the dialog closes, PortIndex gives the
 * chosen entry's position in the array passed in.
 */
using System.Windows.Forms;
using System.Drawing;

class SerialNoDialog : Form
{
    protected FlowLayoutPanel groupPanel;

    public SerialNoDialog(string[] serialNumbers)
	{
		Text = "Select a Synthesizer";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        this.ControlBox = false;
        this.MinimizeBox = false;
        this.MaximizeBox = false;
        this.ShowInTaskbar = false;
        this.AutoSize = true;
        this.DesktopLocation = new System.Drawing.Point(10, 10);

        groupPanel = new FlowLayoutPanel();
        Controls.Add(groupPanel);
        groupPanel.FlowDirection = FlowDirection.TopDown;
        groupPanel.BorderStyle = BorderStyle.FixedSingle;

        RadioButton rb = null;
        // The radio buttons are added in array order, so PortIndex maps back to the same index in
        // serialNumbers.
        for (int i = 0; i < serialNumbers.Length; i++)
        {
            rb = new RadioButton();
            groupPanel.Controls.Add(rb);
            rb.Text = serialNumbers[i];
            rb.AutoSize = true;
        }
        // At least one serial number is required. With an empty array, Controls[0] throws.
        RadioButton checkedRb = (RadioButton)groupPanel.Controls[0];
        checkedRb.Checked = true;

        FlowLayoutPanel panel = new FlowLayoutPanel();
        this.Controls.Add(panel);
        // The button row sits 4 pixels under the radio group's bottom edge.
        panel.Location = new System.Drawing.Point(8, groupPanel.Bottom + 4);

        Button btn = new Button();
        panel.Controls.Add(btn);
        btn.Text = "OK";
        // When the form is shown with ShowDialog, these DialogResult values close it and become
        // its return value, and AcceptButton and CancelButton tie them to Enter and Escape.
        btn.DialogResult = DialogResult.OK;
        btn.AutoSize = true;
        this.AcceptButton = btn;

        btn = new Button();
        panel.Controls.Add(btn);
        btn.Text = "Cancel";
        btn.DialogResult = DialogResult.Cancel;
        btn.AutoSize = true;
        this.CancelButton = btn;
        this.Activate();
	}
    /// <summary>
    /// Scans the group in insertion order and returns the index of the first checked button, or -1
    /// if none is checked; with serials {"A", "B", "C"} and the third chosen, it returns 2.
    /// </summary>
    public int PortIndex
    {
        get
        {
            for (int i = 0; i < groupPanel.Controls.Count; i++)
            { 
                RadioButton rb = (RadioButton)groupPanel.Controls[i];
                if (rb.Checked)
                    return i;
            }
            return -1;
        }
    }
}
