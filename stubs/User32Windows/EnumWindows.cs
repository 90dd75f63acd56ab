// Stand-in for the user32 EnumWindows wrapper (window titles of running programs); there is no
// user32 here. It lists what it can: the main window titles of the running processes (none under Mono).
using System.Collections.Generic;
using System.Diagnostics;

namespace Tallatix.InternetUpdate.BL.General
{
    public class EnumWindowsItem
    {
        public EnumWindowsItem(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class EnumWindows
    {
        public List<EnumWindowsItem> Items { get; } = new List<EnumWindowsItem>();

        public void GetWindows()
        {
            Items.Clear();
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (!string.IsNullOrEmpty(process.MainWindowTitle))
                    {
                        Items.Add(new EnumWindowsItem(process.MainWindowTitle));
                    }
                }
                catch
                {
                    // Prozess beendet oder nicht lesbar
                }
            }
        }
    }
}
