/*
 * Drives the program from start-up to Exit against simulated units and checks which unit the USB
 * port opens, plus what the status line, window title and status text show. Each test builds an
 * App in a using block so it is disposed even when an assertion fails. Values owned by the form
 * are read on the UI thread through app.Ui. When start-up raises a modal dialog or a message box,
 * the whileStarting callback answers it.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 1, 2 and 18: start, the USB link and Exit.</summary>
public class StartTests
{
    [Fact]
    public void StartsOfflineWithNoUnitAttached()
    {
        // No unit is named and replay files are supplied, so the port stays closed and the status
        // reports simulated data.
        using (App app = new App(null, files: App.Replay))
        {
            Assert.False(mainProgram.sp.IsOpen);
            Assert.Equal("Synthesizer offline", app.Ui(() => app.Form.statusLine.Items[0].Text));
            Assert.Equal("Using simulated data", app.Ui(() => mainProgram.Status));
        }
    }

    [Fact]
    public void OpensTheOneUnitAttached()
    {
        using (App app = new App("ONE1"))
        {
            // Once one unit is attached, the port opens on it without any dialog, and its serial
            // appears in the status line and at the end of the window title.
            Assert.True(mainProgram.sp.IsOpen);
            Assert.Equal("USB ONE1", app.Ui(() => app.Form.statusLine.Items[0].Text));
            Assert.EndsWith("- ONE1", app.Ui(() => app.Form.Text));
            Assert.StartsWith("** Click Menu", app.Ui(() => mainProgram.Status));
        }
    }

    [Fact]
    public void OpensTheUnitNamedByTheFirstArgument()
    {
        // Two units are attached and "ARG2" is passed as the program argument, so the argument
        // decides which unit opens rather than the order of the list.
        using (App app = new App("ARG1,ARG2", new[] { "ARG2" }))
        {
            Assert.True(mainProgram.sp.IsOpen);
            Assert.Equal("ARG2", mainProgram.sp.serialNumber);
        }
    }

    [Fact]
    public void SeveralUnitsWithTheDialogCancelledAreListedUnderSelect()
    {
        string caption = null;
        // whileStarting runs while start-up is blocked on the selection dialog. It cancels that
        // dialog, then closes the message box that follows and keeps its caption.
        using (App app = new App("SEV1,SEV2", whileStarting: () =>
        {
            App.Modal("SerialNoDialog", d => d.DialogResult = DialogResult.Cancel);
            caption = App.CloseMessageBox();
        }))
        {
            Assert.Equal("Please click 'Synthesizer / Select'", caption);
            Assert.False(mainProgram.sp.IsOpen);
            Assert.Equal("Synthesizer offline", app.Ui(() => app.Form.statusLine.Items[0].Text));
            Assert.Equal("Click 'Synthesizer / Select'", app.Ui(() => mainProgram.Status));
            // After the cancel, every attached serial is offered as an item under the Select menu.
            Assert.Equal("SEV2", app.Item("Select", "SEV2").Text);
            Assert.Equal("SEV1", app.Item("Select", "SEV1").Text);
        }
    }

    [Fact]
    public void TheDialogPicksOneOfSeveralUnits()
    {
        using (App app = new App("PICK1,PICK2", whileStarting: () => App.Modal("SerialNoDialog", d =>
        {
            ((RadioButton)d.Controls[0].Controls[1]).Checked = true;
            d.DialogResult = DialogResult.OK;
        })))
        {
            Assert.True(mainProgram.sp.IsOpen);
            Assert.Equal("PICK2", mainProgram.sp.serialNumber);
        }
    }

    [Fact]
    public void UsbLinkMovesTo921600AndRestoresTheBaudRateAtExit()
    {
        using (App app = new App("BAUD1"))
        {
            // While running, the link reports 921600 baud.
            Assert.Contains("BAUD 921600", app.Ask("Baud"));
            app.Exit();
            // After Exit the form is gone, so the port is queried directly, and it must report
            // 9600 again.
            mainProgram.sp.WritePort("Baud");
            Assert.Contains("BAUD 9600", mainProgram.sp.commInput());
        }
    }

    [Fact]
    public void ExitEndsTheProgramAndClosesTheLog()
    {
        using (App app = new App("EXIT1"))
        {
            // Clicking Log opens the log file first, so the test can see Exit close it.
            app.Click("Log");
            Assert.True(mainProgram.logFile.IsOpen);
            app.Exit();
            Assert.False(mainProgram.logFile.IsOpen);
            Assert.True(mainProgram.mainForm.IsDisposed);
        }
    }
}
