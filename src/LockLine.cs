/*
 * Builds a status strip with a blank spacer label and a raised, bordered lock indicator that
 * starts grey with "Not Locked" and changes only when the write-only Lock property is assigned.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class LockLine : StatusStrip
{
    private ToolStripStatusLabel lockLabel = null;

    public LockLine()
    {
        // Index 0 sizes the spacer and index 1 sizes the indicator, so the shared array needs at
        // least two entries.
        int[] width = MainForm.colWidths9;
        this.BackColor = Color.Ivory;
        this.SizingGrip = false;
        ToolStripStatusLabel t = new ToolStripStatusLabel();
        this.Items.Add(t);
        t.Width = width[0];
        t.AutoSize = false;

        lockLabel = new ToolStripStatusLabel();
        this.Items.Add(lockLabel);
        lockLabel.AutoSize = false;
        lockLabel.Text = "Not Locked";
        lockLabel.Width = width[1];
        lockLabel.ForeColor = System.Drawing.Color.White;
        lockLabel.BackColor = System.Drawing.Color.Gray;
        lockLabel.Padding = new Padding(this.Font.Height, 0, this.Font.Height, 0);
        lockLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        lockLabel.BorderStyle = Border3DStyle.Raised;
    }


    private static System.Drawing.Color[] RedGreen = 
        {   System.Drawing.Color.Red, //0
            System.Drawing.Color.Green,     //1
        };

    public bool Lock
    {
        set
        {
            lockLabel.Text = (value) ? "Locked" : "Not Locked";
            // Converting true gives 1 and picks Green; false gives 0 and picks Red.
            lockLabel.BackColor = RedGreen[Convert.ToInt32(value) & 1];
        }
    }


}
