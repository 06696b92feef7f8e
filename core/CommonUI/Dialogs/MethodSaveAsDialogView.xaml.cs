/*
 * Code-behind of the save-as dialog's view; App supplies its view model.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    public partial class MethodSaveAsDialogView : UserControl
    {
        public MethodSaveAsDialogView()
        {
            InitializeComponent();
        }
    }
}
