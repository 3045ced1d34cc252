/*
 * Builds a three-column grid of sweep settings where each row pairs a caption, an input for the
 * requested value and a label for the value read back, then turns user edits into text commands
 * sent through mainProgram.sendCommand. Each handler first identifies its control by Name and
 * reports unknown names, then returns without sending while mainProgram.suppressEvents is set.
 * initializeRegisters loads the Requested values kept on each control into the inputs, and
 * displayActuals copies the read-back text from the shared regReader. The Run/Halt toggle and the
 * Trigger button share one cell, and the trigger mode decides which is visible.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

class SweepPanel : TableLayoutPanel
{
    /// <summary>
    /// Backing delegate for ComboBoxChange; the add and remove accessors combine handlers into it,
    /// and it is raised only from the INTFRAC case of ComboBox_SelectionChangeCommitted.
    /// </summary>
    EventHandler ComboEvent;
    public event EventHandler ComboBoxChange
    {
        add { ComboEvent += value; }
        remove { ComboEvent -= value; }
    }

    public Label nameLabel = null;
    public NumberBox sweepStartBox = null;
    public MyLabel sweepStartActual = null;
    public NumberBox sweepStopBox = null;
    public MyLabel sweepStopActual = null;
    public NumberBox sweepStepBox = null;
    public MyLabel sweepStepActual = null;
    public NumberBox sweepRateBox = null;
    public MyLabel sweepRateActual = null;
    public NumberBox sweepRetraceBox = null;
    public MyLabel sweepRetraceActual = null;
    public MyComboBox triggerModeBox = null;
    public MyLabel triggerModeActual = null;
    public Button triggerBtn = null;
    public MyToggleButton startSweepBtn = null;
    public MyLabel StartStopLabel;
    public MyLabel sweepingActual = null;
    /// <summary>
    /// Read-back source for initializeRegisters and displayActuals, taken from mainProgram when the
    /// panel is constructed.
    /// </summary>
    RegReader regReader = mainProgram.regReader;

    public SweepPanel()
    {
        ColumnCount = 3;
        Dock = DockStyle.Fill;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BorderStyle = BorderStyle.FixedSingle;
        Padding = new Padding(Font.Height);
        Margin = new Padding(Font.Height);
        DoubleBuffered = true;
        // Layout is suspended while the controls are added and resumed once at the end.
        SuspendLayout();

        Label l = new Label();
        this.Controls.Add(l);
        l.Text = "Sweep Panel";
        l.AutoSize = true;
        l.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        l.TextAlign = ContentAlignment.MiddleCenter;
        l.BackColor = MainForm.labelColor;
        l.ForeColor = Color.White;
        l.Margin = new Padding(0, 0, 10, Font.Height);
        // One header label per column title; an empty title gets no header colours, and the one
        // titled Source is kept as nameLabel so initializeRegisters can show the source name
        // there.
        foreach (string tempName in MainForm.columnTitle)
        {
            l = new MyLabel(tempName, this);
            l.AutoSize = true;
            if (tempName != "")
            {
                l.BackColor = MainForm.labelColor;
                l.ForeColor = Color.White;
            }
            l.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            l.Margin = new Padding(0, 0, 0, Font.Height);
            if (tempName == "Source")
                this.nameLabel = l;
        }
        l = new MyLabel("Start Freq", this);
        l.TextAlign = ContentAlignment.MiddleRight;
        l.Anchor = AnchorStyles.Right;
        sweepStartBox = new NumberBox();
        this.Controls.Add(sweepStartBox);
        sweepStartBox.Name = "START";
        sweepStartBox.Increment = 1;
        // Start and stop share the range from sweepStartMin to sweepStopMax, so either box accepts
        // any frequency in the sweep span.
        sweepStartBox.Minimum = RegReader.sweepStartMin;
        sweepStartBox.Maximum = RegReader.sweepStopMax;
        sweepStartBox.Value = RegReader.sweepStartDefault;
        sweepStartBox.ValueChanged += this.NumberBox_ValueChanged;
        // Only the start read-back label begins with a number, the default start in MHz; the
        // others show just a unit until displayActuals runs.
        sweepStartActual = new MyLabel(sweepStartBox.Value.ToString() + " MHz", this);

        l = new MyLabel("Stop Freq", this);
        l.TextAlign = ContentAlignment.MiddleRight;
        l.Anchor = AnchorStyles.Right;
        sweepStopBox = new NumberBox();
        this.Controls.Add(sweepStopBox);
        sweepStopBox.Name = "STOP";
        sweepStopBox.Increment = 1;
        sweepStopBox.Minimum = RegReader.sweepStartMin;
        sweepStopBox.Maximum = RegReader.sweepStopMax;
        sweepStopBox.Value = RegReader.sweepStopDefault;
        sweepStopBox.ValueChanged += this.NumberBox_ValueChanged;
        sweepStopActual = new MyLabel("MHz", this);

        l = new MyLabel("Step Freq", this);
        l.TextAlign = ContentAlignment.MiddleRight;
        l.Anchor = AnchorStyles.Right;
        sweepStepBox = new NumberBox();
        this.Controls.Add(sweepStepBox);
        sweepStepBox.Name = "STEP";
        sweepStepBox.Increment = 1;
        // NumberBox shows six decimal places, enough for every digit this minimum carries.
        sweepStepBox.Minimum = RegReader.sweepStepMin;
        sweepStepBox.Maximum = RegReader.sweepStepMax;
        sweepStepBox.Value = RegReader.sweepStepDefault;
        sweepStepBox.ValueChanged += this.NumberBox_ValueChanged;
        sweepStepActual = new MyLabel("MHz", this);

        l = new MyLabel("Rate (milliSec)", this);
        l.TextAlign = ContentAlignment.MiddleRight;
        l.Anchor = AnchorStyles.Right;
        sweepRateBox = new NumberBox();
        this.Controls.Add(sweepRateBox);
        sweepRateBox.Name = "RATE";
        sweepRateBox.Increment = 1;
        sweepRateBox.Minimum = RegReader.sweepRateMin;
        sweepRateBox.Maximum = RegReader.sweepRateMax;
        sweepRateBox.Value = RegReader.sweepRateDefault;
        // One decimal place lets the rate be set in tenths of a millisecond, while the retrace box
        // below takes whole numbers.
        sweepRateBox.DecimalPlaces = 1;
        sweepRateBox.ValueChanged += this.NumberBox_ValueChanged;
        sweepRateActual = new MyLabel("milliSec", this);

        l = new MyLabel("Retrace Time", this);
        l.TextAlign = ContentAlignment.MiddleRight;
        l.Anchor = AnchorStyles.Right;
        sweepRetraceBox = new NumberBox();
        this.Controls.Add(sweepRetraceBox);
        sweepRetraceBox.Name = "RTIME";
        sweepRetraceBox.Increment = 1;
        sweepRetraceBox.Minimum = RegReader.sweepRetraceMin;
        sweepRetraceBox.Maximum = RegReader.sweepRetraceMax;
        sweepRetraceBox.Value = RegReader.sweepRetraceDefault;
        sweepRetraceBox.DecimalPlaces = 0;
        // The retrace box is the only one here given a starting Requested value, 0.
        sweepRetraceBox.Requested = 0;
        sweepRetraceBox.ValueChanged += this.NumberBox_ValueChanged;
        sweepRetraceActual = new MyLabel("milliSec", this);

        l = new MyLabel("Trigger Mode", this);
        l.TextAlign = ContentAlignment.MiddleRight;
        l.Anchor = AnchorStyles.Right;
        triggerModeBox = new MyComboBox();
        this.Controls.Add(triggerModeBox);
        triggerModeBox.Name = "TMODE";
        // The items follow TmodeList in order, so SelectedIndex is also an index into that list;
        // MaxIndex is its last index, for example 3 for four entries.
        foreach (string str in RegReader.TmodeList)
            triggerModeBox.Items.Add(str);
        triggerModeBox.SelectedIndex = 0;
        triggerModeBox.UseText = true;
        triggerModeBox.MaxIndex = RegReader.TmodeList.Length - 1;
        triggerModeBox.SelectionChangeCommitted += this.ComboBox_SelectionChangeCommitted;
        triggerModeActual = new MyLabel("Auto", this);

        StartStopLabel = new MyLabel("Run / Halt", this);
        StartStopLabel.TextAlign = ContentAlignment.MiddleRight;
        StartStopLabel.Anchor = AnchorStyles.Right;
        startSweepBtn = new MyToggleButton();
        this.Controls.Add(startSweepBtn);
        startSweepBtn.Name = "Sweep";
        startSweepBtn.texts = MyToggleButton.HaltRun;
        startSweepBtn.colors = MyToggleButton.RedGreen;
        // Value 0 shows Halted in LightPink from the HaltRun and RedGreen pairs set just above,
        // which must be in place before Value is set.
        startSweepBtn.Value = 0;
        startSweepBtn.WriteRegisters = false;
        startSweepBtn.CheckedChanged += this.ToggleButton_CheckedChanged;
        startSweepBtn.EnabledChanged += this.ToggleButton_EnabledChanged;
        startSweepBtn.VisibleChanged += this.Control_VisibleChanged;
        startSweepBtn.Visible = true;
        // Starting disabled makes ToggleButton_EnabledChanged paint the toggle LightGray.
        startSweepBtn.Enabled = false;

        triggerBtn = new Button();
        this.Controls.Add(triggerBtn);
        triggerBtn.Name = "Trigger";
        triggerBtn.Text = "Trigger";
        triggerBtn.Width = MainForm.colWidths9[1];
        triggerBtn.Margin = Padding.Empty;
        triggerBtn.BackColor = Color.AliceBlue;
        // The Trigger button starts hidden, leaving the shared cell to the Run/Halt toggle.
        triggerBtn.Visible = false;
        triggerBtn.Click += this.Button_Click;
        triggerBtn.EnabledChanged += this.Button_EnabledChanged;
        triggerBtn.VisibleChanged += this.Control_VisibleChanged;

        sweepingActual = new MyLabel("", this);

        ResumeLayout();
    }

    /// <summary>
    /// Showing or hiding either control flips the other: showing Trigger hides Sweep, whose change
    /// then sets Trigger visible again, which it already is, so the exchange stops there. With
    /// suppressEvents set nothing is flipped.
    /// </summary>
    private void Control_VisibleChanged(object sender, EventArgs e)
    {
        if (mainProgram.suppressEvents) return;
        Control control = (Control)sender;
        string name = control.Name;
        switch (name)
        {
            case "Sweep":
                triggerBtn.Visible = !control.Visible;
                break;
            case "Trigger":
                startSweepBtn.Visible = !control.Visible;
                break;
            default:
                mainProgram.reportError("Sweep Panel: Unknown Button");
                break;
        }
    }

    /// <summary>
    /// An enabled Trigger button is SkyBlue and a disabled one LightGray; the AliceBlue set in the
    /// constructor lasts only until Enabled first changes.
    /// </summary>
    private void Button_EnabledChanged(object sender, EventArgs e)
    {
        Button b = (Button)sender;
        if (b.Enabled)
            b.BackColor = Color.SkyBlue;
        else
            b.BackColor = Color.LightGray;
    }

    /// <summary>
    /// An enabled toggle takes its colour from its colors pair at the current Value, so colors must
    /// be set before Enabled changes.
    /// </summary>
    private void ToggleButton_EnabledChanged(object sender, EventArgs e)
    {
        MyToggleButton tb = (MyToggleButton)sender;
        if (tb.Enabled)
            tb.BackColor = tb.colors[tb.Value];
        else
            tb.BackColor = Color.LightGray;
    }

    /// <summary>
    /// Caption and colour are refreshed before the suppressEvents check, so changes made from code,
    /// such as through Value, still show and only the command is held back. Checked sends RUN and
    /// unchecked sends HALT, with the same word passed as the name.
    /// </summary>
    private void ToggleButton_CheckedChanged(object sender, EventArgs e)
    {
        MyToggleButton tb = (MyToggleButton)sender;
        string send = "";
        string name = "";
        int check = Convert.ToInt32(tb.Checked);
        tb.Text = tb.texts[check];
        tb.BackColor = tb.colors[check];
        switch (tb.Name)
        {
            case "Sweep":
                send = string.Format("{0}", tb.Checked ? "RUN" : "HALT");
                name = send;
                break;
            default:
                mainProgram.reportError(String.Format("Sweep Panel: {0}: Unknown Toggle", tb.Name));
                return;
        }
        if (mainProgram.suppressEvents)
            return;
        if (send == "")
            return;
        mainProgram.sendCommand(send, name);
    }

    /// <summary>
    /// The Trigger button sends TRGR under its own name.
    /// </summary>
    private void Button_Click(object sender, EventArgs e)
    {
        Button b = (Button)sender;
        string send = "";
        switch (b.Name)
        {
            case "Trigger":
                send = "TRGR";
                break;
            default:
                mainProgram.reportError(String.Format("Sweep Panel: {0}: Unknown Button", b.Name));
                return;
        }
        if (mainProgram.suppressEvents)
            return;
        mainProgram.sendCommand(send, b.Name);
    }

    /// <summary>
    /// Builds the command from the box Name and value, for example RATE at 2.5 gives "RATE 2.5";
    /// only STEP adds a unit, as in "STEP 0.5 MHz".
    /// </summary>
    private void NumberBox_ValueChanged(object sender, EventArgs e)
    {
        NumberBox n = (NumberBox)sender;
        decimal val = n.Value;
        string send = string.Format("{0} {1}", n.Name, val);
        switch (n.Name)
        {
            case "START":
                break;
            case "STOP":
                break;
            case "STEP":
                send += " MHz";
                break;
            case "RATE":
                break;
            case "RTIME":
                break;
            default:
                mainProgram.reportError(String.Format("Sweep Panel: {0}: Unknown NumberBox", n.Name));
                return;
        }
        if (mainProgram.suppressEvents)
            return;
        if (send == "")
            return;
        mainProgram.sendCommand(send, n.Name);
    }

    /// <summary>
    /// WinForms raises SelectionChangeCommitted only for user choices, so assigning SelectedIndex
    /// in initializeRegisters sends nothing from here.
    /// </summary>
    private void ComboBox_SelectionChangeCommitted(object sender, EventArgs e)
    {
        ComboBox c = (ComboBox)sender;
        int val = c.SelectedIndex;
        string send = "";
        switch (c.Name)
        {
            case "INTFRAC":
                // Subscribers to ComboBoxChange hear of an INTFRAC change before its index is
                // sent.
                if (ComboEvent != null) ComboEvent(sender, e);
                send = String.Format("INTFRAC {0}", val);
                break;
            case "TMODE":
                // In manual trigger mode the Trigger button takes over the shared cell and the
                // sweep is halted.
                if (val == RegReader.triggerModeManual)
                {
                    triggerBtn.Visible = true;  // add Trigger button
                    // Setting Value 0 unchecks a running toggle, whose CheckedChanged then sends
                    // HALT unless events are suppressed.
                    startSweepBtn.Value = 0;    // halt sweep
                }
                else
                    startSweepBtn.Visible = true;   // restore sweep control if necessary
                // Sends the item text, not the index, for example "TMODE AUTO".
                send = string.Format("TMODE {0}", c.SelectedItem);
                break;
            default:
                // An unknown box is reported and, with send left empty, nothing is sent.
                mainProgram.reportError(String.Format("Unknown ComboBox: {0}", c.Name));
                break;
        }
        if (mainProgram.suppressEvents)
            return;
        if (send == "")
            return;
        mainProgram.sendCommand(send, c.Name);
    }

    /// <summary>
    /// Copies each control's Requested value into it, clamping start to at least 10 and stop to at
    /// most 50000, so a requested start of 5 becomes 10. These assignments can raise the change
    /// handlers, which send commands unless mainProgram.suppressEvents is set.
    /// </summary>
    public void initializeRegisters()
    {
        nameLabel.Text = regReader.sourceName;
        sweepStartBox.Value = Math.Max(sweepStartBox.Requested, 10.0000m);
        sweepStopBox.Value = Math.Min(sweepStopBox.Requested, 50000.0000m);
        sweepStepBox.Value = sweepStepBox.Requested;
        sweepRateBox.Value = sweepRateBox.Requested;
        sweepRetraceBox.Value = sweepRetraceBox.Requested;
        triggerModeBox.SelectedIndex = triggerModeBox.Requested;
        // Both visibilities are set here because Control_VisibleChanged does nothing while events
        // are suppressed.
        if (triggerModeBox.SelectedIndex == RegReader.triggerModeManual)
        {
            triggerBtn.Visible = true;
            startSweepBtn.Visible = false;
        }
        else
        {
            startSweepBtn.Visible = true;
            triggerBtn.Visible = false;
        }
        // Requested holds an int as an object; MyToggleButton starts it at -1, which Value masks
        // to 1, Running.
        startSweepBtn.Value = (int)startSweepBtn.Requested;
    }

    /// <summary>
    /// Copies the read-back strings from regReader into the actual-value labels and sends nothing.
    /// </summary>
    public void displayActuals()
    {
        sweepStartActual.Text = regReader.sweepStartText;
        sweepStopActual.Text = regReader.sweepStopText;
        sweepStepActual.Text = regReader.sweepStepText;
        sweepRateActual.Text = regReader.sweepRateText;
        sweepRetraceActual.Text = regReader.sweepRetraceText;
        triggerModeActual.Text = regReader.triggerModeText;
        sweepingActual.Text = regReader.sweepRunningText;
    }
}
