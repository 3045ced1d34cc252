/*
 * Gives the rest of the program one channel to the synthesizer over USB or telnet, or a disk mode
 * that replays stored replies from text files. The constructor picks the mode and falls back to
 * disk when the chosen USB or telnet port does not open; every later call switches on that mode.
 * In disk mode WritePort turns each command into a file name, and the next commInput returns that
 * file's contents.
 */
using System;
using System.Windows.Forms;

class SynthPort
{
    public enum DeviceType
    {
        usb = 0,
        telnet,
        disk
    };

    private DeviceType deviceType;
    private UsbPort usbPort = null;
    private MinimalisticTelnet.TelnetConnection telnetPort = null;
    public string serialNumber = "";
    public string status = null;
    private string diskFileName = null;

    public SynthPort(string portName, DeviceType devicetypeParam)
    {
        deviceType = devicetypeParam;
        switch (deviceType)
        {
            case DeviceType.usb:
                usbPort = new UsbPort(portName);
                if (usbPort != null && usbPort.IsOpen)
                {
                    serialNumber = usbPort.serialNumber;
                    status = string.Format("USB {0}", serialNumber);
                }
                else
                {
                    // Falling back to disk makes later reads replay files, and IsOpen reports
                    // false; the unopened port still tells the devices found.
                    deviceType = DeviceType.disk;
                }
                break;
            case DeviceType.telnet:
                // Telnet always uses port 23 here, and portName is taken as the host name.
                telnetPort = new MinimalisticTelnet.TelnetConnection(portName, 23);
                if (telnetPort != null && telnetPort.IsConnected)
                {
                    mainProgram.Status1 = String.Format("Telnet {0}", portName);
                    WriteLine("");
                    // For telnet this waits until a reply ends with the prompt character, or the
                    // device stays quiet.
                    commInput();
                }
                else
                    deviceType = DeviceType.disk;
                break;
        }
    }

    public bool IsOpen
    {
        get
        {
            switch (deviceType)
            {
                case DeviceType.usb:
                    return usbPort.IsOpen;
                case DeviceType.telnet:
                    if (telnetPort == null)
                        return false;
                    return telnetPort.IsConnected;
                case DeviceType.disk:
                    return false;
            }
            return false;
        }
    }

    /// <summary>
    /// A USB port reports its own device count even after a fallback to disk, a telnet port counts
    /// as one device, and once Close has dropped a USB or telnet port the count is 0.
    /// </summary>
    public uint devCount
    {
        get
        {
            if (usbPort != null)
                return usbPort.devCount;
            else if (telnetPort != null)
                return 1;
            else
                return 0;
        }
    }

    public string[] serialNumArray
    {
        get
        {
            if (usbPort != null)
                return usbPort.serialNumArray;
            else
            {
                //  Telnet doesn't seem to provide any information on the device
                return new string[] { "unavailable" };
            }
        }
    }

    /// <summary>
    /// Reads one reply in the current mode and echoes it to the console when useConsole is on; it
    /// goes to the open log file only when console output is also on.
    /// </summary>
    public string commInput()
    {
        string str = null;

        switch (deviceType)
        {
            case DeviceType.disk:
                str = readFromDisk();
                break;
            case DeviceType.usb:
                str = usbPort.commInput();
                break;
            case DeviceType.telnet:
                str = telnetPort.Read();
                break;
            default:
                mainProgram.reportError("Invalid communication type");
                Application.Exit();
                break;
        }

        if (mainProgram.useConsole)
            Console.Write(str);
        if (mainProgram.logFile != null)
            if (mainProgram.logFile.IsOpen)
                if (mainProgram.useConsole)
                    mainProgram.logFile.WriteLine(str);
        return str;
    }

    public void WriteLine(string text)
    {
        if (deviceType == DeviceType.usb)
            usbPort.WriteLine(text);
        else if (deviceType == DeviceType.telnet)
            telnetPort.WriteLine(text);
        else
            mainProgram.reportError("SynthPort.WriteLine: no device");
    }

    /// <summary>
    /// Unlike WriteLine, WritePort also works in disk mode, where it only records which file the
    /// next commInput replays; the command is echoed to the console in every mode.
    /// </summary>
    public void WritePort(string text)
    {
        if (deviceType == DeviceType.usb)
            usbPort.WriteLine(text);
        else if (deviceType == DeviceType.telnet)
            telnetPort.WriteLine(text);
        else if (deviceType == DeviceType.disk)
            diskFileName = constructDiskFileName(text);
        else
            mainProgram.reportError("SynthPort.WritePort: no device");

        if (mainProgram.useConsole)
            Console.WriteLine(text);
    }

    /// <summary>
    /// Maps a command to the file holding its reply: its first word plus .txt, so "FREQ 100" gives
    /// FREQ.txt, while a Source command uses its third then second word, so "Source 0 SREF 0" gives
    /// SREF0.txt.
    /// </summary>
    string constructDiskFileName(string str)
    {
        string[] words = str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // A blank command chooses no file, so the next read gives a bare prompt.
        if (words.Length == 0)
            return "";

        switch (words[0])
        {
            case "Source":
                // Source 0 SREF 0 
                // A shorter Source command replays Source.txt, as any other command would.
                if (words.Length < 3)
                    goto default;
                return String.Format("{0}{1}.txt", words[2], words[1]);
            default:
                return (words[0] + ".txt");
        }
    }

    string readFromDisk()
    {
        System.IO.StreamReader inputFile = null;
        // Before any WritePort in disk mode the name is still null, so this test fails and the
        // open below takes the not-found path.
        if (diskFileName == "")
        {
            if (mainProgram.useConsole)
                Console.Write("-->\r");
            return "-->\r";
        }
        try
        {
            // A relative name is looked up in the current working directory.
            inputFile = new System.IO.StreamReader(diskFileName);
        }
        catch
        {
            // A missing file is shown in the status line and answered with the same bare prompt as
            // a blank command.
            string msg = "File " + diskFileName + " not found.";
            mainProgram.Status = msg;
            return "-->\r";
        }
        string infile = inputFile.ReadToEnd();
        inputFile.Close();
        return infile;
    }

    /// <summary>
    /// Only a USB port has a baud rate; other modes report success without changing anything.
    /// </summary>
    public bool changeBaudRate(uint newRate)
    {
        if (deviceType == DeviceType.usb)
            return usbPort.changeBaudRate(newRate);
        else
            return true;
    }

    public void restoreBaudRate()
    {
        if (deviceType == DeviceType.usb)
            usbPort.restoreBaudRate();
    }

    /// <summary>
    /// The port reference is dropped after closing, so devCount then reports 0; a port in disk mode
    /// has nothing to close.
    /// </summary>
    public void Close()
    {
        if (deviceType == DeviceType.usb)
        {
            usbPort.Close();
            usbPort = null;
        }
        else if (deviceType == DeviceType.telnet)
        {
            telnetPort.Close();
            telnetPort = null;
        }
        else if (deviceType == DeviceType.disk)
            mainProgram.reportError("SynthPort.Close called for disk device");
    }
}
