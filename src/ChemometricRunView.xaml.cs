using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Interface;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;


using System.Windows.Controls;


namespace Pegasus.Client.Modules.ChemometricMethod
{
  /// <summary>
  /// Interface logic for ChemometricRunView.xaml
  /// </summary>
  public partial class ChemometricRunView : IMeasureView
  {
    public ChemometricRunView()
    {
      InitializeComponent();
    }


    private void ChemometricRunView_OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue is ChemometricRunViewModel viewModel)
      {
        viewModel.QuantComponentList.CollectionChanged += (s, args) => Dispatcher.Invoke(() => UpdateQuantColumns(viewModel));
        UpdateQuantColumns(viewModel);
      }
    }


    /// <summary>
    /// Keeps the sample name column and makes one column per component, showing the row's value
    /// at that component's position.
    /// </summary>
    private void UpdateQuantColumns(ChemometricRunViewModel viewModel)
    {
      while (this.PcDataGrid.Columns.Count > 1)
      {
        this.PcDataGrid.Columns.RemoveAt(1);
      }

      for (var i = 0; i < viewModel.QuantComponentList.Count; i++)
      {
        this.PcDataGrid.Columns.Add(new DataGridTextColumn
        {
          Header = viewModel.QuantComponentList[i],
          Binding = new System.Windows.Data.Binding($"QuantResultValues[{i}]")
        });
      }
    }


    private void PcDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.PcDataGrid.SelectedItem != null)
      {
        // Scrolls to the most recently added selection, which is the last entry in SelectedItems,
        // so extending a selection keeps the newest row visible.
        this.PcDataGrid.ScrollIntoView(this.PcDataGrid.SelectedItems[this.PcDataGrid.SelectedItems.Count - 1]);
      }
    }


    /// <summary>
    /// Adjust datagrid column width on every data change.
    /// Without this the first 'smaller' value column is sholed buy an empty newly added column
    /// Temporary fix to WPF Bug --http://stackoverflow.com/questions/2237855/wpf-datagridview-adding-image-column-inadvertently-expands-the-first-column/2237966#2237966
    /// </summary>
    private void DataGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      DataGrid dataGrid = sender as DataGrid;
      if (dataGrid != null)
      {
        foreach (var dataGridColumn in dataGrid.Columns)
        {
          // Setting width 0, forcing layout and then restoring Auto makes each column re-measure
          // its content instead of keeping a stretched width.
          dataGridColumn.Width = 0;
          dataGrid.UpdateLayout();
          dataGridColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
        }
      }
    }
  }
}
