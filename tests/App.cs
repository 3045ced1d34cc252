using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program's own Main in a fresh working folder, with the simulated USB units named; the
/// test drives it through the window's menus and controls. Every run shares one UI thread: under Mono,
/// a new UI thread for each run made runs fail at random inside WinForms.
/// </summary>
sealed class App : IDisposable
{
    public static readonly string[] Replay = new[] { "DALL.txt", "List.txt", "Lock.txt", "STATUS.txt" }
        .Select(f => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)).ToArray();

    public readonly string Folder = Path.Combine(Path.GetTempPath(), "v5030-" + Guid.NewGuid().ToString("N"));
    static readonly System.Collections.Concurrent.BlockingCollection<Action> runs = new System.Collections.Concurrent.BlockingCollection<Action>();
    static readonly Thread thread = StartUiThread();
    readonly ManualResetEvent ended = new ManualResetEvent(false);

    static Thread StartUiThread()
    {
        Thread ui = new Thread(() => { foreach (Action run in runs.GetConsumingEnumerable()) run(); });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        return ui;
    }

    public App(string units, string[] args = null, string[] files = null, Action whileStarting = null)
    {
        Directory.CreateDirectory(Folder);
        foreach (string file in files ?? new string[0])
            File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        Directory.SetCurrentDirectory(Folder);
        Environment.SetEnvironmentVariable("V5030_SIM_UNITS", units);
        mainProgram.mainForm = null;
        mainProgram.logFile = null;
        mainProgram.suppressEvents = mainProgram.suppressDall = mainProgram.suppressTimer = false;
        mainProgram.useConsole = true;
        runs.Add(() => { try { mainProgram.Main(args ?? new string[0]); } finally { ended.Set(); } });
        if (whileStarting != null)
            whileStarting();
        Wait(() => mainProgram.mainForm != null && mainProgram.mainForm.IsHandleCreated && mainProgram.mainForm.Visible);
    }

    public static void Wait(Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++)
            Thread.Sleep(50);
        Assert.True(done(), "timed out");
    }

    public MainForm Form { get { return mainProgram.mainForm; } }

    public T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }

    public void Ui(Action a) { Form.Invoke(a); }

    static Form Open(string typeOrCaption)
    {
        // The UI thread may change the list while it is read here; the next try reads it again.
        try { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => (f.GetType().Name == typeOrCaption || f.Text == typeOrCaption) && f.Visible); }
        catch (InvalidOperationException) { return null; }
    }

    static readonly FieldInfo shown = typeof(Form).GetField("shown_raised", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Waits for a modal window of the type or caption named and acts on it on its own thread. Mono
    /// runs queued calls while it maps the window, and a close made then goes unseen until another
    /// message comes: the act waits until the window is shown.
    /// </summary>
    public static Form Modal(string typeOrCaption, Action<Form> act)
    {
        Form form = null;
        Wait(() => (form = Open(typeOrCaption)) != null && form.IsHandleCreated && (bool)shown.GetValue(form));
        form.Invoke(new Action(() => act(form)));
        return form;
    }

    /// <summary>Closes the message box that is showing and returns its caption.</summary>
    public static string CloseMessageBox()
    {
        return Modal("MessageBoxForm", f => f.Close()).Text;
    }

    public ToolStripMenuItem Item(string name, object tag = null)
    {
        return Ui(() => All(Form.menu.Items).First(i => (i.Name == name || i.Text == name) && (tag == null || tag.Equals(i.Tag))));
    }

    static System.Collections.Generic.IEnumerable<ToolStripMenuItem> All(ToolStripItemCollection items)
    {
        foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
        {
            yield return item;
            foreach (ToolStripMenuItem sub in All(item.DropDownItems))
                yield return sub;
        }
    }

    /// <summary>
    /// Clicks a menu item. Unless a modal window is expected, none may be left open.
    /// </summary>
    public void Click(string name, object tag = null, bool modal = false)
    {
        ToolStripMenuItem item = Item(name, tag);
        bool started = false;
        clicked = false;
        Form.BeginInvoke(new Action(() =>
        {
            started = true;
            try { Raise(item, "OnClick"); } catch (Exception e) { thrown = e; }
            clicked = true;
        }));
        Wait(() => started);
        if (!modal)
        {
            Finish();
            Assert.Null(Open("MessageBoxForm"));
        }
    }

    /// <summary>Chooses Synthesizer / Telnet and types the address into its box.</summary>
    public void Telnet(string address, Action whileAsked = null)
    {
        Click("Telnet", modal: true);
        Modal("Enter telnet Address", f =>
        {
            if (whileAsked != null)
                whileAsked();
            f.Controls.OfType<TextBox>().First().Text = address;
            f.AcceptButton.PerformClick();
        });
        Finish();
    }

    bool clicked;
    Exception thrown;

    /// <summary>Waits until the last click's handler has returned.</summary>
    public void Finish()
    {
        Wait(() => clicked);
        if (thrown != null)
            throw new Exception("clicking", thrown);
    }

    /// <summary>Raises a control's event the way user input raises it.</summary>
    public static void Raise(object target, string onEvent, EventArgs args = null)
    {
        args = args ?? EventArgs.Empty;
        target.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
            .Invoke(target, new object[] { args });
    }

    /// <summary>Presses a shortcut key in the window.</summary>
    public void Shortcut(Keys keys)
    {
        Ui(() =>
        {
            Message msg = Message.Create(Form.Handle, 0x100, (IntPtr)keys, IntPtr.Zero);   // WM_KEYDOWN
            typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Form, new object[] { msg, keys });
        });
    }

    /// <summary>Sends a line straight to the unit and returns its reply.</summary>
    public string Ask(string line)
    {
        return Ui(() => { mainProgram.sp.WritePort(line); return mainProgram.sp.commInput(); });
    }

    public bool LockTimerEnabled
    {
        get { return Ui(() => ((System.Windows.Forms.Timer)typeof(MainForm).GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form)).Enabled); }
    }

    public string LockText { get { return Ui(() => Form.lockLine.Items[1].Text); } }

    public DataGridView Grid { get { return Ui(() => Form.listPanel.Controls.OfType<DataGridView>().First()); } }

    public void Exit()
    {
        Click("Exit");
        Assert.True(ended.WaitOne(20000), "Main did not return");
    }

    public void Dispose()
    {
        // The test's own failure, if any, is the one to report; a window that hangs is left behind.
        Thread exit = new Thread(() => { try { if (!ended.WaitOne(0)) Exit(); } catch (Exception) { } }) { IsBackground = true };
        exit.Start();
        exit.Join(30000);
        Directory.SetCurrentDirectory(Path.GetTempPath());
    }
}
