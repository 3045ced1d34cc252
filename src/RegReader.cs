using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;

public class RegReader
{
    #region Value Restrictions

    #region CW

    // Source Frequency - MHz
    public static readonly decimal FreqMin = 10.0000M;
    public static readonly decimal FreqMax = 50000.0000M;
    public static decimal freqDefault = 24000.000000M;

    public static readonly decimal FreqStepDefault = 1.0000M;
    public static readonly decimal FreqStepMin = 0.00000M;
    public static readonly decimal FreqStepMax = 100.0000M;

    // Source Frequency Offset - MHz
    public static readonly decimal OffsetDefault = 0.0000M;
    public static readonly decimal OffsetMin = -4000.00000M;
    public static readonly decimal OffsetMax = +4000.0000M;

    // Spur Mode
    public static readonly string[] spurModeList = { "Low Noise 1", "Low Noise 2", "Low Spur 1", "Low Spur 2" };
    public static readonly string[] spurModeOptions = { "LN1", "LN2", "LS1", "LS2" };
    public const int spurModeDefault = 0;

    // AM
    public static readonly decimal AmModulationDefault = 0.0M;
    public static readonly decimal AmModulationMin = 0.0M;
    public static readonly decimal AmModulationMax = 31.5M;
    public static readonly decimal AmModulationStep = 0.5M;

    // AM Frequency - kHz
    public static readonly decimal AmFreqDefault = 1.000M;
    public static readonly decimal AmFreqMin = 0.001M;
    public static readonly decimal AmFreqMax = 10.000M;
    public static readonly decimal AmFreqStep = 0.100M;

    // Reference Source
    public const int refSourceDefault = 0;
    public static readonly decimal refFreqDefault = 10.0000M;
    public static readonly decimal refFreqMax = 120.0000M;
    public static readonly decimal refFreqMin = 5.0000M;
    public static readonly decimal refTrim10Default = 0;
    public static readonly decimal refTrim10Max = 511;
    public static readonly decimal refTrim10Min = -512;

    #endregion

    #region Power Panel

    // RF Level - dBm
    public static readonly decimal RfLevelDefault = 1.00M;
    public static readonly decimal RfLevelMin = -50.00M;
    public static readonly decimal RfLevelMax = +20.00M;
    public static readonly decimal RfLevelStep = 1.00M;

    // RF Level Control - RFPLEVEL
    public static readonly decimal rfPowerLevelMin = -20;
    public static readonly decimal rfPowerLevelMax = 13;

    #endregion

    #region Sweep

    // Sweep Start MHz
    public static decimal sweepStartDefault = 21000.0000M;
    public static decimal sweepStartMin = 10;

    // Sweep Stop MHz
    public static decimal sweepStopDefault = 28000.0000M;
    public static readonly decimal sweepStopMax = 50000M;

    // Sweep Step
    public static readonly decimal sweepStepDefault = 10;
    public static readonly decimal sweepStepMin = 0.00001M;
    public static readonly decimal sweepStepMax = 4294M;

    // Sweep Rate
    public static readonly decimal sweepRateMin = 0.1M;
    public static readonly decimal sweepRateMax = 1000000M;
    public static readonly decimal sweepRateDefault = 100.0M;

    // Sweep Retrace
    public static readonly decimal sweepRetraceMin = 0;
    public static readonly decimal sweepRetraceMax = 10000;
    public static readonly decimal sweepRetraceDefault = 0;

    public static string[] TmodeList = new string[] { "AUTO", "MANUAL", "EXTERNAL", "EXTSTEP"};
    public const int triggerModeAuto = 0;
    public const int triggerModeManual = 1;
    public const int triggerModeExternal = 2;
    public const int triggerModeExtstep = 3;

    #endregion

    #region Modes

    public static string[] synthModeList = { "CW", "SWEEP", "LIST" };

    public enum synthMode { CW, Sweep, List };

    #endregion

    #region List
    public static decimal ListBase = 24000.000000M;
    public static decimal ListStep = 100.000000M;

    public event EventHandler ListChange;
    public event EventHandler NameChange;
    #endregion

    #endregion

    #region Panel Pointers

    CW_Panel cwp = null;
    SweepPanel swp = null;
    PowerPanel pp = null;
    RefPanel rp = null;

    #endregion

    #region Register Readers

