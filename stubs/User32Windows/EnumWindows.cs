// Stand-in for the user32 EnumWindows wrapper (window titles of running programs); there is no
// user32 here. It lists what it can: the main window titles of the running processes, leaving out
// empty titles and the text "null" that Mono gives for a process without one (so none under Mono).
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
                    string title = process.MainWindowTitle;
                    if (!string.IsNullOrEmpty(title) && title != "null")
                    {
                        Items.Add(new EnumWindowsItem(title));
                    }
                }
                catch
                {
                    // process ended or not readable
                }
            }
        }
    }
}
