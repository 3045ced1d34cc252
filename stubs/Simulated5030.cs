// Stand-in for the 5030 synthesizer itself: a simulated unit, not the real one. It is reached
// through the FTDI driver stand-in (FTDI.cs) or the telnet stand-in host (TelnetHost/), keeps
// every setting sent to it and answers each command line the way the program's readers expect:
// the echoed line, the reply lines, a blank line, then the prompt "-->".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Buffers incoming characters until a carriage return (line feeds are dropped), then runs the
/// gathered line as one command and returns the echoed line, any reply lines, a blank line and the
/// prompt; an empty line gets the prompt alone. Commands are matched case-insensitively after
/// aliases are mapped, and any other register name reads its value when given no argument or sets
/// it otherwise. Settings live in a working register dictionary, with a second copy that SAVE
/// fills, RCL restores from and CLE resets to defaults. Megahertz values are parsed with optional
/// k, M or G units and kept to six decimals, and word settings also accept their index in the
/// allowed list. Frequency replies add OFFSET to give the "Actual" value.
/// </summary>
public class Simulated5030
{
    const string Prompt = "-->";
    static readonly string[] MegahertzRegs = { "F", "FSTEP", "OFFSET", "REF", "START", "STOP", "STEP" };
    static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
    {
        { "FREQ", "F" }, { "FS", "FSTEP" }, { "OFF", "OFFSET" }, { "MOD", "MODE" }, { "REFERENCE", "REF" }
    };
    static readonly Dictionary<string, string[]> Words = new Dictionary<string, string[]>
    {
        { "MODE", new[] { "CW", "SWEEP", "LIST" } },
        { "TMODE", new[] { "AUTO", "MANUAL", "EXTERNAL", "EXTSTEP" } },
        { "SDN", new[] { "LN1", "LN2", "LS1", "LS2" } },
        { "OEN", new[] { "0", "1" } }, { "PDN", new[] { "0", "1" } }, { "REFS", new[] { "0", "1" } }
    };
    static readonly Dictionary<string, string> Formats = new Dictionary<string, string>
    {
        { "PWR", "0.00" }, { "RATE", "0.0" }, { "RTIME", "0" }
    };
    // The order in which DALL lists the registers.
    static readonly string[] DallOrder = { "NAME", "MODE", "F", "FSTEP", "OFFSET", "SDN", "PWR", "OEN", "PDN",
        "REFS", "REF", "START", "STOP", "STEP", "RATE", "RTIME", "TMODE", "SWEEP" };

    public readonly string SerialNumber;
    Dictionary<string, string> regs = Defaults();
    Dictionary<string, string> flash = Defaults();
    uint baud = 9600;
    StringBuilder pending = new StringBuilder();

    public Simulated5030(string serialNumber)
    {
        SerialNumber = serialNumber;
    }

    static Dictionary<string, string> Defaults()
    {
        Dictionary<string, string> d = new Dictionary<string, string>
        {
            { "NAME", "Source" }, { "MODE", "CW" }, { "F", "24000.000000" }, { "FSTEP", "1.000000" },
            { "OFFSET", "0.000000" }, { "SDN", "LN1" }, { "PWR", "1.00" }, { "OEN", "1" }, { "PDN", "1" },
            { "REFS", "0" }, { "REF", "10.000000" }, { "START", "21000.000000" }, { "STOP", "28000.000000" },
            { "STEP", "10.000000" }, { "RATE", "100.0" }, { "RTIME", "0" }, { "TMODE", "AUTO" }, { "SWEEP", "HALT" }
        };
        for (int n = 1; n <= 32; n++)
            d["LI" + n] = Mhz(24000M + 100M * (n - 1)) + " 1.00";
        return d;
    }

    /// <summary>
    /// Takes bytes as they arrive and returns what the unit sends back; a command ends at a
    /// carriage return.
    /// </summary>
    public string Receive(string data)
    {
        StringBuilder output = new StringBuilder();
        foreach (char c in data)
        {
            if (c == '\r')
            {
                output.Append(Execute(pending.ToString()));
                pending.Length = 0;
            }
            else if (c != '\n')
                pending.Append(c);
        }
        return output.ToString();
    }