    public bool locked = false;
    public string status = null;
    bool sub1 = false;
    bool sub2 = false;
    bool mainSynth = false;
    public string synthModeText = null;
    public int polls = 0;
    public int clock = 0;
    public string vbat = null;
    public string temperature = null;
    public string sourceName = "Source";
    public string freqText = null;
    public decimal freqRequested;
    public string freqStepText = null;
    public string offsetText = null;
    public string AmModulationText = null;
    public string AmFreqText = null;
    public string refSourceText = null;
    public string refFreqText = null;
    public string refTrim = null;
    public string refTrim10 = null;
    public string RfLevelText = null;
    public int RFenabled = 1;
    public string RFenabledText = null;
    public string sweepStartText = null;
    public string sweepStopText = null;
    public string sweepStepText = null;
    public string sweepRateText = null;
    public string sweepRetraceText = null;
    public string triggerModeText = null;
    public string sweepRunningText = null;
    public int spurMode = 0;
    public string spurModeText = null;
    public int rfPowerLevel = System.Convert.ToInt32(RegReader.rfPowerLevelMax);
    public string rfPowerLevelText = null;
    public decimal[] listFreq = new decimal[ListPanel.rowCount];
    public decimal[] listFreqActual = new decimal[ListPanel.rowCount];
    public decimal[] listRfLevel = new decimal[ListPanel.rowCount];


    public int powerOn = 1;
    public string powerOnText = null;
    public int Mux = 0;
    public string MuxText = null;
    public int LDF = 0;
    public int LDP = 0;
    public int feedback = 0;
    public string feedbackText = null;

    public int VCO_Divider = 0;

    public bool firstUpdate = true;

    public int[] register = new int[6];

    #endregion

    #region Constructor

    public RegReader()
    {
        freqText = "Not Read";
        refTrim10 = (RegReader.refTrim10Default).ToString();
        rfPowerLevel = System.Convert.ToInt32(RegReader.rfPowerLevelMax);
        RFenabled = 1;
        powerOn = 1;
    }

    #endregion

    #region Update Pointers
    
    public void updatePointers()
    {
        cwp = mainProgram.mainForm.CW_panel;
        swp = mainProgram.mainForm.sweepPanel;
        pp = mainProgram.mainForm.powerPanel;
        rp = mainProgram.mainForm.refPanel;
    }
    #endregion

    #region Parse utilities

