/*
 * Wraps an FTDI USB device as a line-oriented link to a unit whose replies end in a "->" prompt.
 * The constructor lists the devices and picks one by the given serial number, by being the only
 * device, or through a selection dialog. It opens that device, then probes the rates in baudRates
 * until a bare carriage return draws back the prompt, and moves to 921600 when the rate found is
 * below 115200. WriteLine sends commands, and commInput gathers the reply through readUsbPort into
 * the shared stringBuilder until a '>' arrives or the data stops. changeBaudRate tells the unit to
 * switch before the host switches, then probes again.
 */
using FTD2XX_NET;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Text;

// Uses serial port provided in FTD2XX_NET 
// available at http://www.ftdichip.com/Drivers/D2XX.htm


class UsbPort : FTDI  {
    /// <summary>
    /// Outgoing lines end with a carriage return alone, and tryOpen relies on a bare CR to draw the
    /// prompt.
    /// </summary>
    private const string NewLine = "\r"; 
    /// <summary>
    /// Last character of the latest chunk read; readUsbPort sets it and commInput watches it for
    /// '&gt;' to know a reply is complete.
    /// </summary>
    private char commChar;  
    public uint devCount = 0;
    public string serialNumber = "";
    public String[] serialNumArray = null; 
    public uint baudRate = 9600;  // need to know for busy detect wait timeout value.
    /// <summary>
    /// Rate at which the constructor's probe first got a prompt; restoreBaudRate asks the unit to
    /// go back to it.
    /// </summary>
    private uint origBaudRate = 0;  
    /// <summary>
    /// Probe order for the constructor and the list of allowed rates for changeBaudRate.
    /// </summary>
    private uint[] baudRates = { 9600, 115200, 921600, 19200, 38400, 57600, 230400, 460800 };
    /// <summary>
    /// Only index 0 is updated, once per 200 ms retry in commInput.
    /// </summary>
    public int[] waitCount = new int[4];
    /// <summary>
    /// Collects received text across readUsbPort calls until commInput returns it and clears it.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder(4096);
    /// <summary>
    /// With no data, each retry costs about 300 ms (100 ms in readUsbPort plus 200 ms in
    /// commInput), so 2 gives about 600 ms and 5 about 1.5 s before commInput gives up.
    /// </summary>
    private int commInputLoopLimit = 2;  // busy detect timeout in 200 ms units.
    private FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
    private int noDataCount = 0;   // for debug only

    public UsbPort(string serialNumParam) {

        ftStatus = base.GetNumberOfDevices(ref devCount);
        if (ftStatus != FT_STATUS.FT_OK)
        {
            System.Console.WriteLine("Error {0}", ftStatus);
            return;
        }

        System.Console.WriteLine("{0} device(s) found", devCount);
        if (devCount == 0) return;

        serialNumArray = new String[devCount];
        FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[devCount];
        ftStatus = base.GetDeviceList(ftdiDeviceList);

        for (int i = 0; i < devCount; i++)
        {
            System.Console.WriteLine("Device Index: " + i.ToString());
            System.Console.WriteLine("Flags: " + String.Format("{0:x}", ftdiDeviceList[i].Flags));
            System.Console.WriteLine("Type: " + ftdiDeviceList[i].Type);
            System.Console.WriteLine("ID: " + String.Format("{0:x}", ftdiDeviceList[i].ID));
            System.Console.WriteLine("Location ID: " + String.Format("{0:x}", ftdiDeviceList[i].LocId));
            System.Console.WriteLine("Serial Number: " + ftdiDeviceList[i].SerialNumber);
            serialNumArray[i] = ftdiDeviceList[i].SerialNumber;
            System.Console.WriteLine("Description: " + ftdiDeviceList[i].Description);
            System.Console.WriteLine("");
        }

        int j =0;
        // A non-empty serialNumParam is used as given, without being checked against
        // serialNumArray.
        if (serialNumParam != "") {
            serialNumber = serialNumParam;
        } else if (devCount == 1) { 
              serialNumber = ftdiDeviceList[0].SerialNumber;
        } else { 
            SerialNoDialog SNdlg = new SerialNoDialog(serialNumArray);
            SNdlg.TopMost = true;
            SNdlg.BringToFront();
            // Cancelling the dialog returns with no device opened and serialNumber still empty.
            if (SNdlg.ShowDialog() != DialogResult.OK) return;
            j = SNdlg.PortIndex;
            serialNumber = ftdiDeviceList[j].SerialNumber;
        }
            
        ftStatus = base.OpenBySerialNumber(serialNumber);
        if (ftStatus != FT_STATUS.FT_OK)
        {
            System.Console.WriteLine("Failed to open device (error " + ftStatus.ToString() + ")");
            System.Console.WriteLine("Press <enter>");
            System.Console.ReadKey(); 
            return;
        }

        // Read timeout 5000 ms, write timeout 2000 ms.
        ftStatus = base.SetTimeouts(5000, 2000);
        if (ftStatus != FT_STATUS.FT_OK)
        {
            System.Console.WriteLine("Failed to set Timeout values (error " + ftStatus.ToString() + ")");
            System.Console.WriteLine("Press <enter>");
            System.Console.ReadKey();
            return;
        }

        bool bRetcode = false;

        // Each rate is set on the host and tested with tryOpen, and the first that draws back a
        // prompt is kept.
        foreach (uint baud in baudRates) { 
          ftStatus = SetBaudRate(baud);  // hardware default == 9600.
          if (ftStatus != FT_STATUS.FT_OK)
                 {
                     return;
                 } 
           System.Console.WriteLine(String.Format("Trying {0} baud", baudRate));
           if (tryOpen()) {
               System.Console.WriteLine(String.Format("Using {0} at {1} baud", serialNumber, baudRate));
               origBaudRate = baudRate;
               bRetcode = true;
               break;
           }
        } //foreach

        if (!bRetcode) {
            Close();
            return;
        }

        // A link found below 115200 is moved to 921600, and the port is closed if that fails; both
        // successful paths raise the retry limit from 2 to 5.
        if (baudRate < 115200) {
            if (changeBaudRate(921600)) {
                commInputLoopLimit = 5;
            } else {
                Close();
            }
        } else {
            commInputLoopLimit = 5;
        }

    }

