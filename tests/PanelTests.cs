using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Jobs 8 to 14: each panel control reaches the unit and its readback shows.</summary>
public class PanelTests
{
    /// <summary>
    /// Setting SelectedIndex from code does not raise SelectionChangeCommitted in WinForms, which
    /// comes only from a user's choice, so the event is raised here to make the panel send.
    /// </summary>
    static void Commit(ComboBox box, int index)
    {
        box.SelectedIndex = index;
        App.Raise(box, "OnSelectionChangeCommitted");
    }

    [Fact]
    public void MainPanelSendsNameFrequencyStepOffsetAndSpurMode()
    {
        using (App app = new App("CW1"))
        {
            CW_Panel cw = app.Form.CW_panel;
            // The name is sent when the box is left; focus never moves here, so OnLeave is raised
            // directly.
            app.Ui(() => { cw.nameBox.Text = "Bench-2"; App.Raise(cw.nameBox, "OnLeave"); });
            Assert.Equal("Bench-2", app.Ui(() => app.Form.sweepPanel.nameLabel.Text));
            Assert.Equal("Bench-2", app.Ui(() => app.Form.listPanel.nameLabel.Text));
            // Setting a NumericUpDown's Value raises ValueChanged, so these boxes need no raised
            // event.
            app.Ui(() => cw.freqBox.Value = 25000m);
            Assert.Equal("25000.000000 MHz", app.Ui(() => cw.freqActual.Text));
            app.Ui(() => cw.freqStepBox.Value = 5m);
            Assert.Equal(5m, app.Ui(() => cw.freqBox.Increment));
            Assert.Equal("5.000000 MHz", app.Ui(() => cw.freqStepActual.Text));
            app.Ui(() => cw.offsetBox.Value = 100m);
            Assert.Equal("100.000000 MHz", app.Ui(() => cw.offsetActual.Text));
            // The frequency readback includes the offset: 25000 + 100 = 25100 in the simulated
            // unit.
            Assert.Equal("25100.000000 MHz", app.Ui(() => cw.freqActual.Text));
            // Index 2 must read back as LS1, word 2 of the simulated unit's LN1, LN2, LS1, LS2.
            app.Ui(() => Commit(cw.spurModeBox, 2));
            Assert.Equal("LS1", app.Ui(() => cw.spurModeActual.Text));
        }
        using (App app = new App(null))
        {
            // Offline, the frequency query after an offset replays no Freq.txt: the reply is the prompt alone.
            app.Ui(() => app.Form.CW_panel.offsetBox.Value = 5m);
            Assert.Equal("File Freq.txt not found.", app.Ui(() => mainProgram.Status));
        }
    }

    [Fact]
    public void SweepModeEnablesRunHaltAndTrigger()
    {
        using (App app = new App("MODE1"))
        {
            SweepPanel sweep = app.Form.sweepPanel;
            Assert.False(app.Ui(() => sweep.startSweepBtn.Enabled));
            app.Shortcut(Keys.Control | Keys.M);
            Assert.Equal(System.Drawing.Color.Green, app.Ui(() => app.Item("Mode").BackColor));
            // Index 1, SWEEP, enables start and trigger; index 2, LIST, disables start again.
            app.Ui(() => Commit(app.Form.modePanel.modeBox, 1));
            Assert.Equal("SWEEP", app.Ui(() => app.Form.modePanel.modeActual.Text));
            Assert.True(app.Ui(() => sweep.startSweepBtn.Enabled && sweep.triggerBtn.Enabled));
            app.Ui(() => Commit(app.Form.modePanel.modeBox, 2));
            Assert.Equal("LIST", app.Ui(() => app.Form.modePanel.modeActual.Text));
            Assert.False(app.Ui(() => sweep.startSweepBtn.Enabled));
        }
    }

    [Fact]
    public void PowerPanelSendsLevelOutputAndPower()
    {
        using (App app = new App("PWR1"))
        {
            PowerPanel power = app.Form.powerPanel;
            // With the Sweep panel showing, Ctrl+P must bring back the CW panel with the power
            // panel placed in it and its level box focused.
            app.Click("Sweep");
            app.Shortcut(Keys.Control | Keys.P);
            Assert.True(app.Ui(() => app.Form.CW_panel.Visible && power.Parent == app.Form.CW_panel && power.RfLevelBox.Focused));
            app.Ui(() => power.RfLevelBox.Value = -5m);
            // Levels read back with two decimals: -5 gives -5.00 dBm.
            Assert.Equal("-5.00 dBm", app.Ui(() => power.RfLevelActual.Text));
            app.Ui(() => power.RfEnable.Checked = false);
            Assert.Equal("0", app.Ui(() => power.RFenableActual.Text));
            Assert.Equal("Off", app.Ui(() => power.RfEnable.Text));
            app.Ui(() => power.powerBtn.Checked = false);
            Assert.Equal("0", app.Ui(() => power.powerActual.Text));
        }
    }

    [Fact]
    public void ReferencePanelSendsSourceAndFrequency()
    {
        using (App app = new App("REF1"))
        {
            RefPanel reference = app.Form.refPanel;
            app.Click("ReadRegs");
            app.Shortcut(Keys.Control | Keys.N);
            Assert.True(app.Ui(() => reference.refSourceBox.Focused));
            app.Ui(() => Commit(reference.refSourceBox, 1));
            Assert.Equal("1", app.Ui(() => reference.refSourceActual.Text));
            app.Ui(() => reference.refFreqBox.Value = 100m);
            Assert.Equal("100.000000 MHz", app.Ui(() => reference.refFreqActual.Text));
        }
    }

