using System.Windows;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// The client's message box, over WPF's.
    /// </summary>
    public static class MessageBoxWPF
    {
        public enum MessageBoxResultWPF
        {
            None = 0,
            OK = 1,
            Cancel = 2,
            Yes = 6,
            No = 7
        }

        /// <summary>
        /// Shows the text and returns the button pressed; an error shows the error icon, anything
        /// else the question icon.
        /// </summary>
        public static MessageBoxResultWPF Show(string text, string caption, MessageBoxButton button, bool isError)
        {
            return (MessageBoxResultWPF)MessageBox.Show(text, caption, button, isError ? MessageBoxImage.Error : MessageBoxImage.Question);
        }
    }
}
