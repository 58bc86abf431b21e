namespace KeyShield;

partial class ProcessManagerForm
{
    private ListBox _runningList = null!;
    private ListBox _blockedList = null!;
    private Button _addBtn = null!;
    private Button _removeBtn = null!;
    private Button _refreshBtn = null!;
    private Button _saveBtn = null!;
    private Label _runningLabel = null!;
    private Label _blockedLabel = null!;

    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(800, 450);
        Text = "ProcessManagerForm";
    }
}
