using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 16, 17 and 19 to 21: configs, the log, fonts, help and offline replay.</summary>
public class FileMenuTests
{
    [Fact]
    public void SavedConfigLoadsBackIntoThePanelsAndList()
    {
        using (App app = new App("CFG1"))
        {
            string file = Path.Combine(app.Folder, "bench.VR1");
            app.Ui(() =>
            {
                // What File / Save Config and Load Config do once their dialogs return the file.
                app.Form.CW_panel.freqBox.Value = 12000m;
                app.Form.sweepPanel.sweepStopBox.Value = 30000m;
                app.Grid.Rows[3].Cells["RF Level"].Value = 7m;
                // pack runs after the new values are set, so the file records 12000, 30000 and
                // level 7 in row 3.
                AllState state = new AllState();
                state.pack();
                using (StreamWriter sw = new StreamWriter(file))
                    Serializer.Write(sw, state);
                // Other values go in before the read, so the checks below pass only if unpack
                // restores the saved ones.
                app.Form.CW_panel.freqBox.Value = 13000m;
                app.Form.sweepPanel.sweepStopBox.Value = 29000m;
                app.Grid.Rows[3].Cells["RF Level"].Value = 2m;
                using (StreamReader sr = new StreamReader(file))
                    Serializer.Read(sr).unpack();
            });
            Assert.Equal(12000m, app.Ui(() => app.Form.CW_panel.freqBox.Value));
            Assert.Equal(30000m, app.Ui(() => app.Form.sweepPanel.sweepStopBox.Value));
            Assert.Equal(7m, app.Ui(() => app.Grid.Rows[3].Cells["RF Level"].Value));
            // After the reload, the row whose level was set carries Tag 1 and an untouched row
            // carries 0.
            Assert.Equal(1, app.Ui(() => (int)app.Grid.Rows[3].Tag));
            Assert.Equal(0, app.Ui(() => (int)app.Grid.Rows[2].Tag));

            // A file whose mode index is out of range: Load Config says so, and changes are sent again.
            string bad = Path.Combine(app.Folder, "bad.VR1");
            // If the saved text held no <SynthMode>0<, the copy would equal the good file and the
            // message box awaited below would never come.
            File.WriteAllText(bad, File.ReadAllText(file).Replace("<SynthMode>0<", "<SynthMode>7<"));
            // modal is set because the open dialog stays up while the click's handler runs; Finish
            // below waits for that handler and rethrows what it threw.
            app.Click("LoadConfig", modal: true);
            App.Modal("Open", f =>
            {
                Control[] all = Descendants(f).ToArray();
                // The path goes into the dialog's editable combo box, told apart by its DropDown
                // style; ampersands are dropped because captions may carry an access-key marker.
                all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = bad;
                all.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            });
            App.CloseMessageBox();
            app.Finish();
            Assert.StartsWith("Config file could not be loaded", app.Ui(() => mainProgram.Status));
            app.Ui(() => app.Form.CW_panel.freqBox.Value = 15000m);
            // 15000 plus the unit's zero offset reads back as 15000.000000, which shows the change
            // still reached the unit after the failed load.
            Assert.Equal("15000.000000 MHz", app.Ui(() => app.Form.CW_panel.freqActual.Text));
        }
    }

    static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
    {
        foreach (Control child in control.Controls)
        {
            yield return child;
            foreach (Control grandchild in Descendants(child))
                yield return grandchild;
        }
    }

    [Fact]
    public void LogFileCanBeTurnedOffAndOnAgain()
    {
        string log;
        using (App app = new App("LOG1"))
        {
            log = Path.Combine(app.Folder, "Log5030.txt");
            // The Log clicks open, close and reopen the log, so only the Freq and PWR replies fall
            // in open periods.
            app.Click("Log");
            app.Ask("Freq");
            app.Click("Log");
            Assert.Equal("Log File is closed.", app.Ui(() => mainProgram.Status));
            app.Ask("Mode");
            app.Click("Log");
            app.Ask("PWR");
            app.Exit();
        }
        string text = File.ReadAllText(log);
        // The F line was written before the log was closed and reopened, so reopening must keep
        // the earlier text.
        Assert.Contains("F 24000.000000 MHz", text);
        Assert.DoesNotContain("MODE CW", text);
        Assert.Contains("PWR 1.00 in dBm", text);
    }

    [Fact]
    public void FontMenuSwitchesBetweenSmallAndLarge()
    {
        using (App app = new App(null))
        {
            app.Click("Large");
            Assert.Equal(14f, app.Ui(() => app.Form.Font.Size));
            app.Click("Small");
            Assert.Equal(9f, app.Ui(() => app.Form.Font.Size));
        }
    }

    [Fact]
    public void AboutShowsTitleVersionAndCopyright()
    {
        using (App app = new App(null))
        {
            string[] lines = null;
            app.Click("&About", modal: true);
            App.Modal("AboutDialog", f =>
            {
                lines = f.Controls[0].Controls.Cast<Control>().Select(c => c.Text).ToArray();
                f.Close();
            });
            app.Finish();
            Assert.Equal("Dordazo 5030 Configuration Manager Version 1.0.0.0", lines[0]);
            Assert.Equal("© 2024 by Jordan Ellery", lines[1]);
        }
    }

    [Fact]
    public void ViewHelpOpensTheHelpFileInTheViewer()
    {
        string chm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "V5015CM.chm");
        using (App app = new App(null, files: new[] { chm }))
        {
            string viewer = Path.Combine(app.Folder, "viewer.sh");
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > viewed.txt\n");
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            // The test expects View Help to start the program this variable names; the script
            // writes its arguments to viewed.txt.
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
            app.Click("&View Help");
            App.Wait(() => File.Exists(Path.Combine(app.Folder, "viewed.txt")));
            // The file can exist before echo has filled it, so this wait lasts until it holds the
            // bare file name.
            App.Wait(() => File.ReadAllText(Path.Combine(app.Folder, "viewed.txt")).Trim() == "V5015CM.chm");
            Assert.Equal("ITSF", new string(File.ReadAllText(Path.Combine(app.Folder, "V5015CM.chm")).Take(4).ToArray()));
        }
    }

    [Fact]
    public void OfflineReadRegistersReplaysTheRecordedReplies()
    {
        using (App app = new App(null, files: App.Replay))
        {
            Assert.Equal("Locked", app.LockText);
            app.Click("ReadRegs");
            Assert.Equal("24000.000000 MHz", app.Ui(() => app.Form.CW_panel.freqActual.Text));
            Assert.Equal("HALT", app.Ui(() => app.Form.sweepPanel.sweepingActual.Text));
            // Row 31 is list entry 32; 27100 matches the simulated default for it, 24000 + 100 ×
            // 31 with offset 0.
            Assert.Equal(27100m, app.Ui(() => app.Grid.Rows[31].Cells["Actual"].Value));
            Assert.StartsWith("5030 S/N DZ5030-SIM", app.Ui(() => mainProgram.Status));
        }
    }
}
