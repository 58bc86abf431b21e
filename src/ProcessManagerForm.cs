/*
 * Dialog that edits a private copy of a list of blocked process names, shown beside a snapshot of
 * the processes now running. The constructor copies the caller's names, builds the controls, then
 * fills both list boxes. The add and remove handlers change the copy and the right-hand box
 * together, so the two stay in step. Refresh re-reads the running processes and rebuilds the
 * blocked box from the copy, so edits not yet saved survive it. Save copies the list into
 * ResultProcesses, and the button's DialogResult closes the dialog with OK.
 */
namespace KeyShield;

/// <summary>
/// Form for managing the blocked process list.
/// </summary>
public partial class ProcessManagerForm : Form
{
    /// <summary>
    /// The updated list of blocked processes, filled when the list is saved; otherwise empty.
    /// </summary>
    public List<string> ResultProcesses { get; private set; } = [];

    /// <summary>
    /// Working copy that the add and remove handlers edit; the caller's sequence is never changed,
    /// and results leave only through ResultProcesses.
    /// </summary>
    private readonly List<string> _blockedProcesses;

    public ProcessManagerForm(IEnumerable<string> currentBlocked)
    {
        // Copied before any control exists because LoadRunningProcesses, called at the end of the
        // constructor, reads it to fill the blocked box.
        _blockedProcesses = new List<string>(currentBlocked);

        // The order matters: InitUI overwrites the designer's title and size, and
        // LoadRunningProcesses needs the list boxes that InitUI creates.
        InitializeComponent();
        InitUI();
        LoadRunningProcesses();
    }

    // ─── UI ──────────────────────────────────────────────────────────────

    private void InitUI()
    {
        Text = Strings.ProcessMgr_Title;
        Size = new Size(570, 420);
        BackColor = Color.FromArgb(28, 28, 28);
        ForeColor = Color.White;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;

        _runningLabel = new Label
        {
            Text = Strings.ProcessMgr_RunningLabel,
            Location = new Point(12, 10),
            Size = new Size(220, 20),
            ForeColor = Color.FromArgb(180, 180, 180)
        };

        _blockedLabel = new Label
        {
            Text = Strings.ProcessMgr_BlockedLabel,
            Location = new Point(340, 10),
            Size = new Size(200, 20),
            ForeColor = Color.FromArgb(100, 180, 255)
        };

        _runningList = new ListBox
        {
            Location = new Point(12, 32),
            Size = new Size(220, 340),
            BackColor = Color.FromArgb(45, 45, 45),
            ForeColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle,
            Sorted = true
        };

        _blockedList = new ListBox
        {
            Location = new Point(340, 32),
            Size = new Size(200, 340),
            BackColor = Color.FromArgb(45, 45, 45),
            ForeColor = Color.FromArgb(100, 220, 100),
            BorderStyle = BorderStyle.FixedSingle,
            Sorted = true
        };

        _addBtn = new Button
        {
            Text = Strings.ProcessMgr_AddBtn,
            Location = new Point(244, 100),
            Size = new Size(84, 32),
            BackColor = Color.FromArgb(0, 120, 215),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand
        };
        _addBtn.FlatAppearance.BorderSize = 0;
        _addBtn.Click += AddBtn_Click;

        _removeBtn = new Button
        {
            Text = Strings.ProcessMgr_RemoveBtn,
            Location = new Point(244, 144),
            Size = new Size(84, 32),
            BackColor = Color.FromArgb(180, 50, 50),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand
        };
        _removeBtn.FlatAppearance.BorderSize = 0;
        _removeBtn.Click += RemoveBtn_Click;

        _refreshBtn = new Button
        {
            Text = Strings.ProcessMgr_RefreshBtn,
            Location = new Point(244, 200),
            Size = new Size(84, 28),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand
        };
        _refreshBtn.FlatAppearance.BorderSize = 0;
        // Refresh reloads both boxes, but the blocked box is rebuilt from _blockedProcesses, so
        // nothing added or removed is lost.
        _refreshBtn.Click += (_, _) => LoadRunningProcesses();

        // Setting DialogResult makes a click close the dialog with OK after the Click handler has
        // filled ResultProcesses.
        _saveBtn = new Button
        {
            Text = Strings.ProcessMgr_SaveBtn,
            Location = new Point(244, 330),
            Size = new Size(84, 32),
            BackColor = Color.FromArgb(0, 150, 80),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            DialogResult = DialogResult.OK
        };
        _saveBtn.FlatAppearance.BorderSize = 0;
        _saveBtn.Click += SaveBtn_Click;

        Controls.AddRange([_runningLabel, _blockedLabel, _runningList, _blockedList,
                           _addBtn, _removeBtn, _refreshBtn, _saveBtn]);

        // Double-click events
        _runningList.DoubleClick += AddBtn_Click;
        // Double-clicking an entry does the same as selecting it and pressing the matching button,
        // because both events go to the same handlers.
        _blockedList.DoubleClick += RemoveBtn_Click;
    }

    // ─── Process List ─────────────────────────────────────────────────────

    /// <summary>
    /// Fills the running list with distinct process names and refreshes the blocked list.
    /// Processes whose name cannot be read are skipped.
    /// </summary>
    private void LoadRunningProcesses()
    {
        _runningList.Items.Clear();

        // Names are deduplicated ignoring case, so several instances of one executable give a
        // single entry.
        var procs = System.Diagnostics.Process.GetProcesses()
            .Select(p =>
            {
                // Reading ProcessName can throw for a process that exits between enumeration and
                // the read; such entries become null and the Where below drops them.
                try { return p.ProcessName; }
                catch { return null; }
            })
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n)
            .ToList();

        // The null-forgiving operator is needed because the compiler cannot see that the filter
        // above removed the nulls.
        foreach (var name in procs)
            _runningList.Items.Add(name!);

        // The blocked box is cleared and refilled from the working copy, so after every load it
        // mirrors _blockedProcesses exactly.
        _blockedList.Items.Clear();
        foreach (var p in _blockedProcesses)
            _blockedList.Items.Add(p);
    }

    // ─── Event Handlers ─────────────────────────────────────────────────

    private void AddBtn_Click(object? sender, EventArgs e)
    {
        var selectedStr = _runningList.SelectedItem as string;
        // The duplicate test ignores case, so with "Notepad" already blocked, selecting "notepad"
        // adds nothing; with no selection the cast gives null and nothing happens.
        if (selectedStr != null && !_blockedProcesses.Contains(selectedStr, StringComparer.OrdinalIgnoreCase))
        {
            _blockedProcesses.Add(selectedStr);
            _blockedList.Items.Add(selectedStr);
        }
    }

    private void RemoveBtn_Click(object? sender, EventArgs e)
    {
        if (_blockedList.SelectedItem is string selected)
        {
            // Every entry equal to the selection ignoring case leaves the working copy, while the
            // box loses only the selected item.
            _blockedProcesses.RemoveAll(n => string.Equals(n, selected, StringComparison.OrdinalIgnoreCase));
            _blockedList.Items.Remove(selected);
        }
    }

    private void SaveBtn_Click(object? sender, EventArgs e)
    {
        // A new list is built, so ResultProcesses does not share storage with the working copy.
        ResultProcesses = [.. _blockedProcesses];
    }
}
