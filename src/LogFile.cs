using System.IO;

/// <summary>
/// A StreamWriter that also tracks, in a public flag, whether the log is in use.
/// </summary>
public class LogFile : StreamWriter
                      // This class is used to create a comma-delimited log file
{
    public bool IsOpen = false;

    public LogFile(string FileName, bool Append) : base (FileName, Append)
    {}

    public void Open()
    {
        IsOpen = true;
    }

    /// <summary>
    /// Clears IsOpen only after the base stream has closed.
    /// </summary>
    public override void Close() // replace original from base class
    {
        base.Close();       // close file
        IsOpen = false;
    }
}
