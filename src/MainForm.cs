/*
 * Builds the main window of a synthesizer configuration tool and routes its menu, timer and panel
 * events. The constructor creates one instance of each panel, puts the shared mode and power
 * panels inside whichever container is shown, and gives every table the same column widths. Menu
 * handlers save and load panel state through allState, read registers into the panels, and write
 * back only the controls whose value differs from their requested value. A five-second timer polls
 * lock status over mainProgram.sp, and regReader events refresh the list and source names. The
 * constructor and initializeRegisters raise mainProgram.suppressEvents and put back its saved
 * value afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using Microsoft.VisualBasic;
/// <summary>
/// The form owns exactly one instance of each panel. modePanel and powerPanel are moved between
/// containers rather than duplicated, so any code that holds them must expect their parent to
/// change.
/// </summary>
class MainForm : Form
{
    // Form is an object. How big to make the Form object matters.
    // Windows has a preferred font size. It will usually display text 
    // larger than requested. If we choose a size that's too small,
    // it might expand the text anyway, and then there will be overlaps.
    public const int columnCount = 3;
    public const bool autoSize = true;
    /// <summary>
    /// Each description|pattern pair is one choice in the file dialogs, and the first pair is
    /// selected by default. The same filter is used for loading and saving.
    /// </summary>
    const string strFilter = "Config files (*.VR1)|*.VR1|All files (*.*)|*.*";
    static public string[] columnTitle = { "Source", "Actual" };
    static public Color labelColor = Color.MidnightBlue;
    /// <summary>
    /// These widths match the 9-point font. The 14-point set scales them by about 14/9. For
    /// example, 185 * 14 / 9 = 287.8, which rounds to 288, and 130 * 14 / 9 = 202.2, which rounds
    /// to 202.
    /// </summary>
    static public int[] colWidths9 = { 185, 130, 185 };
    static public int[] colWidths14 = { 288, 202, 288 };
    /// <summary>
    /// Set from CW_panel.GetColumnWidths() in the constructor, before the absolute column styles
    /// below are added to the panels.
    /// </summary>
    public int[] columnWidths;

    System.Windows.Forms.Timer timer;
    /// <summary>
    /// When true, the next timer tick skips the six-tick wait and queries lock status at once. The
    /// flag is cleared only after a query that gets a reply.
    /// </summary>
    public bool lockQueryNeeded = false;

    // panels (I can't remember why I named them "-panel" instead of "Panel")

    public CW_Panel CW_panel = null;
    public SweepPanel sweepPanel = null;
    public ListPanel listPanel = null;
    public ModePanel modePanel = null;
    public PowerPanel powerPanel = null;
    public RefPanel refPanel = null;
    public ConversationPanel conversationPanel = null;
    public LockLine lockLine = null;
    public StatusLine statusLine = null;
    public MyMenuStrip menu = null;
    /// <summary>
    /// This reference is captured once, when the form is built. The code below uses both this field
    /// and mainProgram.regReader, which refer to the same object unless mainProgram.regReader is
    /// replaced later.
    /// </summary>
    RegReader regReader = mainProgram.regReader;  // shorthand

    public AllState allState = null;
    /// <summary>
    /// Counts the ticks since the last successful lock query. Timer_TickHandler resets it to zero
    /// after each reply.
    /// </summary>
    private int timerTickCounter = 0;

    // what to do on startup
    public MainForm()
    {
        // my stuff
        Text = "Dordazo 5030 Configuration Manager - "+mainProgram.sp.serialNumber;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // Loads the icon as an embedded manifest resource from the assembly that holds this form's
        // type.
        Icon = new Icon(this.GetType(), "Dordazo.V_favicon.ico");
        Font = new Font("Segoe UI", 9.0F);
        BackColor = Color.Ivory;
        DoubleBuffered = true;

        // source name has changed
        regReader.ListChange += new EventHandler(regReader_ListChange);
        // A name change is copied into the labels of both the sweep panel and the list panel.
        regReader.NameChange += new EventHandler(regReader_NameChange);

        bool suppressEventsSave = mainProgram.suppressEvents;
        // Building the panels sets the values of their controls. While the flag is raised, any
        // handler that checks mainProgram.suppressEvents ignores those changes. The saved value is
        // put back near the end of the constructor.
        mainProgram.suppressEvents = true;

        // create main panels and let them create their sub-panels
        modePanel = new ModePanel();
        modePanel.ModeChange += new EventHandler(Mode_Change);

        powerPanel = new PowerPanel();
        refPanel = new RefPanel();
        CW_panel = new CW_Panel();
        Controls.Add(CW_panel);
        // add the sub-panels to CW_Panel as Controls
        CW_panel.Controls.Add(modePanel, 0, 1);
        CW_panel.SetColumnSpan(modePanel, 3);
        CW_panel.Controls.Add(powerPanel);
        CW_panel.SetColumnSpan(powerPanel, 3);
        CW_panel.Controls.Add(refPanel);
        CW_panel.SetColumnSpan(refPanel, 3);
        CW_panel.Visible = false;

        sweepPanel = new SweepPanel();
        Controls.Add(sweepPanel);
        sweepPanel.Visible = false;
        // give it its events
        sweepPanel.ComboBoxChange += new EventHandler(sweepPanel_ComboBoxChange);

        // This is read before the absolute column styles are added in the loop below.
        columnWidths = CW_panel.GetColumnWidths();
        // add column widths for each panel
        foreach (int w in colWidths9)
        {
            // Every table gets the same three absolute widths, so columns line up across panels.
            // menu_MenuFontChange later changes these widths by index, which assumes each panel
            // keeps exactly these three styles in this order.
            CW_panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, w));
            modePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, w));
            powerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, w));
            refPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, w));
            sweepPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, w));
        }

        // listPanel (for "LIST" mode)
        listPanel = new ListPanel();
        Controls.Add(listPanel);
        listPanel.Visible = false;
        // no events

        // conversationPanel
        conversationPanel = new ConversationPanel();
        Controls.Add(conversationPanel);
        conversationPanel.Visible = false;
        // NO EVENTS

        // menu
        menu = new MyMenuStrip();
        this.Controls.Add(menu);
        menu.FileMenuEvent += new EventHandler(menu_FileMenuEvent);
        menu.SynthMenuEvent += new EventHandler(menu_SynthMenuEvent);
        menu.MenuFontChange += new EventHandler(menu_MenuFontChange);
        menu.MenuPanelChange += new EventHandler(menu_MenuPanelChange);
        
        // lockline and statusline at the bottom
        lockLine = new LockLine();
        Controls.Add(lockLine);
        // The bottom lines take the form's width at this moment. They are not resized later in
        // this method.
        lockLine.Width = Width;

        statusLine = new StatusLine();
        Controls.Add(statusLine);
        statusLine.Font = menu.Font;
        statusLine.Width = Width;

        statusLine.Status1 = mainProgram.sp.status;

        CW_panel.Visible = true;

        // Events are restored before the timer is created. The timer starts only when the port is
        // already open; otherwise the Telnet or Select menu item enables it.
        mainProgram.suppressEvents = suppressEventsSave;

        timer = new System.Windows.Forms.Timer();
        timer.Tick += new EventHandler(Timer_TickHandler);
        timer.Interval = 5000;
        timer.Enabled = mainProgram.sp.IsOpen;
    }

    void regReader_ListChange(object sender, EventArgs e)
    {
        // Fired by regReader when the list contents change, so the list panel is rebuilt from the
        // latest values.
        listPanel.updateList();
    }

    void regReader_NameChange(object sender, EventArgs e)
    {
        sweepPanel.nameLabel.Text = regReader.sourceName;
        listPanel.nameLabel.Text = regReader.sourceName;  // weird
    }

    // event handler for all the File Menu events
    void menu_FileMenuEvent(object sender, EventArgs e)
    {
        // Each File menu item is identified by its Name, so renaming a menu item without updating
        // this switch sends it to the default branch and reports an error.
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        StreamReader sr = null;
        StreamWriter sw = null;

        switch (item.Name)
        {
            case "LoadConfig":
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = strFilter;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // If the file cannot be opened, the handler reports the error and returns
                        // before allState is touched.
                        sr = new StreamReader(openFileDialog1.FileName);
                    }
                    catch (Exception ex)
                    {
                        mainProgram.reportError("Config file could not be opened: " + ex.Message);
                        return;
                    }
                    Console.WriteLine("-- Load Config --");
                    // This replaces allState with what was read, and unpack then pushes it into
                    // the panels. A file that can't be read or holds a value out of a control's
                    // range is reported; sr is closed either way.
                    try
                    {
                        // allState is replaced only if Read returns. If unpack then throws,
                        // allState already holds the new data, and the panels may be only partly
                        // updated.
                        allState = Serializer.Read(sr);
                        allState.unpack();
                    }
                    catch (Exception ex)
                    {
                        mainProgram.reportError("Config file could not be loaded: " + ex.Message);
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
                return;
            case "SaveConfig":
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = strFilter;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        sw = new StreamWriter(saveFileDialog1.FileName);
                    }
                    catch (Exception ex)
                    {
                        mainProgram.reportError("Config file could not be opened: " + ex.Message);
                        return;
                    }
                    Console.WriteLine("-- Save Config --");
                    // pack all of our panels into allState
                    try
                    {
                        // pack copies the current panel values into allState, creating it first if
                        // nothing has been loaded yet. An exception from pack or Write is not
                        // caught here: finally still closes the file, and the exception reaches
                        // the caller.
                        if (allState == null) allState = new AllState();
                        allState.pack();
                        Serializer.Write(sw, allState);
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
                return;
            case "Log":
                // The log file object is created lazily on first use, and again, appending, after
                // it was closed, since a closed writer can't be reopened. This menu item toggles
                // it between open and closed.
                if (mainProgram.logFile == null || mainProgram.logFile.BaseStream == null)
                    mainProgram.logFile = new LogFile(mainProgram.logFileName, mainProgram.logFile != null);
                if (mainProgram.logFile.IsOpen)
                {
                    mainProgram.logFile.Close();
                    mainProgram.Status = "Log File is closed.";
                }
                else
                {
                    mainProgram.logFile.Open();
                    mainProgram.Status = "Log File is open.";
                }
                return;
            case "Exit":
                // The log is closed first so that buffered lines are written before the form
                // closes.
                if (mainProgram.logFile != null)
                    if (mainProgram.logFile.IsOpen)
                        mainProgram.logFile.Close();
                Close();
                return;
            default:
                mainProgram.reportError("MainForm: Unknown Menu Event");
                return;
        }
    }

    void menu_SynthMenuEvent(object sender, EventArgs e)
    {
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        switch (item.Name)
        {
            case "ReadRegs":
                // Reads all registers and then the list. Only on the first read after a port
                // change are the panels initialized from these values. After that, firstUpdate is
                // cleared and the status query runs, so later reads refresh values without
                // reinitializing the panels.
                mainProgram.regReader.DallQuery();
                mainProgram.regReader.ListQuery();
                if (mainProgram.regReader.firstUpdate)
                {
                    initializeRegisters();
                    mainProgram.regReader.firstUpdate = false;
                    mainProgram.regReader.StatusQuery();
                }
                break;
            case "WriteRegs":
                writeRegisters();
                break;
            case "RCL":
                Console.WriteLine("-- Recall from Flash --");
                // Each of RCL, RST and CLE sends a single command. The panels are refreshed
                // afterwards only while firstUpdate is still set.
                mainProgram.sendCommand("RCL");
                // After RCL, RST or CLE the panels are reinitialized, from a fresh read of the
                // registers, only while firstUpdate is still true. firstUpdate is not cleared here,
                // unlike in ReadRegs.
                if (regReader.firstUpdate)
                {
                    mainProgram.regReader.DallQuery();
                    initializeRegisters();
                    mainProgram.regReader.StatusQuery();
                    mainProgram.regReader.ListQuery();
                }
                break;
            case "RST":
                Console.WriteLine("-- Reset --");
                mainProgram.sendCommand("RST");
                if (regReader.firstUpdate)
                {
                    mainProgram.regReader.DallQuery();
                    initializeRegisters();
                    mainProgram.regReader.StatusQuery();
                    mainProgram.regReader.ListQuery();
                }
                break;
            case "CLE":
                Console.WriteLine("-- Cleanse --");
                mainProgram.sendCommand("CLE");
                if (regReader.firstUpdate)
                {
                    mainProgram.regReader.DallQuery();
                    initializeRegisters();
                    mainProgram.regReader.StatusQuery();
                    mainProgram.regReader.ListQuery();
                }
                break;
            case "SAVE":
                Console.WriteLine("-- Save --");
                // suppressDall is raised only for the length of this one command and is then
                // cleared.
                mainProgram.suppressDall = true;
                mainProgram.sendCommand("SAVE", "");
                mainProgram.suppressDall = false;
                break;
            case "Telnet":
                // The old port is closed and the timer stopped before a new SynthPort replaces it.
                // The timer is turned on only if the new telnet port opened. As after Select, the
                // next read or write starts with a full query.
                if (mainProgram.sp.IsOpen) mainProgram.sp.Close();
                timer.Enabled = false;
                // InputBox returns an empty string when the user cancels. That string is passed to
                // the SynthPort constructor unchanged.
                string telnetAddr = Interaction.InputBox("eg. 192.168.1.1 or 10.0.018",
                    "Enter telnet Address", "Default", 0, 0);
                // Unlike Select, this case does not update the window title with a serial number.
                mainProgram.sp = new SynthPort(telnetAddr, SynthPort.DeviceType.telnet);
                mainProgram.regReader.firstUpdate = true;
                if (mainProgram.sp.IsOpen)
                {
                    mainProgram.Status = "** Click Menu: Synthesizer / Read Registers for live values";
                    timer.Enabled = true;
                }
                break;
            case "Select":
                if (mainProgram.sp.IsOpen) mainProgram.sp.Close();
                // The menu item's Tag carries the port identifier string for the new USB
                // connection.
                mainProgram.sp = new SynthPort((string)item.Tag, SynthPort.DeviceType.usb);
                mainProgram.regReader.firstUpdate = true;
                // The title is rebuilt from the new port's serialNumber. The old serial number
                // stays only if the constructor left it unchanged.
                Text = "Dordazo 5030 Configuration Manager - " + mainProgram.sp.serialNumber;
                if (mainProgram.sp.IsOpen) timer.Enabled = true;
                break;
            default:
                mainProgram.reportError("MainForm: Unknown Menu Event");
                break;
        }
    }

    void Mode_Change(object sender, EventArgs args)
    {
        // The combo box index is compared with the numeric value of RegReader.synthMode.Sweep, so
        // the order of the mode box items must match that enum.
        MyComboBox theBox = (MyComboBox)sender;
        int id = theBox.SelectedIndex;
        // The sweep Start and Trigger buttons are enabled only in SWEEP mode.
        sweepPanel.startSweepBtn.Enabled = sweepPanel.triggerBtn.Enabled = (id == (int)RegReader.synthMode.Sweep);
    }

    /// <summary>
    /// Subscribed in the constructor but has no body, so sweep combo box changes have no effect at
    /// the form level.
    /// </summary>
    void sweepPanel_ComboBoxChange(object sender, EventArgs e)
    {
    }

    private void menu_MenuFontChange(object sender, EventArgs e)
    {
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        // The loop walks CW_panel's column styles and uses the same index into the other panels,
        // so they must have at least as many styles as CW_panel.
        TableLayoutColumnStyleCollection tlcsc = CW_panel.ColumnStyles;
        int[] runningColWidths = null;

        switch (item.Name)
        {
            case "Small":
                Font = new Font("Segoe UI", 9.0F);
                // Small restores the 9-point font and widths. Large switches to 14 points and the
                // wider set from colWidths14.
                runningColWidths = colWidths9;
                break;
            case "Large":
                Font = new Font("Segoe UI", 14.0F);
                runningColWidths = colWidths14;
                break;
        }
        
        int i = 0, w;
        foreach (ColumnStyle cs in tlcsc)
        {
            // For example, at 14 points, index 0 sets every panel's first column to 288 pixels,
            // index 1 to 202 and index 2 to 288.
            w = runningColWidths[i];
            cs.Width = w;
            modePanel.ColumnStyles[i].Width = w;
            powerPanel.ColumnStyles[i].Width = w;
            refPanel.ColumnStyles[i].Width = w;
            sweepPanel.ColumnStyles[i].Width = w;
            i++;
        }

        // Check Boxes should have the same height as other controls

        foreach (Control ctl in powerPanel.Controls)
        {
            // In the power panel only check boxes are resized to their preferred height. In the
            // reference and sweep panels every control is.
            if (ctl is CheckBox) ctl.Height = ctl.PreferredSize.Height;
        }
        foreach (Control ctl in refPanel.Controls)
        {
            ctl.Height = ctl.PreferredSize.Height;
        }
        foreach (Control ctl in sweepPanel.Controls)
        {
            ctl.Height = ctl.PreferredSize.Height;
        }
    }

    // user clicks Menu item to change Panel
    private void menu_MenuPanelChange(object sender, EventArgs e)
    {
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        // Clearing AcceptButton means Enter does not trigger any default button after the panel
        // changes.
        AcceptButton = null;

        // Turns console output on with every panel change. Timer_TickHandler turns it off only for
        // the length of its query.
        mainProgram.useConsole = true;

        switch (item.Name)
        {
            case "CW":
                if (!CW_panel.Visible)
                {
                    sweepPanel.Visible = false;
                    listPanel.Visible = false;
                    conversationPanel.Visible = false;
                    CW_panel.Visible = true;
                    // A WinForms control has only one parent, so adding modePanel and powerPanel
                    // here removes them from the panel that held them before. powerPanel goes into
                    // the row given by CW_panel.rowCount.
                    CW_panel.Controls.Add(modePanel, 0, 1);
                    CW_panel.SetColumnSpan(modePanel, 3);
                    CW_panel.Controls.Add(powerPanel, 0, CW_panel.rowCount);
                    CW_panel.SetColumnSpan(powerPanel, 3);
                }
                // Focusing the panel first makes the control that had focus raise its Leave event
                // before the frequency box is selected.
                CW_panel.Focus();  // just to get Leave events to run
                CW_panel.freqBox.Select();
                break;
            case "Sweep":
                if (!sweepPanel.Visible)
                {
                    CW_panel.Visible = false;
                    listPanel.Visible = false;
                    conversationPanel.Visible = false;
                    sweepPanel.Visible = true;
                    sweepPanel.Controls.Add(modePanel, 0, 1);
                    sweepPanel.SetColumnSpan(modePanel, 3);
                    // In the sweep layout, powerPanel sits at column 0, row 10.
                    sweepPanel.Controls.Add(powerPanel, 0, 10);
                    sweepPanel.SetColumnSpan(powerPanel, 3);
                }
                sweepPanel.Focus();  // just to get Leave events to run
                sweepPanel.sweepStartBox.Select();
                break;
            case "List":
                if (!listPanel.Visible)
                {
                    CW_panel.Visible = false;
                    sweepPanel.Visible = false;
                    conversationPanel.Visible = false;
                    listPanel.Visible = true;
                    // Only modePanel moves into the list panel, spanning its two columns.
                    // powerPanel stays in the hidden panel that held it last.
                    listPanel.Controls.Add(modePanel, 0, 0);
                    listPanel.SetColumnSpan(modePanel, 2);
                }
                break;
            case "Conv":
                // This case has no visibility guard and does not move the shared panels, so they
                // stay inside whichever hidden panel held them.
                CW_panel.Visible = false;
                sweepPanel.Visible = false;
                listPanel.Visible = false;
                conversationPanel.Visible = true;
                conversationPanel.inputBox.Focus();
                break;
            case "Mode":
                // This case only moves focus. It does not change which panel is visible.
                modePanel.Focus();
                modePanel.modeBox.Select();
                break;
            case "Power":
                // Power and Reference both live inside CW_panel, so these cases show the CW layout
                // first, exactly as the CW case does, and then focus their own box.
                if (!CW_panel.Visible)
                {
                    sweepPanel.Visible = false;
                    listPanel.Visible = false;
                    conversationPanel.Visible = false;
                    CW_panel.Visible = true;
                    CW_panel.Controls.Add(modePanel, 0, 1);
                    CW_panel.SetColumnSpan(modePanel, 3);
                    CW_panel.Controls.Add(powerPanel, 0, CW_panel.rowCount);
                    CW_panel.SetColumnSpan(powerPanel, 3);
                }
                powerPanel.Focus();
                powerPanel.RfLevelBox.Select();
                break;
            case "Reference":
                if (!CW_panel.Visible)
                {
                    sweepPanel.Visible = false;
                    listPanel.Visible = false;
                    conversationPanel.Visible = false;
                    CW_panel.Visible = true;
                    CW_panel.Controls.Add(modePanel, 0, 1);
                    CW_panel.SetColumnSpan(modePanel, 3);
                    CW_panel.Controls.Add(powerPanel, 0, CW_panel.rowCount);
                    CW_panel.SetColumnSpan(powerPanel, 3);
                }
                refPanel.Focus();
                refPanel.refSourceBox.Select();
                break;
            default:
                mainProgram.reportError("Unknown Panel Name");
                break;
        }
    }

    private void Timer_TickHandler(Object sender, EventArgs args)
    {
        // When lockQueryNeeded is set, the && stops ++timerTickCounter from running, so the
        // counter does not advance. Otherwise the counter goes up on each 5-second tick, and the
        // query runs on the sixth tick, about every 30 seconds. For example, ticks 1 through 5
        // return early, and tick 6 makes the counter 6 and goes on.
        if (mainProgram.suppressTimer) return;
        if (!lockQueryNeeded && ++timerTickCounter < 6) return;
        // ^ cut down on the # of queries

        // so "Lock" doesn't show up in the dialog, useConsole must be disabled when querying Lock
        bool wasConsole = mainProgram.useConsole;
        string timerInput = null;

        mainProgram.useConsole = false;
        mainProgram.sp.WritePort("Lock");
        // commInput collects the device's reply to the Lock command, which is read line by line
        // below.
        string response = mainProgram.sp.commInput();

        mainProgram.useConsole = wasConsole;
        StringReader sr = new StringReader(response);
        sr.ReadLine();   // skip echo of command "Lock"
        timerInput = sr.ReadLine();
        // A null second line is taken as a lost connection, and the timer is stopped. It is
        // enabled again only by the Telnet or Select menu item, or by the constructor when the
        // port is open. lockQueryNeeded stays true in this case.
        if (timerInput == null)    // communications broke down
        {
            // The counter is not reset here, so it stays at six or more, and the first tick after
            // the timer is enabled again queries at once.
            timer.Enabled = false;
        }
        else
        {
            while (timerInput != null)
            {
                // Blank lines are skipped. Every other reply line is handed to the same parser
                // used for the full register dump, so lock status updates the panels in the same
                // way.
                if (timerInput != "") regReader.parseDallLine(timerInput);
                timerInput = sr.ReadLine();
            }
            lockQueryNeeded = false;
            timerTickCounter = 0;
        }
    }

    // We need to simulate a timer tick when the user does a command
    // that changes lock status.  But we don't want to update on every command
    public void lockQuery()
    {
        lockQueryNeeded = true;
        // The handler is called directly, so the query runs even while the timer is disabled. If
        // mainProgram.suppressTimer is set, it returns at once and leaves lockQueryNeeded true,
        // and the next real tick queries without the usual wait.
        Timer_TickHandler(timer, EventArgs.Empty);
    }

    public void initializeRegisters()
    {
        bool suppressEventsSave = mainProgram.suppressEvents;
        mainProgram.suppressEvents = true;
        // which records the panel being initialized, so the warning can name it. Initialization
        // stops at the first panel that throws. For example, a failure in Power leaves CW,
        // Reference and Sweep uninitialized.
        string which = null;

        try
        {
            which = "Mode";
            modePanel.initializeRegisters();
            which = "Power";
            powerPanel.initializeRegisters();
            which = "CW";
            CW_panel.initializeRegisters();
            which = "Reference";
            refPanel.initializeRegisters();
            which = "Sweep";
            sweepPanel.initializeRegisters();
        }
        catch
        {
            // Every exception is caught here, so the suppressEvents value below is always put
            // back.
            MessageBox.Show("Invalid Value on " + which + " Panel", "Warning");
        }
        mainProgram.suppressEvents = suppressEventsSave;
    }

    public void displayActuals()
    {
        // listPanel is not included here, although writeRegisters does handle it.
        modePanel.displayActuals();
        powerPanel.displayActuals();
        CW_panel.displayActuals();
        refPanel.displayActuals();
        sweepPanel.displayActuals();
    }

    private void writeRegisters()
    {
        int count = 0;
        Console.WriteLine("-- Write Registers --");
        if (mainProgram.logFile != null)
            if (mainProgram.logFile.IsOpen)
                mainProgram.logFile.WriteLine("-- Write Registers --");
        // The first write after a port change reads the registers and the list before writing.
        // Unlike ReadRegs, it does not call initializeRegisters, so the panels keep the values the
        // user entered.
        if (mainProgram.regReader.firstUpdate)
        {
            mainProgram.regReader.DallQuery();
            mainProgram.regReader.ListQuery();
            regReader.firstUpdate = false;
        }
        // count is the number of write commands sent. The device's replies are read but not
        // checked, so a rejected write is still counted.
        count += writeRegistersFromPanel(modePanel);
        count += writeRegistersFromPanel(CW_panel);
        count += writeRegistersFromPanel(powerPanel);
        count += writeRegistersFromPanel(refPanel);
        count += writeRegistersFromPanel(sweepPanel);
        count += listPanel.writeRegisters();

        string msg = String.Format("{0} Synthesizer Register(s) were updated", count);
        Console.WriteLine(msg);
        if (mainProgram.logFile != null)
            if (mainProgram.logFile.IsOpen)
                mainProgram.logFile.WriteLine(msg);
    }

    private int writeRegistersFromPanel(Panel panel)
    {
        int count = 0;
        string value;
        string units = "";
        Type ctlType;
        // Only the panel's direct children are checked. A nested panel such as modePanel matches
        // no case and is skipped, which is why each panel is passed in separately.
        foreach (Control ctl in panel.Controls)
        {
            // The exact type is compared, so a subclass of any of these control types falls
            // through to the final continue and is never written.
            ctlType = ctl.GetType();
            units = "";
            if (ctlType == typeof(Label) ||
                ctlType == typeof(MyLabel)) continue;
            if (ctlType == typeof(MyTextBox))
            {
                MyTextBox thisBox = (MyTextBox)ctl;
                // A control is written only if its value differs from the requested value and its
                // WriteRegisters flag is set.
                if (thisBox.Text == (string)thisBox.Requested ||
                    thisBox.WriteRegisters == false) continue;
                value = thisBox.Text;
            }
            else if (ctlType == typeof(NumberBox))
            {
                NumberBox thisBox = (NumberBox)ctl;
                if (thisBox.Value == thisBox.Requested ||
                    thisBox.WriteRegisters == false) continue;
                value = thisBox.Text;
                // Boxes with four or more decimal places get the unit "M" appended to the command.
                if (thisBox.DecimalPlaces >= 4) units = "M";
            }
            else if (ctlType == typeof(MyComboBox))
            {
                MyComboBox thisBox = (MyComboBox)ctl;
                if (thisBox.SelectedIndex == thisBox.Requested ||
                    thisBox.WriteRegisters == false) continue;
                // A combo box sends either its visible text or its index as a string, depending on
                // UseText.
                if (thisBox.UseText) value = thisBox.Text;
                else value = thisBox.SelectedIndex.ToString();
            }
            else if (ctlType == typeof(MyToggleButton))
            {
                MyToggleButton thisBox = (MyToggleButton)ctl;
                if (thisBox.Value == (int)thisBox.Requested ||
                    thisBox.WriteRegisters == false) continue;
                value = thisBox.Value.ToString();
            }
            else if (ctlType == typeof(DataGridView)) continue;
            else continue;
            // The control's Name is used as the register command, so renaming a control changes
            // what is sent to the device.
            writeRegister(ctl.Name, value, units);
            count++;
        }
        return count;
    }

    private void writeRegister(string ctlName, string value, string units)
    {
        // The command is "name value units". With empty units it ends in a trailing space, for
        // example a name of X and a value of 1.5 give "X 1.5 ". The reply is read only to clear it
        // from the port.
        mainProgram.sp.WritePort(String.Format("{0} {1} {2}", ctlName, value, units));
        mainProgram.sp.commInput();
    }

    public void listControls()
    {
        int controlCount = 0;
        string name = "unknown";
        string msg = "";

        Console.WriteLine("List Controls");

        // The form's own direct controls are printed here but not counted. controlCount comes only
        // from the panel walks below.
        foreach (Control ctl in this.Controls)
        {
            Type ctlType = ctl.GetType();
            if (ctlType == typeof(Label) ||
                ctlType == typeof(MyLabel)) continue;
            if (ctlType == typeof(MyTextBox) ||
                ctlType == typeof(System.Windows.Forms.TextBox))
            {
                TextBox textBox = (TextBox)ctl;
                name = textBox.Name;
            }
            else if (ctlType == typeof(NumberBox))
            {
                NumberBox numberBox = (NumberBox)ctl;
                name = numberBox.Name;
            }
            else if (ctlType == typeof(MyComboBox))
            {
                MyComboBox comboBox = (MyComboBox)ctl;
                name = comboBox.Name;
            }
            else if (ctlType == typeof(MyToggleButton))
            {
                MyToggleButton switchBox = (MyToggleButton)ctl;
                name = switchBox.Name;
            }
            else if (ctlType == typeof(System.Windows.Forms.Button))
            {
                System.Windows.Forms.Button fp = (System.Windows.Forms.Button)ctl;
                name = fp.Name;
            }
            else if (ctlType == typeof(System.Windows.Forms.Panel))
            {
                System.Windows.Forms.TableLayoutPanel panel = (System.Windows.Forms.TableLayoutPanel)ctl;
                name = panel.Name;
            }
            else if (ctlType == typeof(MyMenuStrip))
            {
                // The menu and both bottom lines are skipped without being printed.
                continue;
            }
            else if (ctlType == typeof(LockLine)) continue;
            else if (ctlType == typeof(StatusLine)) continue;
            else
            {
                System.Windows.Forms.Panel panel = (System.Windows.Forms.Panel)ctl;
                name = panel.Name;
            }
            msg = String.Format("{0} - {1}\n", ctl, name);
            Console.WriteLine(msg);
        }
        controlCount += listControlsInPanel(modePanel);
        controlCount += listControlsInPanel(CW_panel);
        controlCount += listControlsInPanel(powerPanel);
        controlCount += listControlsInPanel(refPanel);
        controlCount += listControlsInPanel(sweepPanel);
        controlCount += listControlsInPanel(listPanel);

        msg = String.Format("{0} Controls found\n", controlCount);
        Console.WriteLine(msg);
    }

    private int listControlsInPanel(System.Windows.Forms.Panel panel)
    {
        int controlCount = 0;
        // Prints the panel itself before its children, using the panel's ToString.
        Console.WriteLine(panel);
        string name;
        Type ctlType;
        // Like writeRegistersFromPanel, this walks only direct children and matches exact types.
        // Nested panels and unlisted types are skipped and not counted.
        foreach (Control ctl in panel.Controls)
        {
            ctlType = ctl.GetType();
            if (ctlType == typeof(Label) ||
                ctlType == typeof(MyLabel)) continue;
            if (ctlType == typeof(MyTextBox) ||
                ctlType == typeof(System.Windows.Forms.TextBox))
            {
                TextBox textBox = (TextBox)ctl;
                name = textBox.Name;
            }
            else if (ctlType == typeof(NumberBox))
            {
                NumberBox numberBox = (NumberBox)ctl;
                name = numberBox.Name;
            }
            else if (ctlType == typeof(MyComboBox))
            {
                MyComboBox comboBox = (MyComboBox)ctl;
                name = comboBox.Name;
            }
            else if (ctlType == typeof(MyToggleButton))
            {
                MyToggleButton switchBox = (MyToggleButton)ctl;
                name = switchBox.Name;
            }
            else if (ctlType == typeof(System.Windows.Forms.Button))
            {
                System.Windows.Forms.Button fp = (System.Windows.Forms.Button)ctl;
                name = fp.Name;
            }
            else continue;
            string msg = String.Format("{0} - {1}", ctl, name);
            Console.WriteLine(msg);
            // Only printed controls are counted, so labels and skipped types add nothing to the
            // total.
            controlCount++;
        }
        return controlCount;
    }
}
