/*
 * Exercises the Synthesizer menu commands and the lock indicator against simulated units. The
 * tests run over USB, or over Telnet through a local TcpListener that a background thread serves.
 * Each test sets unit state with app.Ask, triggers menu items by click or shortcut, and then
 * compares panels, grid cells and status text with what the unit reports. Listeners are stopped in
 * finally blocks, so a failing assertion does not leave the socket bound. A Telnet unit that stays
 * silent or hangs up, a device error and a failed read are each checked to leave the program
 * usable.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 3 to 7 and 15: the Synthesizer menu and the lock indicator.</summary>
public class SynthMenuTests
{
    [Fact]
    public void ReadRegistersFillsActualsControlsListAndStatus()
    {
        using (App app = new App("READ1"))
        {
            // These commands set the unit's registers directly, so the values shown after Ctrl+R
            // can only have come from reading the unit.
            app.Ask("Freq 12345 M");
            app.Ask("PWR -3");
            app.Ask("List 2 30000 2.5");
            app.Shortcut(Keys.Control | Keys.R);
            Assert.Equal(12345m, app.Ui(() => app.Form.CW_panel.freqBox.Value));
            Assert.Equal("12345.000000 MHz", app.Ui(() => app.Form.CW_panel.freqActual.Text));
            Assert.Equal("-3.00 dBm", app.Ui(() => app.Form.powerPanel.RfLevelActual.Text));
            // The test sets list entry 2 and checks grid row index 1, so rows are zero-based while
            // list entries start at 1.
            Assert.Equal(30000m, app.Ui(() => app.Grid.Rows[1].Cells["Actual"].Value));
            Assert.Equal(2.5m, app.Ui(() => app.Grid.Rows[1].Cells["RF Level"].Value));
            Assert.StartsWith("5030 S/N READ1: CW, 12345.000000 MHz", app.Ui(() => mainProgram.Status));
        }
    }

    [Fact]
    public void WriteRegistersSendsOnlyWhatDiffersFromTheUnit()
    {
        using (App app = new App("WRITE1"))
        using (StringWriter console = new StringWriter())
        {
            app.Click("ReadRegs");
            app.Ui(() =>
            {
                // With events suppressed, these edits change only the controls and not the unit.
                // Write Registers then finds exactly three differences: frequency, mode and list
                // entry 7, which is grid row 6.
                mainProgram.suppressEvents = true;   // as Load Config sets values
                app.Form.CW_panel.freqBox.Value = 15000m;
                app.Form.modePanel.modeBox.SelectedIndex = 2;
                app.Grid.Rows[6].Cells["RF Level"].Value = 4m;
                app.Grid.Rows[6].Tag = 1;
                mainProgram.suppressEvents = false;
            });
            // Console output is captured through a synchronized writer because the update count is
            // written there. The original writer is restored in finally even if the click throws.
            TextWriter old = Console.Out;
            Console.SetOut(TextWriter.Synchronized(console));
            try { app.Click("WriteRegs"); }
            finally { Console.SetOut(old); }
            Assert.Contains("3 Synthesizer Register(s) were updated", console.ToString());
            Assert.Contains("LI 7 24600.000000 MHz 4.00", app.Ask("List"));
            Assert.Contains("F 15000.000000 MHz", app.Ask("Freq"));
            Assert.Contains("MODE LIST", app.Ask("Mode"));
        }
    }

    [Fact]
    public void ResetSaveRecallAndCleanseActOnTheUnit()
    {
        using (App app = new App("FLASH1"))
        {
            Func<string> actual = () => app.Ui(() => app.Form.CW_panel.freqActual.Text);
            // After RST the panels show 24000 MHz and CW mode.
            app.Click("RST");   // before any read, the panels take the unit's values
            Assert.Equal(24000m, app.Ui(() => app.Form.CW_panel.freqBox.Value));
            Assert.Equal("CW", app.Ui(() => app.Form.modePanel.modeBox.Text));
            app.Click("ReadRegs");
            app.Ui(() => app.Form.CW_panel.freqBox.Value = 20000m);
            // SAVE stores the 20000 state. RST returns the unit to 24000 and RCL brings 20000
            // back. After CLE, RCL yields 24000 again.
            app.Click("SAVE");
            app.Click("RST");
            Assert.Equal("24000.000000 MHz", actual());
            app.Click("RCL");
            Assert.Equal("20000.000000 MHz", actual());
            app.Click("CLE");
            app.Click("RCL");
            Assert.Equal("24000.000000 MHz", actual());
        }
    }

    [Fact]
    public void TelnetConnectsReadsRegistersAndStartsLockPolling()
    {
        TcpListener listener = TelnetHost.Listen();
        // The server runs on a background thread so it neither blocks the test nor keeps the
        // process alive after it.
        new Thread(() => TelnetHost.Serve(listener, new Simulated5030("NET1"))) { IsBackground = true }.Start();
        try
        {
            using (App app = new App(null))
            {
                app.Telnet("127.0.0.1");
                Assert.True(app.LockTimerEnabled);
                Assert.Equal("Telnet 127.0.0.1", app.Ui(() => app.Form.statusLine.Items[0].Text));
                // DallQuery is called directly to read every register over the Telnet link before
                // the actuals are checked.
                app.Ui(() => mainProgram.regReader.DallQuery());
                Assert.Equal("24000.000000 MHz", app.Ui(() => app.Form.CW_panel.freqActual.Text));
                Assert.Equal("LN1", app.Ui(() => app.Form.CW_panel.spurModeActual.Text));
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void TelnetFromAUsbUnitConnectsWhenALockPollFallsWhileTheAddressIsAsked()
    {
        TcpListener listener = TelnetHost.Listen();
        new Thread(() => TelnetHost.Serve(listener, new Simulated5030("NET2"))) { IsBackground = true }.Start();
        try
        {
            using (App app = new App("USB1"))
            {
                // The callback runs while the address is being asked for. The USB port is still
                // open after the connect, and lock polling runs again.
                app.Telnet("127.0.0.1", () =>
                {
                    // A tick falls only while the timer runs; lockQuery makes it poll at once.
                    if (app.LockTimerEnabled)
                        app.Form.lockQuery();
                });
                Assert.True(mainProgram.sp.IsOpen);
                Assert.True(app.LockTimerEnabled);
                Assert.Equal("Telnet 127.0.0.1", app.Ui(() => app.Form.statusLine.Items[0].Text));
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void TelnetUnitThatFallsSilentOrHangsUpLeavesTheProgramUsable()
    {
        TcpListener listener = TelnetHost.Listen();
        ManualResetEvent hangUp = new ManualResetEvent(false);
        new Thread(() =>
        {
            // Answers the first empty line with the prompt, then says nothing until it hangs up.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                // Waits for the first line, up to 64 bytes, then answers with CR LF followed by
                // the "-->" prompt.
                stream.Read(new byte[64], 0, 64);
                stream.Write(new byte[] { 13, 10, (byte)'-', (byte)'-', (byte)'>' }, 0, 5);
                hangUp.WaitOne();
            }
        }) { IsBackground = true }.Start();
        try
        {
            using (App app = new App(null))
            {
                app.Telnet("127.0.0.1");
                Assert.True(app.LockTimerEnabled);
                bool polled = false;
                // lockQuery is posted with BeginInvoke so the test thread is not held while the
                // silent unit leaves the poll waiting. Once the poll returns, the timer must be
                // off.
                app.Form.BeginInvoke(new Action(() => { app.Form.lockQuery(); polled = true; }));
                App.Wait(() => polled);
                Assert.False(app.LockTimerEnabled);
                // Changing the frequency must return both while the unit is silent and after it
                // hangs up. After the hang-up the port is closed.
                app.Ui(() => app.Form.CW_panel.freqBox.Value = 25000m);
                hangUp.Set();
                app.Ui(() => app.Form.CW_panel.freqBox.Value = 26000m);
                Assert.False(mainProgram.sp.IsOpen);
                // Read Registers shows a message box here, so the click is modal. The box is
                // closed, and Finish lets the click complete before the status is checked.
                app.Click("ReadRegs", modal: true);
                App.CloseMessageBox();
                app.Finish();
                Assert.Equal("Registers could not be read", app.Ui(() => mainProgram.Status));
            }
        }
        finally
        {
            hangUp.Set();
            listener.Stop();
        }
    }

    [Fact]
    public void SelectSwitchesToTheOtherUnitAndPollsItsLock()
    {
        // Started with the selection dialog cancelled, so no unit is open and nothing polls yet.
        using (App app = new App("SELA,SELB", whileStarting: () =>
        {
            App.Modal("SerialNoDialog", d => d.DialogResult = DialogResult.Cancel);
            App.CloseMessageBox();
        }))
        {
            // The dialog was cancelled, so no unit is open and the lock timer has not started.
            Assert.False(app.LockTimerEnabled);
            app.Click("Select", "SELB");
            Assert.True(mainProgram.sp.IsOpen);
            Assert.Equal("SELB", mainProgram.sp.serialNumber);
            Assert.EndsWith("- SELB", app.Ui(() => app.Form.Text));
            Assert.True(app.LockTimerEnabled);
        }
    }

    [Fact]
    public void LockIndicatorFollowsTheUnitAfterCommands()
    {
        using (App app = new App("LOCK1"))
        {
            Assert.Equal("Locked", app.LockText);
            // The lock indicator is read after each power change, so it follows the unit's state.
            app.Ui(() => app.Form.powerPanel.powerBtn.Checked = false);
            Assert.Equal("Not Locked", app.LockText);
            app.Ui(() => app.Form.powerPanel.powerBtn.Checked = true);
            Assert.Equal("Locked", app.LockText);
        }
    }

    [Fact]
    public void DeviceErrorIsShownAndNothingIsReadBack()
    {
        using (App app = new App("ERR1"))
        {
            app.Click("ReadRegs");
            // sendCommand is posted with BeginInvoke because the device error raises a message
            // box, which the test thread then closes.
            app.Form.BeginInvoke(new Action(() => mainProgram.sendCommand("Bogus 1", "Freq")));
            App.CloseMessageBox();
            Assert.Equal("*** Unknown command: Bogus", app.Ui(() => mainProgram.Status));
            // The frequency actual still holds the earlier 24000 read, because nothing is read
            // back after the error.
            Assert.Equal("24000.000000 MHz", app.Ui(() => app.Form.CW_panel.freqActual.Text));
        }
    }

    [Fact]
    public void FailedReadRegistersLeavesLockPollingOn()
    {
        using (App app = new App(null))
        {
            // No unit is attached, so the read fails with a message box.
            app.Click("ReadRegs", modal: true);
            App.CloseMessageBox();
            app.Finish();
            // The failed read leaves suppressTimer false, so lock polling continues.
            Assert.False(mainProgram.suppressTimer);
            // The replay file at index 2 is copied into the app folder as Lock.txt, and the next
            // poll reports Locked.
            File.Copy(App.Replay[2], Path.Combine(app.Folder, "Lock.txt"));
            app.Ui(() => app.Form.lockQuery());
            Assert.Equal("Locked", app.LockText);
        }
    }
}
