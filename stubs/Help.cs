// Stand-in for the suite's help viewer: opens a help file with the program the system has for it.
using System.Diagnostics;
using System.IO;

namespace Help
{
    public static class HelpManager
    {
        public static void ShowHelp(string helpFile)
        {
            if (File.Exists(helpFile))
            {
                Process.Start(new ProcessStartInfo(helpFile) { UseShellExecute = true });
            }
        }
    }
}
