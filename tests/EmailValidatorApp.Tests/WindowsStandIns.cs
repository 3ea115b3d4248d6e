using System.Collections.Generic;

// Stands in for the few WPF and Windows Forms members that the program's non-UI sources call, which
// do not exist on this platform. Each records what it was given, so that a test can read it.

namespace System.Windows
{
    public static class MessageBox
    {
        public static readonly List<string> Shown = new List<string>();

        public static void Show(string messageBoxText) => Shown.Add(messageBoxText);
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static void SetText(string text) => Text = text;
    }
}

namespace System.Windows.Forms
{
    public static class MessageBox
    {
        public static void Show(string text) => System.Windows.MessageBox.Shown.Add(text);
    }
}


// ExportService names this WPF namespace in a using line and uses nothing from it.
namespace System.Xaml
{
}
