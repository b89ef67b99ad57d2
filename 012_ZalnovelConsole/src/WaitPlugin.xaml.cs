namespace Zalnovel.Console {
/// <summary>
/// Shown while a long operation runs: a title and its details, no buttons.
/// </summary>
public partial class WaitPlugin {
    public WaitPlugin() {
        InitializeComponent();
    }

    public string Title {
        get { return lTitle.Text; }
        set { lTitle.Text = value; }
    }

    public string Details {
        get { return lDetails.Text; }
        set { lDetails.Text = value; }
    }
}
}
