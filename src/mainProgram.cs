/*
 * Starts the application. The first command-line argument, if any, names the port. It then creates
 * the shared SynthPort, RegReader and MainForm in that order, sets the status line according to
 * the port state, and runs the form; on exit it closes the log and restores the baud rate. The
 * static fields are global state read by the panels, notably suppressEvents, which stops grid
 * handlers from echoing commands. sendCommand writes a command and, when the port is open, reads a
 * reply of up to two lines. A nonempty second line takes priority for the status, and the query
 * word then decides which register refresh follows.
 */
using System;
using System.IO;
using System.Windows.Forms;

class mainProgram
{
    public const int spacerWidth = 20;   
    public static MainForm mainForm = null;
    public static LogFile logFile = null;
    public static SynthPort sp = null;
    public static RegReader regReader = null;
    public static bool suppressEvents = false;
    public static bool suppressDall = false;
    public static bool suppressTimer = false;
    public static bool useConsole = true;
    public static string logFileName = "Log5030.txt";
    public static string spacerText = " | ";
    public static bool debug = false;

    [STAThread]
    public static void Main(string[] mainArgs)
    {
        // With no argument, an empty port name is passed to SynthPort unchanged.
        string portName = "";
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        if (mainArgs.Length > 0)
        {
            portName = mainArgs[0];
        }

        sp = new SynthPort(portName, SynthPort.DeviceType.usb);
        regReader = new RegReader();

        mainForm = new MainForm();

        regReader.updatePointers();

        mainForm.lockQuery();   
        if (sp.IsOpen)
            Status = "** Click Menu: Synthesizer / Read Registers for live values";
        else
        {
            Status1 = "Synthesizer offline";
            // With the port closed, a count above one means the user has to pick a device;
            // otherwise the program carries on with simulated data.
            if (sp.devCount > 1)
            {
                MessageBox.Show("Multiple Synthesizers are Connected", "Please click 'Synthesizer / Select'");
                Status = "Click 'Synthesizer / Select'";
            }
            else
                Status = "Using simulated data";
        }

        Application.Run(mainForm);
        // Run returns only after the main form closes, so this cleanup happens once, at exit.
        if (logFile != null)
            logFile.Close();
        sp.restoreBaudRate();
    } // void Main()

    public static string Status
    {
        get { return mainForm.statusLine.Status; }
        set { mainForm.statusLine.Status = value; }
    }

    public static string Status1
    {
        set { mainForm.statusLine.Status1 = value; }
    }

    public static void reportError(string msg)
    {
        Status = msg;
        MessageBox.Show(msg);
    } // public static void reportError(string msg)

    public static void sendCommand(string cmd)
    {
        sp.WritePort(cmd);

        if (!sp.IsOpen)
        {
            Status = cmd;
            return; // if Synthersizer is off line, don't read back anything
        }

        string commInput = sp.commInput();
        StringReader stringReader = new StringReader(commInput);
        // The reply is read as a first line and an optional second line. For example, a reply of
        // "A" followed by "B" shows "B", while "A" alone shows "A".
        string dallLine = stringReader.ReadLine();
        string errLine = stringReader.ReadLine();
        // As in the overload below, a one-line reply shows its first line.
        if (errLine == null || errLine == "")
            Status = dallLine;
        else
        Status = errLine;
        // While firstUpdate is set, the full DallQuery refresh is skipped.
        if (regReader.firstUpdate)
            return;
        regReader.DallQuery();
    } // sendCommand(string cmd)

    public static void sendCommand(string cmd, string queryWord)
    {
        sp.WritePort(cmd);    // Write command to Synthesizer

        if (!sp.IsOpen)
        {
            Status = cmd;
            return; // if Synthersizer is off line, don't read back anything
        }
        string commInput = sp.commInput();
        StringReader stringReader = new StringReader(commInput);

        string status = "";
        string dallLine = stringReader.ReadLine();
        string errLine = stringReader.ReadLine();
        if (errLine == null || errLine == "")
            status = dallLine;
        else
            status = errLine;
        Status = status;
        // Replies starting with three asterisks are device errors; they are shown in a dialog and
        // no register refresh follows. A device that gave no reply at all leaves status null.
        if (status != null && status.StartsWith(@"***"))
        {
            MessageBox.Show(status);
            return;
        }

        // A Trigger command gets no refresh after its reply.
        if (queryWord == "Trigger")
            return;

        if (queryWord == "RUN" || queryWord == "HALT")
        {
            // For RUN and HALT, the query word itself is parsed as the line instead of the reply.
            regReader.parseDallLine(queryWord);
            mainForm.lockQuery();
            mainForm.displayActuals();
            return;
        }

        if (queryWord != "")
        {
            // For any other word, a nonempty second reply line is parsed directly; otherwise the
            // registers for that word are queried.
            if (errLine != null && errLine != "")
                regReader.parseDallLine(errLine);
            else
                regReader.Query(queryWord);
            mainForm.lockQuery();
            mainForm.displayActuals();
        }
        else
        {
            // With no query word, a full refresh runs unless firstUpdate or suppressDall is set.
            if (regReader.firstUpdate)
                return;
            if(suppressDall)
                return;
            regReader.DallQuery();

            mainForm.displayActuals();
        }
    } // sendCommand(string cmd, string queryWord)

} // class mainProgram
