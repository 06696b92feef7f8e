/*
 * Code-behind for a chemometric method editor that passes edits from the quantification component
 * table and a wavelength text box to the view model held in DataContext. Each handler returns
 * early when DataContext is not a ChemometricEditorViewModel. Table edits are written to the
 * component at the table's selected index, and only when that index lies within QuantComponents.
 * Afterwards the handlers either ask the view model to revalidate or set its wavelength validity
 * flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Pegasus.Client.Modules.ChemometricMethod
{
    public partial class ChemometricEditorView : UserControl
    {
        public ChemometricEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared click handler. A checkbox click toggles the selected component's LC display flag,
        /// with at most five components flagged, and then revalidates; a button click opens that
        /// button's context menu.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ChemometricEditorViewModel;
            if (vm == null)
            {
                return;
            }

            if (sender is CheckBox checkBox)
            {
                if (QuantComponentTable.SelectedIndex >= 0 && QuantComponentTable.SelectedIndex < vm.QuantComponents.Count)
                {
                    // A check is accepted only while fewer than five components are flagged; with
                    // five already flagged, a sixth check is undone by unchecking the box, and the
                    // model is left as it was.
                    if (checkBox.IsChecked.HasValue &&
                        checkBox.IsChecked.Value &&
                        vm.QuantComponents.Where(ex => ex.SelectedForLcDisplay).Select(ex => ex.SelectedForLcDisplay).Count() < 5)
                    {
                        vm.QuantComponents[QuantComponentTable.SelectedIndex].SelectedForLcDisplay = true;
                    }
                    else if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                    {
                        checkBox.IsChecked = false;
                    }
                    else
                    {
                        vm.QuantComponents[QuantComponentTable.SelectedIndex].SelectedForLcDisplay = false;
                    }
                }

                // Revalidation runs even when no row is selected or the selected index is out of
                // range.
                vm.ValidateChemoMethod(false);
            }

            if (sender is Button btn)
            {
                if (btn.ContextMenu is { } contextMenu)
                {
                    // Setting PlacementTarget anchors the menu to the clicked button; marking the
                    // event handled stops the click from being routed further.
                    contextMenu.PlacementTarget = btn;
                    contextMenu.IsOpen = true;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Although named for cell edit ending, this takes a text-changed event. Text that parses
        /// as an integer becomes the selected component's DecimalPoints; text that does not parse
        /// leaves the value unchanged but still triggers validation.
        /// </summary>
        private void QuantComponentTable_OnCellEditEnding(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            var vm = DataContext as ChemometricEditorViewModel;
            if (vm == null)
            {
                return;
            }

            if (sender is TextBox textBox)
            {
                if (int.TryParse(textBox.Text, out var newDecimalPoints))
                {
                    if (QuantComponentTable.SelectedIndex >= 0 && QuantComponentTable.SelectedIndex < vm.QuantComponents.Count)
                    {
                        vm.QuantComponents[QuantComponentTable.SelectedIndex].DecimalPoints = newDecimalPoints;
                    }
                }

                vm.ValidateChemoMethod(false);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is not ChemometricEditorViewModel viewModel)
            {
                return;
            }

            var textBox = (TextBox)sender;
            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            var outsideOfWavelengthRange = false;
            // The range check applies only when an existing method is being edited or a quant file
            // path is set, and only if both wavelength bounds are positive.
            if (viewModel.EditingExistingMethod ||
                !string.IsNullOrWhiteSpace(viewModel._methodInfo.QuantFileFullPath))
            {
                if (viewModel._methodInfo.MeasurementStartWavelength > 0
                    && viewModel._methodInfo.MeasurementEndWavelength > 0)
                {
                    // Text that does not parse leaves newWavelength at 0, which is below any
                    // positive start wavelength and so counts as out of range.
                    _ = int.TryParse(textBox.Text, out var newWavelength);
                    if (newWavelength < viewModel._methodInfo.MeasurementStartWavelength ||
                        newWavelength > viewModel._methodInfo.MeasurementEndWavelength)
                    {
                        outsideOfWavelengthRange = true;
                    }
                }
            }

            // The wavelength is valid only with no binding error and an in-range value; for
            // example, with bounds 1000 to 2500 the text "900" gives false.
            viewModel.IsAnalyticalWavelengthValid = !bindingExpression.HasError && !outsideOfWavelengthRange;
        }
    }
}