    string Execute(string line)
    {
        string[] word = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (word.Length == 0)
            return Prompt;
        string cmd = word[0].ToUpperInvariant();
        string arg = line.Trim().Substring(word[0].Length).Trim();
        if (Aliases.ContainsKey(cmd))
            cmd = Aliases[cmd];
        List<string> reply = new List<string>();
        switch (cmd)
        {
            case "DALL":
                reply.AddRange(DallOrder.Select(Line));
                reply.AddRange(LockLines());
                break;
            case "LIST":
                if (word.Length == 1)
                    for (int n = 1; n <= 32; n++)
                        reply.Add(ListLine(n));
                else
                    reply.Add(SetList(word));
                break;
            case "LOCK":
                reply.AddRange(LockLines());
                break;
            case "STATUS":
                reply.Add(string.Format("5030 S/N {0}: {1}, {2} MHz, {3} dBm, RF output {4}, {5}", SerialNumber,
                    regs["MODE"], regs["F"], regs["PWR"], regs["OEN"] == "1" ? "on" : "off",
                    Locked() ? "locked" : "not locked"));
                break;
            case "BAUD":
                uint rate = baud;
                if (arg != "" && !uint.TryParse(arg, out rate))
                    reply.Add("*** Invalid value: " + line);
                else
                {
                    baud = rate;
                    reply.Add("BAUD " + baud);
                }
                break;
            case "RUN":
            case "HALT":
                regs["SWEEP"] = cmd;
                break;
            case "TRGR":
                break;
            case "RST":
                regs = Defaults();
                break;
            case "SAVE":
                flash = new Dictionary<string, string>(regs);
                break;
            case "RCL":
                regs = new Dictionary<string, string>(flash);
                break;
            case "CLE":
                flash = Defaults();
                break;
            default:
                if (!regs.ContainsKey(cmd) || cmd == "SWEEP")
                    reply.Add("*** Unknown command: " + word[0]);
                else if (arg == "" || Set(cmd, arg))
                    reply.Add(Line(cmd));
                else
                    reply.Add("*** Invalid value: " + line);
                break;
        }
        StringBuilder sb = new StringBuilder(line + "\r\n");
        foreach (string r in reply)
            sb.Append(r + "\r\n");
        return sb.Append("\r\n" + Prompt).ToString();
    }

    bool Set(string reg, string arg)
    {
        decimal value;
        if (MegahertzRegs.Contains(reg))
        {
            if (!ParseMhz(arg, out value)) return false;
            regs[reg] = Mhz(value);
        }
        else if (Formats.ContainsKey(reg))
        {
            if (!decimal.TryParse(arg, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return false;
            regs[reg] = value.ToString(Formats[reg], CultureInfo.InvariantCulture);
        }
        else if (Words.ContainsKey(reg))
        {
            string[] allowed = Words[reg];
            int index;
            string w = arg.ToUpperInvariant();
            if (int.TryParse(w, out index) && index >= 0 && index < allowed.Length)
                w = allowed[index];
            if (!allowed.Contains(w)) return false;
            regs[reg] = w;
        }
        else
            regs[reg] = arg;   // NAME
        return true;
    }

    string SetList(string[] word)
    {
        int n;
        decimal f, p;
        if (word.Length != 4 || !int.TryParse(word[1], out n) || n < 1 || n > 32 || !ParseMhz(word[2], out f)
            || !decimal.TryParse(word[3], NumberStyles.Number, CultureInfo.InvariantCulture, out p))
            return "*** Invalid value: " + string.Join(" ", word);
        regs["LI" + n] = Mhz(f) + " " + p.ToString("0.00", CultureInfo.InvariantCulture);
        return ListLine(n);
    }

    string Line(string reg)
    {
        string v = regs[reg];
        switch (reg)
        {
            case "F":
            case "START":
            case "STOP":
                return string.Format("{0} {1} MHz; Actual = {2} MHz", reg, v, Actual(v));
            case "FSTEP":
            case "OFFSET":
            case "REF":
            case "STEP":
                return reg + " " + v + " MHz";
            case "PWR":
                return "PWR " + v + " in dBm";
            case "RATE":
            case "RTIME":
                return reg + " " + v + " in ms";
            case "SWEEP":
                return v;
            default:
                return reg + " " + v;
        }
    }

    string ListLine(int n)
    {
        string[] entry = regs["LI" + n].Split(' ');
        return string.Format("LI {0} {1} MHz {2}; Actual = {3} MHz", n, entry[0], entry[1], Actual(entry[0]));
    }

    // The output frequency is the set frequency moved by the offset.
    string Actual(string mhz)
    {
        return Mhz(decimal.Parse(mhz, CultureInfo.InvariantCulture) + decimal.Parse(regs["OFFSET"], CultureInfo.InvariantCulture));
    }

    // The sub-synthesizers lock to the internal reference only: nothing feeds the external input
    // of a simulated unit. Nothing locks while the synthesizer is powered down.
    bool Locked()
    {
        return regs["PDN"] == "1" && regs["REFS"] == "0";
    }

    IEnumerable<string> LockLines()
    {
        string state = Locked() ? "locked" : "unlocked";
        return new[] { "SUB1 PLL " + state, "SUB2 PLL " + state, "MAIN synth PLL " + state };
    }

    static string Mhz(decimal value)
    {
        return value.ToString("0.000000", CultureInfo.InvariantCulture);
    }

    // A number with an optional unit, attached or apart: "10 M", "10.0000M", "500 kHz", "2.4 GHz";
    // no unit means MHz.
    static bool ParseMhz(string text, out decimal value)
    {
        string s = text.Replace(" ", "").ToUpperInvariant();
        string unit = new string(s.Reverse().TakeWhile(char.IsLetter).Reverse().ToArray());
        decimal scale = unit == "" || unit == "M" || unit == "MHZ" ? 1M : unit == "K" || unit == "KHZ" ? 0.001M
            : unit == "G" || unit == "GHZ" ? 1000M : 0M;
        bool ok = decimal.TryParse(s.Substring(0, s.Length - unit.Length), NumberStyles.Number,
            CultureInfo.InvariantCulture, out value) && scale != 0M;
        value *= scale;
        return ok;
    }
}
