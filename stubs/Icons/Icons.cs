// Stand-in for the suite's icon library Common.Icons: blank placeholder icons; Icons.xaml holds the "HelpIcon" style.
using System.Windows.Controls;

namespace Common.Icons
{
    public class SaveExitIcon : Control
    {
    }

    public class SaveIcon : Control
    {
    }

    public class SaveToFileIcon : Control
    {
    }

    public class FolderOpenIcon : Control
    {
    }

    public class PrintIcon : Control
    {
    }

    public class JournalIcon : Control
    {
    }

    public class SettingsIcon : Control
    {
    }

    public class GarbageCanIcon : Control
    {
    }

    public class EditIcon : Control
    {
    }

    public class EditIconLight : Control
    {
    }

    public class ControlsIcon : Control
    {
    }

    public class Eye : Control
    {
    }
}
