/*
 * Opens a WPF message box with an information icon and an empty caption, showing TextToDisplay as
 * it is when the command runs.
 */
using System.Windows;
using Prism.Commands;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// Shows an information text in a dialog.
    /// </summary>
    public class DisplayInfoTextDialogViewModel
    {
        public DisplayInfoTextDialogViewModel()
        {
            DisplayInfoTextDialogCommand = new DelegateCommand(() => MessageBox.Show(TextToDisplay, "", MessageBoxButton.OK, MessageBoxImage.Information));
        }

        public string TextToDisplay { get; set; }

        public DelegateCommand DisplayInfoTextDialogCommand { get; }
    }
}
