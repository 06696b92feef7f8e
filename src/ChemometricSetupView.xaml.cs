/*
 * Code-behind for a WPF view: it makes the view model the DataContext and drives filtering and
 * sorting of the method grid's default collection view. A combo box label is mapped to a property
 * path kept in sortingTerm, and UpdateSorting applies that path in the direction given by the view
 * model's SortDescending flag. Typing refreshes the view so the view model's filter runs again,
 * and a double-click opens editing only when policy allows it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Pegasus.Client.Modules.ChemometricMethod
{
    public partial class ChemometricSetupView
    {
        /// <summary>
        /// Sort property path; keeps its previous value when the selected label matches none of the
        /// switch cases.
        /// </summary>
        private string sortingTerm = "";

        public ChemometricSetupView(ChemometricSetupViewModel vm)
        {
            // Set before InitializeComponent so XAML bindings resolve against the view model from
            // the start.
            ViewModel = vm;

            InitializeComponent();
        }

        private ChemometricSetupViewModel ViewModel
        {
            get => DataContext as ChemometricSetupViewModel;
            set => DataContext = value;
        }

        private void MethodSource_OnFilter(object sender, FilterEventArgs e)
        {
            ViewModel?.Filter(sender, e);
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh re-runs MethodSource_OnFilter on every item, which applies the new text.
            CollectionViewSource.GetDefaultView(MethodDataGrid.ItemsSource).Refresh();
        }
  
        private void UpdateSorting()
        {
            // MethodDataGrid stays null until InitializeComponent assigns it, so no sort is
            // applied before then.
            if (MethodDataGrid != null)
            {
                var view = CollectionViewSource.GetDefaultView(MethodDataGrid.ItemsSource);
                // Cleared first so exactly one sort key is active.
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(sortingTerm, ViewModel.SortDescending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending));
                view.Refresh();
            }
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only sender is read, so a null e is fine.
            if (sender is ComboBox cb && cb.SelectedItem is string selected)
            {
                switch (selected)
                {
                    case "Name":
                        sortingTerm = "Method.MethodName";
                        break;
                    case "Date modified":
                        sortingTerm = "CreationDate";
                        break;
                    case "Author":
                        sortingTerm = "Author";
                        break;
                }
            }

            UpdateSorting();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                var contextMenu = button?.ContextMenu;
                if (contextMenu != null)
                {
                    contextMenu.PlacementTarget = button;
                    contextMenu.IsOpen = true;
                }
            }

            // Marks the click handled so it does not route to parent elements.
            e.Handled = true;
        }

        private void ChemometricSetup_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Applies the combo's current selection once the view loads.
            Selector_OnSelectionChanged(SortingComboBox, null);
        }

        private void SortDirectionButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SortDescending = !ViewModel.SortDescending;
            UpdateSorting();
        }

        private void MethodDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var allowCreate = Pegasus.Client.Core.Infrastructure.GlobalSettings.SecurityService.GetBooleanPolicyValue("options AllowMethodCreate");
            // Editing needs a non-empty method list, a selected method and the AllowMethodCreate
            // policy.
            if (ViewModel.LoadedChemometricMethods != null && ViewModel.LoadedChemometricMethods.Count != 0 && ViewModel.SelectedMethod != null && allowCreate)
            {
                ViewModel.EditMethodCommand.Execute();
            }
        }

    }
}
