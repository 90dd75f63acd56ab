// Stand-in for System.Windows.Window of WPF's PresentationFramework, which Mono does not have.
// Only for running view models (part 007) under Mono that close the window they are given: it shows
// nothing and keeps the dialog result.
namespace System.Windows
{
    public class Window
    {
        public bool? DialogResult { get; set; }

        public void Close()
        {
        }
    }
}
