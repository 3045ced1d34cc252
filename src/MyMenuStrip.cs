/*
 * Builds the menu bar: File, Synthesizer, View, the panel items and Help. The click handlers do no
 * work of their own; they pass the clicked item on as sender through FileMenuEvent,
 * SynthMenuEvent, MenuFontChange or MenuPanelChange. Subscribers tell items apart by Name, and the
 * Select entries also by Tag. Panel items are top-level entries, and the active one is shown green
 * on white. The device list under Select is read from mainProgram.sp once, in the constructor, so
 * that object must exist before this strip is built.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

class MyMenuStrip : MenuStrip {
	private const string strFilter = "Config files (*.VR1)|*.VR1|All files (*.*)|*.*";
	
	public event EventHandler FileMenuEvent;
	public event EventHandler SynthMenuEvent;
	public event EventHandler MenuFontChange;
	public event EventHandler MenuPanelChange;

	/// <summary>
	/// The panel item now highlighted. It starts as Main and is only ever replaced by a clicked
	/// item, so PanelMenuOnClick can reset it without a null check.
	/// </summary>
	private ToolStripMenuItem activePanelMenu = null;
	/// <summary>
	/// Captured from Main before it is recoloured, and used to restore whichever item loses the
	/// highlight.
	/// </summary>
	private Color defaultMenuBackColor;
	private Color defaultMenuForeColor;
	
	public MyMenuStrip()
	{
		// Items that don't fit the window's width (Help, with wider system fonts) wrap to a
		// second row instead of going out of reach.
		LayoutStyle = ToolStripLayoutStyle.Flow;

		ToolStripMenuItem menu, subMenu;
		menu = new ToolStripMenuItem("&File"); Items.Add(menu);
		subMenu = new ToolStripMenuItem("&Load Config...");
		menu.DropDownItems.Add(subMenu);
		// Subscribers switch on this Name, since all four File items share fileMenuOnClick.
		subMenu.Name = "LoadConfig";
		subMenu.Click += new EventHandler(fileMenuOnClick);

		subMenu = new ToolStripMenuItem("&Save Config...");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "SaveConfig";
		subMenu.Click += new EventHandler(fileMenuOnClick);

		subMenu = new ToolStripMenuItem("To&ggle LogFile");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "Log";
		subMenu.Click += new EventHandler(fileMenuOnClick);

		subMenu = new ToolStripMenuItem("E&xit");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "Exit";
		subMenu.Click += new EventHandler(fileMenuOnClick);

		menu = new ToolStripMenuItem("&Synthesizer"); Items.Add(menu);

		subMenu = new ToolStripMenuItem("&Read Registers");
		// Shortcuts are set before their items are added: Mono registers a shortcut only then.
		subMenu.ShortcutKeys = Keys.Control | Keys.R;
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "ReadRegs";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("&Write Registers");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "WriteRegs";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("Reset");
		menu.DropDownItems.Add(subMenu);
		// These Names are handed to SynthMenuEvent subscribers as they stand.
		subMenu.Name = "RST";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("&Save to Flash");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "SAVE";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("Recall from &Flash");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "RCL";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("Cleanse");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "CLE";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("&Telnet");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "Telnet";
		subMenu.Click += new EventHandler(synthMenuOnClick);

		subMenu = new ToolStripMenuItem("Se&lect...");
		menu.DropDownItems.Add(subMenu);
		// One entry per device, devCount in all, taken from serialNumArray. All of them share the
		// Name "Select", so the serial number in Tag is what tells them apart. With no devices the
		// Select submenu stays empty.
		for (int i = 0; i < mainProgram.sp.devCount; i++)
		{
			string s = mainProgram.sp.serialNumArray[i];
			ToolStripMenuItem subsubMenu = new ToolStripMenuItem(s);
			subMenu.DropDownItems.Add(subsubMenu);
			subsubMenu.Name = "Select";
			subsubMenu.Tag = mainProgram.sp.serialNumArray[i];
			subsubMenu.Click += new EventHandler(synthMenuOnClick);
		}

		menu = new ToolStripMenuItem("&View"); Items.Add(menu);

		subMenu = new ToolStripMenuItem("&Small Font");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "Small";
		subMenu.Click += new System.EventHandler(viewMenuOnClick);

		subMenu = new ToolStripMenuItem("&Large Font");
		menu.DropDownItems.Add(subMenu);
		subMenu.Name = "Large";
		subMenu.Click += new System.EventHandler(viewMenuOnClick);

		menu = new ToolStripMenuItem("&Main"); Items.Add(menu);
		// Subscribers receive "CW" for this item, not its caption.
		menu.Name = "CW";
		menu.Click += new EventHandler(PanelMenuOnClick);

		// Main starts as the active panel, highlighted before the other panel items exist.
		activePanelMenu = menu;
		defaultMenuBackColor = menu.BackColor;
		defaultMenuForeColor = menu.ForeColor;
		menu.BackColor = Color.Green;
		menu.ForeColor = Color.White;

		menu = new ToolStripMenuItem("S&weep") ; Items.Add(menu);
		menu.Name = "Sweep";
		menu.Click += new EventHandler(PanelMenuOnClick);

		menu = new ToolStripMenuItem("&List") ; Items.Add(menu);
		menu.Name = "List";
		menu.Click += new EventHandler(PanelMenuOnClick);

		menu = new ToolStripMenuItem("&Conversational") ; Items.Add(menu);
		menu.Name = "Conv";
		menu.Click += new EventHandler(PanelMenuOnClick);

		menu = new ToolStripMenuItem("Mode");
		menu.ShortcutKeys = Keys.Control | Keys.M;
		Items.Add(menu);
		menu.Name = "Mode";
		// Mode, Power and Reference are hidden from the bar but get shortcut keys. As with Read
		// Registers, the shortcut is set before Items.Add. A triggered click still runs through
		// PanelMenuOnClick, which highlights the item.
		menu.Visible = false;
		menu.Click += new EventHandler(PanelMenuOnClick);

		menu = new ToolStripMenuItem("&Power");
		menu.ShortcutKeys = Keys.Control | Keys.P;
		Items.Add(menu);
		menu.Name = "Power";
		menu.Visible = false;
		menu.Click += new EventHandler(PanelMenuOnClick);

		menu = new ToolStripMenuItem("Refere&nce");
		menu.ShortcutKeys = Keys.Control | Keys.N;
		Items.Add(menu);
		menu.Name = "Reference";
		menu.Visible = false;
		menu.Click += new EventHandler(PanelMenuOnClick);

		menu = new ToolStripMenuItem("&Help"); Items.Add(menu);

		subMenu = new ToolStripMenuItem("&View Help");
		menu.DropDownItems.Add(subMenu);
		subMenu.Click += new System.EventHandler(Help_Click);

		subMenu = new ToolStripMenuItem("&About");
		menu.DropDownItems.Add(subMenu);
		subMenu.Click += new System.EventHandler(HelpAbout_Click);
	}
	private void fileMenuOnClick(object sender, EventArgs args)
	{
		if (FileMenuEvent != null)
			FileMenuEvent(sender, args);
	}
	private void synthMenuOnClick(object sender, EventArgs args)
	{
		if (SynthMenuEvent != null)
			SynthMenuEvent(sender, args);
	}
	private void viewMenuOnClick(object sender, EventArgs args)
	{
		if (MenuFontChange != null)
			MenuFontChange(sender, args);
	}

	private void PanelMenuOnClick(object sender, EventArgs args)
	{
		ToolStripMenuItem sendMenu = (ToolStripMenuItem)sender;
		// The old item is restored before the new one is coloured. Clicking the active item again
		// resets it and then recolours it, so it stays green.
		activePanelMenu.BackColor = defaultMenuBackColor;
		activePanelMenu.ForeColor = defaultMenuForeColor;
		activePanelMenu = sendMenu;
		sendMenu.BackColor = Color.Green;
		sendMenu.ForeColor = Color.White;

		// The event is raised after the highlight moves, so subscribers see the new active item.
		if (MenuPanelChange != null)
			MenuPanelChange(sender, args);
	}
	private void Help_Click(object sender, EventArgs e)
	{
		// The file name is given without a directory.
		System.Windows.Forms.Help.ShowHelp(this, @"V5015CM.chm");
	}
	private void HelpAbout_Click(object sender, EventArgs e)
	{
		// The using block disposes the dialog once the modal ShowDialog returns.
		using (AboutDialog aboutDialog = new AboutDialog())
			aboutDialog.ShowDialog();
	}
}