    #region user_methods

    /// <summary>
    /// baudRate is stored before the driver call, so it holds the requested rate even when the call
    /// fails; failures also go to mainProgram.reportError.
    /// </summary>
    public override FT_STATUS SetBaudRate(UInt32 BaudRate) {
        baudRate = BaudRate;
        ftStatus = base.SetBaudRate(BaudRate);
        if (ftStatus != FT_STATUS.FT_OK) {
            string errMsg = String.Format("Error: {0} while setting baud rate to {1}", ftStatus, BaudRate);
            System.Console.WriteLine(errMsg);
            mainProgram.reportError(errMsg);
        }
        return ftStatus;
    }

    /// <summary>
    /// Only tells the unit to return to origBaudRate and drains its reply; the host's own rate is
    /// left unchanged.
    /// </summary>
    public void restoreBaudRate() {
        WriteLine("Baud " + origBaudRate.ToString()); // maybe they changed
        commInput();
    }

    public Boolean changeBaudRate(uint newRate) { 

      bool bFound = false;
      // This local shadows the field, so a revert goes back to the rate in use at the call, not to
      // the constructor's rate.
      uint origBaudRate = baudRate;
      if (newRate == baudRate) return true;

      foreach (uint testRate in baudRates) {
         if (newRate == testRate ) {
             bFound = true;
             break;
         }
      }

      // For example, 14400 is not in baudRates, so the call returns false without sending
      // anything.
      if (!bFound) { 
          System.Console.WriteLine("Supported baud rates are 9600,19200,38400,57600,115200,230400,460800,921600");
          return false;
      }

      System.Console.WriteLine(String.Format("Trying {0} baud", newRate));
      // The command goes out at the old rate so the unit can read it; only afterwards does the
      // host switch.
      WriteLine("Baud " + newRate.ToString());  // change baud rate from main USB port.
      commInput();   // A bit of a hack.   The WriteLine was not echoed with the correct rate 
                     // so commInput() times out.  Retrieve the unerminated line in order to 
                     // make it "go away".

      ftStatus = SetBaudRate(newRate);
      if (ftStatus != FT_STATUS.FT_OK)
      {
          return false;
      }
      // Gives the unit time to switch before up to five prompt probes at the new rate.
      Thread.Sleep(200);
      for (int j = 0; j < 5; j++ ){
          if (tryOpen()) {
              System.Console.WriteLine(String.Format("Using {0} at {1} baud", serialNumber, baudRate));
              return true;
          }
       }

      System.Console.WriteLine(String.Format("\nBaud rate change wasn't successful.  Reverting to {0} baud", origBaudRate));
      baudRate = origBaudRate;
      ftStatus = SetBaudRate(baudRate);
      if (ftStatus != FT_STATUS.FT_OK)
      {
          return false;
      }
      // Two probes at the old rate; if both fail, the error is reported and the host stays at the
      // old rate.
      if (tryOpen()) {
          System.Console.WriteLine(String.Format("Using {0} at {1} baud", serialNumber, baudRate));
          return true;
      }
      // last chance
      if (tryOpen()) {
          System.Console.WriteLine(String.Format("Using {0} at {1} baud", serialNumber, baudRate));
          return true;
      }
      System.Console.WriteLine("Unable to establish a communication link.");
      mainProgram.reportError("Unable to establish a communication link.");
      return false;
   }

