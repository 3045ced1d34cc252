/*
 * Builds a panel with a title label above a grid of 32 rows, each holding a frequency and an RF
 * level for a synthesizer, and loads the saved values from ListValues.xml at start-up. Editing a
 * cell sends a "List n freq level" command through mainProgram.sendCommand and marks the panel
 * changed, and the grid is written back to the XML file when the panel is validated. Clicking a
 * row's Select button copies that row into the main form's CW frequency box and power-level box.
 * updateList refreshes the grid from regReader's arrays. unpackListData can mark the rows that
 * differ through their Tag, so that writeRegisters sends only those rows.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

/// <summary>
/// Setting Parent adds the label to that control's Controls collection. Left anchoring keeps the
/// auto-sized label at the left edge of its cell.
/// </summary>
internal class MyLabel : Label
{
    public MyLabel(string textParam, Control parentParam)
    {
        Parent = parentParam;
        Text = textParam;
        AutoSize = true;
        Anchor = AnchorStyles.Left;
    }
}
    /// <summary>
    /// This is a single-column table, so its controls stack vertically: the title label first, then
    /// the grid.
    /// </summary>
    internal class ListPanel : TableLayoutPanel
{
    const string strFilter = "Config files (*.xml)|*.xml|All files (*.*)|*.*";
    const string ListFileName = "ListValues.xml";

    /// <summary>
    /// Fixes the grid at 32 rows. updateList indexes regReader's arrays by this count, so those
    /// arrays must hold at least this many entries.
    /// </summary>
    public const int rowCount = 32;
    int selectedRow;

    public Label nameLabel = null;

    /// <summary>
    /// These defaults hold until a Select button is clicked; grid_CellClick then overwrites both.
    /// </summary>
    public decimal selectedFrequency = 2400.0000M;
    public decimal selectedRfLevel = 10;
    /// <summary>
    /// Set by any user edit and cleared after a save, so validating an unchanged panel does not
    /// rewrite the file.
    /// </summary>
    private bool valueChanged = false;


    DataGridView listGrid = null;
    XmlSerializer ListDataSerializer = null;
        
    public ListPanel()
    {
        ColumnCount = 1;
        Dock = DockStyle.Fill;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BorderStyle = BorderStyle.FixedSingle;
        Padding = new Padding(Font.Height); 
        Margin = new Padding(Font.Height); 
        BackColor = Color.Ivory;
        DoubleBuffered = true;

        // The file is opened before the grid exists but read only after all the default rows have
        // been added, because unpackListData overwrites existing rows and never creates them. A
        // missing or unreadable file is only recorded here, and the defaults stay.
        bool fileExists = true;
        StreamReader xmlFile = null;
        try {xmlFile = new StreamReader(ListFileName);}
        catch {fileExists = false;}

        nameLabel = new Label
        {
            Text = "Source", AutoSize = true, Width = 320,
            Anchor = AnchorStyles.Left|AnchorStyles.Right,
            TextAlign = ContentAlignment.MiddleCenter,
            BackColor = MainForm.labelColor, ForeColor = Color.White
        };
        Controls.Add(nameLabel);

        listGrid = new DataGridView();
        Controls.Add(listGrid);
       
        listGrid.Height = 500;
        listGrid.Name = "List";       
        listGrid.RowsDefaultCellStyle.BackColor = Color.Ivory;
        listGrid.AlternatingRowsDefaultCellStyle.BackColor = Color.AntiqueWhite;
        listGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
        listGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;       
        // Users cannot add or remove rows, so the count stays at rowCount, which every index-based
        // loop here relies on.
        listGrid.AllowUserToAddRows = false;
        listGrid.AllowUserToDeleteRows = false;

        DataGridViewTextBoxColumn gridColumn = new DataGridViewTextBoxColumn
        {
            HeaderText = "Freq", Name = "Freq", 
        };
        listGrid.Columns.Add(gridColumn);
        // A decimal ValueType makes non-numeric input raise DataError, which grid_DataError
        // handles.
        gridColumn.ValueType = typeof(decimal);
        gridColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

        
        gridColumn = new DataGridViewTextBoxColumn();
        listGrid.Columns.Add(gridColumn);
        gridColumn.HeaderText = "Actual";
        gridColumn.Name = "Actual";
        // Actual is display-only. Its values come from updateList, with empty strings until then.
        gridColumn.ReadOnly = true;
        gridColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        
        gridColumn = new DataGridViewTextBoxColumn();
        listGrid.Columns.Add(gridColumn);
        gridColumn.HeaderText = "RF Level";
        gridColumn.Name = "RF Level";
        gridColumn.ValueType = typeof(decimal);
        gridColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

        DataGridViewButtonColumn buttonColumn = new DataGridViewButtonColumn();
        listGrid.Columns.Add(buttonColumn);
        buttonColumn.HeaderText = "Select";
        buttonColumn.Name = "Select";
        buttonColumn.DefaultCellStyle.ForeColor = Color.Aquamarine;
        buttonColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        
        // Frequencies start at ListBase and rise by ListStep on each row. For example, with a base
        // of 100 and a step of 10, row 1 holds 100, row 2 holds 110 and row 32 holds 410. The
        // value i + 1 becomes the Select button's text, and a Tag of 0 marks the row as unchanged
        // for writeRegisters.
        decimal freq = RegReader.ListBase;
        for (int i = 0; i < rowCount; i++)
        {
            listGrid.Rows.Add(freq, "", RegReader.RfLevelDefault, i + 1);
            freq += RegReader.ListStep;
            listGrid.Rows[i].Tag = 0;
        }

        listGrid.Width = listGrid.PreferredSize.Width;
        listGrid.DataError += new DataGridViewDataErrorEventHandler(grid_DataError);
        listGrid.CellClick += new DataGridViewCellEventHandler(grid_CellClick);
        // The handlers are attached only after the default rows are filled in, so filling them
        // sends no commands.
        listGrid.CellValueChanged += new DataGridViewCellEventHandler(grid_CellValueChanged);


        if (fileExists)
        {
            if (ListDataSerializer == null)
                ListDataSerializer = new XmlSerializer(typeof(ListData));
            ListData pRead = (ListData)ListDataSerializer.Deserialize(xmlFile);
            // With tagOption false, every row is overwritten and no Tags are touched.
            unpackListData(pRead, false);
            xmlFile.Close();
        }
    } // public ListPanel()

    protected override void OnValidated(EventArgs e)
    {
        if (!valueChanged)
            return;
        // The save goes to the same file the constructor reads, so edits persist across runs.
        SaveListValues(ListFileName);
        valueChanged = false;
    }

    private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs args)
    {
        // Returns at once while another path holds suppressEvents, such as writeRegisters. Setting
        // the flag for the length of the send stops cell updates made while the reply is processed
        // from re-entering this handler.
        if (mainProgram.suppressEvents)
            return;
        bool suppressEventsSave = mainProgram.suppressEvents;
        mainProgram.suppressEvents = true;
        DataGridView grid = (DataGridView)sender;
        DataGridViewRow row = grid.Rows[args.RowIndex];
        decimal val1 = -1;
        decimal val2 = -1;

        valueChanged = true;
        // Both columns have a decimal ValueType, so committed values unbox as decimals. The
        // command uses 1-based row numbers: for example, setting the third row's level to 5 sends
        // "List 3 <freq> 5".
        val1 = (decimal)row.Cells[0].Value;
        val2 = (decimal)row.Cells[2].Value;

        string cmd = string.Format("List {0} {1} {2}", args.RowIndex + 1, val1, val2);
        // grid.Name is "List". It goes to sendCommand as the query word, which makes sendCommand
        // parse the reply or query the list afterwards.
        mainProgram.sendCommand(cmd, grid.Name);
        mainProgram.suppressEvents = suppressEventsSave;
    }

    private void grid_DataError(object sender, DataGridViewDataErrorEventArgs args)
    {
        // Suppress data error dialog
        DataGridView grid = (DataGridView)sender;
        DataGridViewRow errorRow = grid.Rows[args.RowIndex];
        DataGridViewColumn errorColumn = grid.Columns[args.ColumnIndex];

        // Clears any earlier message from the status line and from the row first. For a column
        // that is not decimal, handling stops there.
        string message = "";
        mainProgram.Status = message;
        errorRow.ErrorText = message;

        if (errorColumn.ValueType != typeof(decimal))
            return;

        DataGridViewCell errorCell = grid[args.ColumnIndex, args.RowIndex];
        message = "Entry must be a decimal number";
        mainProgram.Status = message;
        errorCell.ErrorText = message;


        // Setting ThrowException to false stops the grid from raising the error as an exception.
        args.ThrowException = false;
        args.Cancel = true; // Leave cell in edit mode
        return;

    } // grid_DataError()

    private void grid_CellClick(object obj, DataGridViewCellEventArgs args)
    {
        DataGridView grid = (DataGridView)obj;

        // The header cell of the Select column comes with row index -1.
        if (args.ColumnIndex != grid.Columns["Select"].Index || args.RowIndex < 0)
            return;

        // The row index is zero-based, while the button in that row shows index + 1.
        selectedRow = args.RowIndex;
        DataGridViewRow row = grid.Rows[selectedRow];
        DataGridViewCell cell = row.Cells["Freq"];
        selectedFrequency = (decimal)cell.Value;
        cell = row.Cells["RF Level"];
        selectedRfLevel = (decimal)cell.Value;
        // The chosen pair is pushed into the CW panel's frequency box and the power panel's RF
        // level box on the main form.
        mainProgram.mainForm.CW_panel.freqBox.Value = selectedFrequency;
        mainProgram.mainForm.powerPanel.RfLevelBox.Value = selectedRfLevel;
    } // void grid_CellClick

    public void updateList()
    {
        // remove event handlers to prevent feedback loops
        listGrid.CellValueChanged -= new DataGridViewCellEventHandler(grid_CellValueChanged);
        for (int row = 0; row < rowCount; row++)
        {
            DataGridViewRow grdRow = listGrid.Rows[row];
            // Grid row n takes regReader's entry n in each array; the Actual column shows
            // listFreqActual.
            grdRow.Cells[0].Value = mainProgram.regReader.listFreq[row];
            grdRow.Cells[1].Value = mainProgram.regReader.listFreqActual[row];
            grdRow.Cells[2].Value = mainProgram.regReader.listRfLevel[row];
        }
        listGrid.CellValueChanged += new DataGridViewCellEventHandler(grid_CellValueChanged);
    } // updateList()

    public void updateList(int rowNum, decimal actualFreq)
    {
        // rowNum is 1-based, as in the List commands, so row 1 updates grid row 0. Only the Actual
        // cell changes.
        listGrid.Rows[rowNum - 1].Cells[1].Value = actualFreq;
    } // updateList()

    /// <summary>
    /// Always returns 0. StreamWriter opened without append replaces the whole file with the
    /// current grid.
    /// </summary>
    int SaveListValues(string fileName)
    {
        if (ListDataSerializer == null)
            ListDataSerializer = new XmlSerializer(typeof(ListData));

        ListData listData = new ListData();
        packListData(listData);
        StreamWriter xmlFile = new StreamWriter(fileName);
        ListDataSerializer.Serialize(xmlFile, listData);
        xmlFile.Close();
        return 0;
    } // public int SaveListValues(string fileName)

    public void unpackListData(ListData listData, bool tagOption)
    {
        DataRow dataRow;
        DataGridViewRow gridRow = null;
        // The loop runs over the grid's rows, so listData.Rows needs at least that many entries.
        // With tagOption, only rows whose frequency or level differ are overwritten and tagged 1.
        // For example, if row 5 shows level 10 but the data holds 12, row 5 gets 12 and Tag 1, and
        // writeRegisters later sends it.
        for (int rows = listGrid.RowCount, i = 0; i < rows; i++)
        {
            dataRow = listData.Rows[i];
            gridRow = listGrid.Rows[i];
            if (tagOption)
            {
                if ((decimal)gridRow.Cells["Freq"].Value != dataRow.Freq
                    || (decimal)gridRow.Cells["RF Level"].Value != dataRow.RfLevel)
                {
                    gridRow.Tag = 1;
                    gridRow.Cells["Freq"].Value = dataRow.Freq;
                    gridRow.Cells["RF Level"].Value = dataRow.RfLevel;
                }
                else
                    gridRow.Tag = 0;                
            }
            else
            {
                gridRow.Cells["Freq"].Value = dataRow.Freq;
                gridRow.Cells["RF Level"].Value = dataRow.RfLevel;
            }
        }
    } //public void unpackListData(ListData listData, bool tagOption)

    /// <summary>
    /// Fills the existing listData.Rows entries and allocates none, so listData must already hold a
    /// row for each grid row.
    /// </summary>
    public void packListData(ListData listData)
    {
        DataGridViewRow gridRow;
        decimal freq;
        decimal rflevel;
        for (int i = 0; i < listGrid.RowCount; i++)
        {
            gridRow = listGrid.Rows[i];
            freq = (decimal)gridRow.Cells["Freq"].Value;
            rflevel = (decimal)gridRow.Cells["RF Level"].Value;
            listData.Rows[i].Freq = freq;
            listData.Rows[i].RfLevel = rflevel;
        }
    } // public void packListData(ListData listData)


    /// <summary>
    /// Sends a List command for each row tagged nonzero, resets its Tag to 0, and returns how many
    /// rows were sent. Keeping suppressEvents on stops grid updates caused by the replies from
    /// firing grid_CellValueChanged.
    /// </summary>
    public int writeRegisters()
    {
        bool suppressEventsSave = mainProgram.suppressEvents;
        DataGridViewRow gridRow = null;
        int wrote = 0;
        string cmd = "";
        mainProgram.suppressEvents = true;
        for (int i = 0; i < rowCount; i++)
        {
            gridRow = listGrid.Rows[i];
            if ((int)gridRow.Tag != 0)
            {
                int num = i + 1;
                cmd = string.Format("List {0} {1} {2}", num, gridRow.Cells["Freq"].Value, gridRow.Cells["RF Level"].Value);
                mainProgram.sendCommand(cmd, listGrid.Name);
                wrote++;
                gridRow.Tag = 0;
            }
        }
        mainProgram.suppressEvents = suppressEventsSave;
        return wrote;
    } // public void writeRegisters()

} // public class ListPanel() 
