    /// <summary>
    /// Holds a snapshot of the user interface so it can be stored and restored. pack copies the
    /// current values from the main form's panels, the register reader's six-element array and the
    /// list panel into the public fields, and unpack writes them back. The public fields and
    /// parameterless constructor are the shape XmlSerializer uses when Serializer saves or loads a
    /// snapshot. Both methods reach the panels through mainProgram.mainForm, so that form must be
    /// fully built before either is called.
    /// </summary>
    public class AllState
    {
        public int SynthMode;
        public string synthName;
        public decimal Frequency;
        public decimal FrequencyStep;
        public decimal Offset;
        public int SpurMode;
        public decimal powerLevel;
        public int RF_Enable;
        public int powerOn;
        public int ReferenceSource;
        public decimal ReferenceFreq;
        public decimal SweepStartFreq;
        public decimal SweepStopFreq;
        public decimal SweepStepFreq;
        public decimal SweepRateFreq;
        public decimal SweepRetraceTime;
        public int SweepTriggerMode;
        public decimal RF_Level;
        public int MuxOut;
        public decimal ReferenceTrim;
        public ListData listData = null;
        public int[] register = new int[6];

        private static int instantiationCount = 0;

        public AllState() {
            instantiationCount++;
            // A fresh ListData is created so that pack can hand it to the list panel to fill.
            // Deserialization runs this constructor too.
            listData = new ListData();
        }

        public void pack() {
            CW_Panel cwPanel = mainProgram.mainForm.CW_panel;
            SweepPanel sweepPanel = mainProgram.mainForm.sweepPanel;
            PowerPanel powerPanel = mainProgram.mainForm.powerPanel;
            RefPanel refPanel = mainProgram.mainForm.refPanel;

            SynthMode = mainProgram.mainForm.modePanel.modeBox.SelectedIndex;
            synthName = cwPanel.nameBox.Text;
            Frequency = cwPanel.freqBox.Value;
            FrequencyStep = cwPanel.freqStepBox.Value;
            Offset = cwPanel.offsetBox.Value;
            SpurMode = cwPanel.spurModeBox.SelectedIndex;
            powerLevel = powerPanel.RfLevelBox.Value;
            RF_Enable = powerPanel.RfEnable.Value;
            powerOn = powerPanel.powerBtn.Value;
            SweepStartFreq = sweepPanel.sweepStartBox.Value;
            SweepStopFreq = sweepPanel.sweepStopBox.Value;
            SweepStepFreq = sweepPanel.sweepStepBox.Value;
            SweepRateFreq = sweepPanel.sweepRateBox.Value;
            SweepRetraceTime = sweepPanel.sweepRetraceBox.Value;
            SweepTriggerMode = sweepPanel.triggerModeBox.SelectedIndex;

            // Registers are copied element by element, so the snapshot keeps its own array instead
            // of sharing the reader's.
            for (int i = 0; i < 6 ; i++) {
                register[i] = mainProgram.regReader.register[i];
            }
            
            ReferenceSource = refPanel.refSourceBox.SelectedIndex;
            ReferenceFreq = refPanel.refFreqBox.Value;
            // The list panel fills listData itself instead of its values being read here field by
            // field.
            mainProgram.mainForm.listPanel.packListData(listData);
        }

        public void unpack() {
            // The previous flag is saved and restored at the end so a caller that already
            // suppressed events keeps that state, also when a setter throws partway through.
            bool suppressEvents = mainProgram.suppressEvents;
            mainProgram.suppressEvents = true;
            try {
                CW_Panel cwPanel = mainProgram.mainForm.CW_panel;
                SweepPanel sweepPanel = mainProgram.mainForm.sweepPanel;
                PowerPanel powerPanel = mainProgram.mainForm.powerPanel;
                RefPanel refPanel = mainProgram.mainForm.refPanel;
                ListPanel listPanel = mainProgram.mainForm.listPanel;


                // With suppressEvents set, handlers that check the flag, such as the CW panel's,
                // return before sending any command while these controls are changed.
                mainProgram.mainForm.modePanel.modeBox.SelectedIndex = SynthMode;
                cwPanel.nameBox.Text = synthName;
                cwPanel.freqBox.Value = Frequency;
                cwPanel.freqStepBox.Value = FrequencyStep;
                cwPanel.offsetBox.Value = Offset;
                if (SpurMode == 1)		// Quiet mode disabled
                    SpurMode = 0;		// Normal mode forced.
                cwPanel.spurModeBox.SelectedIndex = SpurMode;
            
                powerPanel.RfLevelBox.Value = powerLevel;
                powerPanel.RfEnable.Value = RF_Enable;
                powerPanel.powerBtn.Value = powerOn;
                // The name is also copied into the sweep and list panels' labels, because the CW
                // panel holds it as the only editable field.
                sweepPanel.nameLabel.Text = synthName;
                sweepPanel.sweepStartBox.Value = SweepStartFreq;
                sweepPanel.sweepStopBox.Value = SweepStopFreq;
                sweepPanel.sweepStepBox.Value = SweepStepFreq;
                sweepPanel.sweepRateBox.Value = SweepRateFreq;
                sweepPanel.sweepRetraceBox.Value = SweepRetraceTime;
                sweepPanel.triggerModeBox.SelectedIndex = SweepTriggerMode;

                listPanel.nameLabel.Text = synthName;
                // Values are written back into the reader's existing array element by element, so
                // the reader keeps its own array instance.
                for (int i = 0; i < 6 ; i++) {
                    mainProgram.regReader.register[i] = register[i];
                }

                refPanel.refSourceBox.SelectedIndex = ReferenceSource;
                refPanel.refFreqBox.Value = ReferenceFreq;
                mainProgram.mainForm.listPanel.unpackListData(listData, true);
            } finally {
                mainProgram.suppressEvents = suppressEvents;
            }
        }
    }