    [Fact]
    public void SweepPanelSendsItsSettingsRunsAndTriggers()
    {
        using (App app = new App("SWP1"))
        {
            SweepPanel sweep = app.Form.sweepPanel;
            app.Click("Sweep");
            app.Ui(() =>
            {
                sweep.sweepStartBox.Value = 22000m;
                sweep.sweepStopBox.Value = 27000m;
                sweep.sweepStepBox.Value = 5m;
                // Rate and retrace read back in ms with one and with no decimals: 50 gives 50.0,
                // 10 gives 10.
                sweep.sweepRateBox.Value = 50m;
                sweep.sweepRetraceBox.Value = 10m;
            });
            Assert.Equal("22000.000000 MHz", app.Ui(() => sweep.sweepStartActual.Text));
            Assert.Equal("27000.000000 MHz", app.Ui(() => sweep.sweepStopActual.Text));
            Assert.Equal("5.000000 MHz", app.Ui(() => sweep.sweepStepActual.Text));
            Assert.Equal("50.0 ms", app.Ui(() => sweep.sweepRateActual.Text));
            Assert.Equal("10 ms", app.Ui(() => sweep.sweepRetraceActual.Text));

            // The mode goes to SWEEP first because the start button is disabled in CW mode, as the
            // mode test shows.
            app.Ui(() => Commit(app.Form.modePanel.modeBox, 1));
            app.Ui(() => sweep.startSweepBtn.Checked = true);
            Assert.Equal("RUN", app.Ui(() => sweep.sweepingActual.Text));

            // Manual trigger swaps the start button for the trigger button, and the running sweep
            // reads back HALT.
            app.Ui(() => Commit(sweep.triggerModeBox, 1));
            Assert.Equal("MANUAL", app.Ui(() => sweep.triggerModeActual.Text));
            Assert.True(app.Ui(() => sweep.triggerBtn.Visible && !sweep.startSweepBtn.Visible));
            Assert.Equal("HALT", app.Ui(() => sweep.sweepingActual.Text));
            // The simulated unit answers TRGR with its echo and no reply line, so once trimmed the
            // status must hold just the command.
            app.Ui(() => sweep.triggerBtn.PerformClick());
            Assert.Equal("TRGR", app.Ui(() => mainProgram.Status.Trim()));

            app.Ui(() => Commit(sweep.triggerModeBox, 0));
            Assert.True(app.Ui(() => sweep.startSweepBtn.Visible && !sweep.triggerBtn.Visible));
        }
    }

    [Fact]
    public void ListRowsAreSentSavedReloadedAndSelected()
    {
        string saved;
        using (App app = new App("LIST1"))
        {
            DataGridView grid = app.Grid;
            Assert.Equal(32, app.Ui(() => grid.RowCount));
            app.Click("List");
            // Row 4 is entry 5; with offset 0 its Actual equals the 30000 that was set.
            app.Ui(() => grid.Rows[4].Cells["Freq"].Value = 30000m);
            Assert.Equal(30000m, app.Ui(() => grid.Rows[4].Cells["Actual"].Value));
            // The raw List reply shows the new frequency with the entry's power left at its 1.00
            // default.
            Assert.Contains("LI 5 30000.000000 MHz 1.00", app.Ask("List"));
            // Validating the list panel writes ListValues.xml into the working folder, and the
            // second run copies that file in.
            app.Ui(() => App.Raise(app.Form.listPanel, "OnValidated"));
            saved = System.IO.Path.Combine(app.Folder, "ListValues.xml");
        }
        // LIST2 is a fresh unit whose entry 5 is 24000 + 100 × 4 = 24400, so a 30000 in row 4 can
        // only come from the saved file.
        using (App app = new App("LIST2", files: new[] { saved }))
        {
            Assert.Equal(30000m, app.Ui(() => app.Grid.Rows[4].Cells["Freq"].Value));
            // Clicking a cell of row 4 must load that entry into the CW frequency box and the
            // power level box.
            app.Ui(() => App.Raise(app.Grid, "OnCellClick", new DataGridViewCellEventArgs(3, 4)));
            Assert.Equal(30000m, app.Ui(() => app.Form.CW_panel.freqBox.Value));
            Assert.Equal(1m, app.Ui(() => app.Form.powerPanel.RfLevelBox.Value));
        }
    }

    [Fact]
    public void ConversationPanelSendsALineAndPutsTheReplyOnTop()
    {
        using (App app = new App("CONV1"))
        {
            ConversationPanel conv = app.Form.conversationPanel;
            app.Click("Conv");
            app.Ui(() => { conv.inputBox.Text = "PWR"; App.Raise(conv.inputBox, "OnValidated"); });
            app.Ui(() => { conv.inputBox.Text = "Mode"; App.Raise(conv.inputBox, "OnValidated"); });
            string log = app.Ui(() => conv.Controls[1].Text);
            // The newest exchange sits on top, so the log begins with the Mode line and its reply,
            // and the input box is cleared after each send.
            Assert.StartsWith("Mode\r\nMODE CW", log);
            Assert.Contains("PWR\r\nPWR 1.00 in dBm", log);
            Assert.Equal("", app.Ui(() => conv.inputBox.Text));
        }
        // Offline, a blank line and a Source command with no reference name replay no file or Source.txt.
        using (App app = new App(null))
        {
            ConversationPanel conv = app.Form.conversationPanel;
            app.Click("Conv");
            app.Ui(() => { conv.inputBox.Text = " "; App.Raise(conv.inputBox, "OnValidated"); });
            app.Ui(() => { conv.inputBox.Text = "Source"; App.Raise(conv.inputBox, "OnValidated"); });
            // Each of the two lines gets only a prompt back, so the log begins with two prompts.
            Assert.StartsWith("-->\r\n-->", app.Ui(() => conv.Controls[1].Text));
            Assert.Equal("File Source.txt not found.", app.Ui(() => mainProgram.Status));
        }
    }
}