    /// <summary>
    /// A reply ends with "-&gt;" to count as a link: "\r\n-&gt;" passes, while null, a single
    /// character or "ok&gt;" fails.
    /// </summary>
    private bool tryOpen() {
        WriteLine(""); // <cr> should elicit back a prompt
        string sRetcode = commInput();
        if (sRetcode == null) return false;
        if (sRetcode.Length < 2) return false;
        if (!sRetcode.EndsWith("->")) return false;
        return true;
    } // end tryOpen()

    /// <summary>
    /// Drains what the driver has buffered into stringBuilder chunk by chunk, stopping when a chunk
    /// ends in '&gt;' or nothing more arrives within 100 ms.
    /// </summary>
    private void readUsbPort () {

        String label = "";
        UInt32 numBytesAvailable = 0;
        ftStatus = base.GetRxBytesAvailable(ref numBytesAvailable);
        if (ftStatus != FT_STATUS.FT_OK)
        {
            System.Console.WriteLine("Failed to get BytesAvailable count (error " + ftStatus.ToString() + ")");
            System.Console.ReadKey();
            return;
        }

        // In case the first gaulp is too quick for the unit,
        if (numBytesAvailable == 0) {
            Thread.Sleep(100);
            ftStatus = base.GetRxBytesAvailable(ref numBytesAvailable);
        }

        UInt32 numBytesRead = 0;
        while (numBytesAvailable != 0)
        {
            // Reads the count reported by the last GetRxBytesAvailable call.
            ftStatus = this.Read(
                out label,      // Data from the device
                numBytesAvailable,  // How many bytes to read
                ref numBytesRead    // How many bytes have been read
                );
            if (ftStatus != FT_STATUS.FT_OK)
            {
                System.Console.WriteLine("Failed to read data (error: " + ftStatus.ToString() + ")");
                System.Console.ReadKey();
                return;
            }
            stringBuilder.Append(label);
            // Only a chunk's last character is checked, so a '>' in the middle of a chunk does not
            // end the read.
            commChar = label[label.Length-1];
            if (commChar == '>') {
                break;
            } else {
                Thread.Sleep(100);
                ftStatus = base.GetRxBytesAvailable(ref numBytesAvailable);
            }
        }  // end while there are bytes to read

        if (label.Length == 0) noDataCount++;


    }  // end readUsbPort()

    //--------------------------
    public string commInput()
    {

         // Returns the text gathered up to the prompt, or whatever arrived before the data
         // stopped, and clears the buffer so the next reply starts empty.
         int i = 0;
        commChar = '\0';   // <null>

        while (commChar != '>')
        {
           // Length before this pass: if a whole pass of commInputLoopLimit retries adds nothing,
           // the loop ends without a prompt, while any growth starts another pass.
           i = stringBuilder.Length;
           for (int j = 0; j < commInputLoopLimit; j++)
           {
              readUsbPort();
              if (commChar == '>') break;  // exit for loop
              Thread.Sleep(200);
              waitCount[0]++;
           }
           if (commChar == '>') break;   // exit while loop
           if (stringBuilder.Length <= i) break; // exit while loop
        } // end while commChar not prompt

        string rtnStr = stringBuilder.ToString();
        // After this, BytesRead is zero until more data is read.
        stringBuilder.Length = 0;
        return rtnStr;

    }  // end commInput (aka readLine)

    /// <summary>
    /// Sends text and the carriage return as one write of text.Length + 1 bytes; no reply is read
    /// here, so callers follow it with commInput.
    /// </summary>
    public void WriteLine(string text) {
        uint tempUint = 0;
        // send line terminator with text
        this.Write(text + NewLine, text.Length + 1, ref tempUint);
    } // end writeLine()

    #endregion user_methods

    #region accessor methods
    /// <summary>
    /// Characters received but not yet returned by commInput.
    /// </summary>
    public int BytesRead {
        get { return stringBuilder.Length; }
    }
    #endregion accessor methods

    
} //end class UsbPort
