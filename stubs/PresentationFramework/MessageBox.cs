// Stand-in for System.Windows.MessageBox of WPF's PresentationFramework, which Mono does not have.
// Only for running view models (part 006) under Mono: it shows nothing, writes the text to stderr,
// keeps it in Shown and answers with Answer, the button a user would click (default: the first button).
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxImage { None = 0, Hand = 16, Stop = 16, Error = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static List<string> Shown { get; } = new List<string>();

        public static MessageBoxResult? Answer { get; set; }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine($"[MessageBox] {caption}: {messageBoxText}");
            Shown.Add(messageBoxText);
            return Answer ?? (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? MessageBoxResult.Yes : MessageBoxResult.OK);
        }
    }
}
