/*
 * Code-behind of the overwrite dialog's view; App supplies its view model when registering it.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public partial class MethodOverwriteConfirmationDialogView : UserControl
    {
        public MethodOverwriteConfirmationDialogView()
        {
            InitializeComponent();
        }
    }
}