    // Converts numbers in arbitrary units to double natural units, returning -1 for error values
    // accepts numbers and units strings, with optional white space separating numbers from units
    // units accepted are MHz, kHz, GHz
    decimal parseMegaherz(string input, string units)
    {
        // A failed parse of the input returns -1 straight away, and an unknown unit also returns
        // -1. Callers cannot tell either case from a real value of -1 MHz, which is a legal
        // offset.
        decimal k = -1;

        // try to parse the input as a decimal fraction
        if (!Decimal.TryParse(input, out k))
        {
            // If the parse fails, try a second time after changing points to commas
            string replaced = input.Replace('.', ',');
            if (!Decimal.TryParse(replaced, out k))
            {
                // let the user know what's going on
                mainProgram.reportError("ParseMegaherz : Invalid Data");
                return -1;
            }
        }

        // convert units from upper case
        switch (units.ToUpper())
        {
            case "MHZ":
                return k;
            case "KHZ":
                // kHz is divided by 1000, so "500 kHz" becomes 0.5 MHz. GHz is multiplied, so "2.4
                // GHz" becomes 2400 MHz.
                return k / 1000.0M;
            case "GHZ":
                return k * 1000M;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Returns -1 on failure after reporting it, so a genuine -1 reading looks the same as an
    /// error.
    /// </summary>
    decimal parseDecimal(string input)
    {
        decimal k;

        if (Decimal.TryParse(input, out k))
            return k;

        // If the parse fails, try a second time after changing points to commas
        string replaced = input.Replace('.', ',');
        if (Decimal.TryParse(replaced, out k))
            return k;

        // let the user know what's going on
        mainProgram.reportError("ParseDecimal : Invalid Data: " + input);
        return -1;
    }

    /// <summary>
    /// Failure also returns -1, which flows into the Requested properties of the power buttons
    /// unchanged.
    /// </summary>
    int parseInteger(string input)
    {
        int k;

        if (Int32.TryParse(input, out k))
            return k;

        // let the user know what's going on
        mainProgram.reportError("ParseInteger : Invalid Data: " + input);
        return -1;
    }

    /// <summary>
    /// Entry n holds the low n bits set, so the table covers widths 0 to 16.
    /// </summary>
    static int[] bitMask = { 0x0, 0x1, 0x3, 0x7, 0xf, 0x1f, 0x3f, 0x7f, 0xff, 0x1ff, 0x3ff, 0x7ff, 0xfff, 0x1fff, 0x3fff, 0x7fff, 0xffff };

    /// <summary>
    /// Extracts bits start down to end inclusive, so start must not be below end and the width may
    /// not exceed 16, the last index of bitMask. For example start 7 and end 4 gives width 4, so
    /// (input &gt;&gt; 4) &amp; 0xf.
    /// </summary>
    int getBits(int input, int start, int end)
    {
        int width = start - end + 1;    // calculate the number of bits

        return (input >> end) & bitMask[width];
    }

    #endregion

    // Read back the register contents of the 5.x-Output Mainboard

    #region DallQuery

    public void DallQuery()
    {
        // The timer is suppressed before DALL is sent so that polling commands cannot interleave
        // with the reply on the same port.
        if (mainProgram.suppressDall) return;

        string allData = "";
        string line;
        bool oldTimerSuppressed = mainProgram.suppressTimer;
        int parseErrors = 0;

        mainProgram.suppressTimer = true;        // Prevent more command sendings from the running timer

        mainProgram.sp.WritePort("DALL");        // Send the command
        allData = mainProgram.sp.commInput();   // Read the reply

        // A reply under 250 characters counts as a failed read.
        if (allData.Length < 250)
        {
            mainProgram.reportError("Registers could not be read");
            firstUpdate = false;
        }
        else
        {
            StringReader sr = new StringReader(allData);

            // Ignore the '\r' and the '\n' and the '\0'
            line = sr.ReadLine();

            while (line != null)   // process through all the input
            {
                // Blank lines are skipped. Only the first two exceptions pop up a box each; from
                // the third on, only a single total box is shown after the loop.
                if (line != "")
                    try
                    {
                        parseDallLine(line);
                    }
                    catch
                    {
                        if (++parseErrors < 3)
                            MessageBox.Show(line, "Exception in Read-Registers");
                    }
                line = sr.ReadLine();
            }
            if (parseErrors > 2)
                MessageBox.Show("Total errors = " + parseErrors, "Unexpected output from Read-Registers");

            // displayActuals runs only after every line has been parsed, so the panels update once
            // from a complete dump.
            mainProgram.mainForm.displayActuals();
        }
        mainProgram.suppressTimer = oldTimerSuppressed;      // Restore the timer
    }

    #endregion

    #region parseDallLine

    public void parseDallLine(string line)
    {
        // Semicolons are removed before splitting, so the last token never carries a trailing ";".
        line = line.Replace(";", "");   // take off the semicolons

        // An empty separator array splits on any whitespace, and RemoveEmptyEntries collapses runs
        // of spaces.
        string[] word = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);   // Find the spaces and parse the sub-strings
        string tmp;
        int k;

        // Most cases index fixed word positions with no length check. A short line throws, and
        // DallQuery counts that as a parse error.
        switch (word[0].ToUpper())
        {
            case "DALL":        // Strings here are explicitly from firmware command responses for dall
                return;         // Light H126 doesn't echo dall, but the host doesn't store the entire
                // 5030 register list.  For 5030, seeing the 'DALL' line allows reading of the lists

            case "S1":      // s1 locked
                // A single assignment updates both the lock bar and the shared locked flag.
                if (word.Length > 1) mainProgram.mainForm.lockLine.Lock = mainProgram.regReader.locked = word[1].ToUpper() == "LOCKED";
                return;

            case "NAME":
                // A NAME reply with no value falls back to "Source". Otherwise the remaining words
                // are joined again with single spaces.
                if (word.Length < 2) tmp = "Source";
                else
                {
                    tmp = word[1];
                    for (k = 2; k < word.Length; k++)
                        tmp += " " + word[k];
                }
                mainProgram.mainForm.CW_panel.nameBox.Requested = tmp;
                if (String.Compare(tmp, sourceName) != 0)
                {
                    sourceName = tmp;
                    // This is raised only when the name actually differs. It has no null check, so
                    // it needs at least one subscriber.
                    NameChange(this, EventArgs.Empty);
                }
                return;

            case "F":
                // Words 5 and 6 carry the measured frequency and unit, while words 1 and 2 carry
                // the requested value.
                freqText = word[5] + " " + word[6];
                cwp.freqActual.Text = freqText;
                cwp.freqBox.Requested = parseMegaherz(word[1], word[2]);
                return;

            case "OFF":
            case "OFFSET":
                offsetText = word[1] + " " + word[2];
                mainProgram.mainForm.CW_panel.offsetBox.Requested = parseMegaherz(word[1], word[2]);
                return;

            case "FS":
            case "FSTEP":
                freqStepText = word[1] + " " + word[2];
                mainProgram.mainForm.CW_panel.freqStepBox.Requested = parseMegaherz(word[1], word[2]);
                return;

            case "START":       // Sweep start
                sweepStartText = word[5] + " " + word[6];
                mainProgram.mainForm.sweepPanel.sweepStartBox.Requested = parseMegaherz(word[1], word[2]);
                return;

            case "STOP":         // Sweep stop
                sweepStopText = word[5] + " " + word[6];
                mainProgram.mainForm.sweepPanel.sweepStopBox.Requested = parseMegaherz(word[1], word[2]);
                return;

            case "STEP":            // Sweep step
                sweepStepText = word[1] + " " + word[2];
                mainProgram.mainForm.sweepPanel.sweepStepBox.Requested = parseMegaherz(word[1], word[2]);
                return;

            case "RATE":            // Sweep hop rate
                sweepRateText = word[1] + " " + word[3];      // kHz per microsecond
                mainProgram.mainForm.sweepPanel.sweepRateBox.Requested = parseDecimal(word[1]);
                return;

            case "RTIME":            //Retrace time
                sweepRetraceText = word[1] + " " + word[3];
                mainProgram.mainForm.sweepPanel.sweepRetraceBox.Requested = parseDecimal(word[1]);
                return;

            case "TMODE":       // Trigger mode
                triggerModeText = word[1];
                // IndexOf matches case-sensitively, so an unknown or lower-case mode gives -1 to
                // the box.
                k = Array.IndexOf<string>(TmodeList, word[1]);
                mainProgram.mainForm.sweepPanel.triggerModeBox.Requested = k;
                return;

            case "ATT":       // Attenuation
                return;

            case "PWR":       // never seen - from 5010L
                RfLevelText = word[1] + " " + word[3];
                if (word.Length > 4) RfLevelText += " " + word[4];
                mainProgram.mainForm.powerPanel.RfLevelBox.Requested = parseDecimal(word[1]); //units are ignored
                return;

            case "PLEVEL":       // For new synths, PLEVEL replaces RFLEV
                return;

            case "PDN":           // Power down
                powerOnText = word[1];
                mainProgram.mainForm.powerPanel.powerBtn.Requested = parseInteger(word[1]);
                return;

            case "OEN":       // Output enable
                RFenabledText = word[1];
                mainProgram.mainForm.powerPanel.RfEnable.Requested = parseInteger(word[1]);
                return;

            case "MODE":
            case "MOD":
                synthModeText = word[1];
                k = Array.IndexOf<string>(synthModeList, word[1]);
                mainProgram.mainForm.modePanel.modeBox.Requested = k;
                return;

            case "REFS":
                refSourceText = word[1];
                mainProgram.mainForm.refPanel.refSourceBox.Requested = Int32.Parse(word[1]);
                return;

            case "REF":
                refFreqText = word[1] + " " + word[2];
                mainProgram.mainForm.refPanel.refFreqBox.Requested = parseMegaherz(word[1], word[2]);
                return;
            case "REFTRIM":
                refTrim = word[1];
                return;
            case "REFT10":
                return;

            case "SUB1":      // s1 locked
                // The overall lock needs SUB1, SUB2 and MAIN all locked. Each line recomputes it
                // from the flags stored so far, so the result is final only after all three lines
                // have been read.
                sub1 = word[2] == "locked";
                mainProgram.mainForm.lockLine.Lock = mainProgram.regReader.locked = (sub1 && sub2) ? mainSynth : false;
                return;

            case "SUB2":      // s2 locked
                sub2 = word[2] == "locked";
                mainProgram.mainForm.lockLine.Lock = mainProgram.regReader.locked = (sub1 && sub2) ? mainSynth : false;
                return;

            case "MAIN":      // main synth locked
                // On a MAIN line the state word sits at index 3, one position later than on SUB
                // lines.
                mainSynth = word[3] == "locked";
                mainProgram.mainForm.lockLine.Lock = mainProgram.regReader.locked = (sub1 && sub2) ? mainSynth : false;
                return;

            case "CP":      // CP Current - never seen - from 5010L
                return;

            case "BUFF2_EN+":       // BUFFER Setting - never seen - from 5010L

                return;

            case "SDN":
                spurModeText = word[1];
                k = Array.IndexOf<string>(RegReader.spurModeOptions, spurModeText);
                // An unrecognised spur code falls back to the default option instead of passing -1
                // to the box.
                if (k == -1)
                    k = spurModeDefault;
                mainProgram.mainForm.CW_panel.spurModeBox.Requested = k;
                return;

            case "RUN":
                sweepRunningText = word[0];
                mainProgram.mainForm.sweepPanel.startSweepBtn.Requested = 1; //running
                return;

            case "HALT":
                sweepRunningText = word[0];
                mainProgram.mainForm.sweepPanel.startSweepBtn.Requested = 0; //halted
                return;

            case "LI":
            case "S1LI":
            case "S2LI":
                k = parseInteger(word[1]);
                decimal f = parseMegaherz(word[7], word[8]);
                // Entries whose frequency failed to parse are skipped, so the list keeps its
                // earlier value there.
                if (f != -1) mainProgram.mainForm.listPanel.updateList(k, f);
                return;

            case "ALLREGS":
                for (k = 0; k < 6; k++)
                {
                    // Word 0 was upper-cased only for the switch, so "0X" matches just in case the
                    // device sends upper case. The "//" form strips a lower-case "0x" instead.
                    word[k + 1] = word[k + 1].Replace("0X", "");
                    register[k] = Int32.Parse(word[k + 1], System.Globalization.NumberStyles.HexNumber);
                }
                return;

            case "//":      // Light-H126 response
                // Other comment lines beginning with "//" are ignored.
                if (word[1] != "Regs:")     // expecting "// Regs:"
                    return;
                for (k = 0; k < 6; k++)
                {
                    word[k + 2] = word[k + 2].Replace("0x", "");
                    register[k] = Int32.Parse(word[k + 2], System.Globalization.NumberStyles.HexNumber);
                }
                return;

            // Echoed user input and empty tokens are dropped silently. Anything else is reported
            // as unexpected.
            case "-->":         // User input.  Happens when ALC numbers are fetched from PLTS
            case "":
                return;

            default:
                mainProgram.reportError("Unexpected Response\n" + line);      // this would include hardware 'reset'
                return;
        }
    }
    #endregion

    #region Query

    // send a query command and parse the reply

    public void Query(String queryWord)
    {
        mainProgram.sp.WritePort(queryWord);        // Send the command

        string returned = mainProgram.sp.commInput();

        StringReader sr = new StringReader(returned);

        // Ignore the first line, which is what we sent and the '\0'
        string line = sr.ReadLine();

        // The next line is what we want to parse
        line = sr.ReadLine();
        if (line == null) return;

        parseDallLine(line);
    }

    #endregion

    public void StatusQuery()
    {
        mainProgram.sp.WritePort("STATUS");        // Send the command

        string returned = mainProgram.sp.commInput();
        // Replies under 50 characters are treated as no status and leave the previous status in
        // place.
        if (returned.Length < 50) return;

        StringReader sr = new StringReader(returned);

        // Ignore the first line, which is what we sent.
        string line = sr.ReadLine();

        // The next line is what we want to parse
        line = sr.ReadLine();
        status = line;

        mainProgram.Status = status;
    }
    #region ListQuery

    // Query the bulk list values.

    public void ListQuery()
    {
        string returned = "";
        string line;

        string[] word;
        int listEntryNumber = 0;
        int listCount = 0;

        mainProgram.sp.WritePort("List");        // Send the command

        returned = mainProgram.sp.commInput();
        StringReader sr = new StringReader(returned);

        // Ignore the first line, which is what we sent and the '\0'
        line = sr.ReadLine();


        line = sr.ReadLine();
        if (line == null) return;

        while (line != null)
        {
            if (line == "")         // 5010L returns an extra blank line at the end.
                break;

            word = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);   // Find the spaces and parse the sub-strings

            // Lines with fewer than 9 words end the list, because words 7 and 8 carry the actual
            // frequency.
            if (word.Length < 9)
                break;
                 
            listCount++;
            // Device numbering starts at 1, so entry 1 goes into slot 0. An index outside 1 to 32
            // throws, because the arrays hold 32 entries.
            listEntryNumber = Int32.Parse(word[1]) - 1;
            listFreq[listEntryNumber]       = parseMegaherz(word[2], word[3]);
            word[4] = word[4].Replace(";", "");   // take off the semicolons
            listRfLevel[listEntryNumber]    = parseDecimal(word[4]);
            listFreqActual[listEntryNumber] = parseMegaherz(word[7], word[8]);

            line = sr.ReadLine();

        }
        // A count other than 32 is reported, but the event is raised anyway with whatever was
        // filled in.
        if (listCount != ListPanel.rowCount)
            mainProgram.reportError("List Value count not 32");

        if (ListChange != null) ListChange(this, EventArgs.Empty);
    }
    #endregion
}
