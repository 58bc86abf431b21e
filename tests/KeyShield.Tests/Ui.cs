/*
 * Drives the forms as a user would from inside the test process: pumps the message loop, answers
 * modal dialogs as they open, finds controls and private fields, and feeds hook events to Form1.
 * Every test starts from empty settings and an empty lock log.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using KeyShield;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KeyShield.Tests;

public abstract class UiTest : IDisposable
{
    private readonly List<Form1> _programs = [];

    protected UiTest()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\KeyShield", false);
        LockLogger.Clear();
    }

    /// <summary>Starts the program as Program.Main does, less the message loop the tests pump.</summary>
    protected Form1 Start()
    {
        var program = new Form1();
        _programs.Add(program);
        return program;
    }

    /// <summary>Leaves through the menu's last item, Exit.</summary>
    protected static void Exit(Form1 program)
    {
        program.TrayMenu.Items[program.TrayMenu.Items.Count - 1].PerformClick();
        Pump(50);
    }

    public void Dispose()
    {
        foreach (var program in _programs.Where(p => !p.IsDisposed && p.KeyboardHook != IntPtr.Zero)) Exit(program);
    }

    protected static ToolStripMenuItem MenuItem(Form1 program, string text)
        => program.TrayMenu.Items.OfType<ToolStripMenuItem>()
            .SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripMenuItem>()))
            .First(i => i.Text == text);

    public static void Pump(int milliseconds)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        do { Application.DoEvents(); Thread.Sleep(10); } while (DateTime.UtcNow < end);
    }

    /// <summary>
    /// Runs action, and each step on the next modal dialog that opens meanwhile. Steps run from
    /// the message queue, so a step may itself open a dialog for the next step. Dialogs still open
    /// after 20 s are closed, so a step that fails ends the test instead of hanging it.
    /// </summary>
    public static void WithDialogs(Action action, params Action<Form>[] steps)
    {
        var handled = new HashSet<Form>();
        int next = 0;
        var deadline = DateTime.UtcNow.AddSeconds(20);
        using var timer = new Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            if (DateTime.UtcNow > deadline)
            {
                foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) open.Close();
                return;
            }
            var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !handled.Contains(f));
            if (dialog == null || next >= steps.Length) return;
            handled.Add(dialog);
            var step = steps[next++];
            dialog.BeginInvoke(new Action(() => step(dialog)));
        };
        timer.Start();
        action();
        timer.Stop();
        Assert.Equal(steps.Length, next);
    }

    public static IEnumerable<T> All<T>(Control root) where T : Control
        => root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : []).Concat(All<T>(c)));

    public static Button ButtonOf(Control root, string text) => All<Button>(root).First(b => b.Text == text);

    public static T Field<T>(object owner, string name)
        => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>Types into the overlay's password box and presses its unlock button.</summary>
    protected static void TypePassword(LockOverlayForm overlay, string password)
    {
        All<TextBox>(overlay).Single().Text = password;
        All<Button>(overlay).Single().PerformClick();
        Pump(20);
    }

    protected static IntPtr Key(Form1 program, Keys key, int message = Form1.WM_KEYDOWN, uint flags = 0)
        => Hook(new Form1.KBDLLHOOKSTRUCT { vkCode = (uint)key, flags = flags }, info => program.KeyboardHookProc(0, (IntPtr)message, info));

    protected static IntPtr Mouse(Form1 program, int message, System.Drawing.Point at)
        => Hook(new Form1.MSLLHOOKSTRUCT { pt = at }, info => program.MouseHookProc(0, (IntPtr)message, info));

    private static IntPtr Hook<T>(T data, Func<IntPtr, IntPtr> proc)
    {
        var info = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        try
        {
            Marshal.StructureToPtr(data, info, false);
            return proc(info);
        }
        finally { Marshal.FreeHGlobal(info); }
    }
}
