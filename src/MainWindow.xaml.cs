/*
 * Sets language-dependent column headers on the window's data grids and removes checked rows from
 * the configuration's collections. Header text comes from the view model's string indexer and is
 * reapplied whenever the view model reports that its indexer or selected language changed. Each
 * remove handler commits pending grid edits, records where the checked rows sit, removes them,
 * then shifts the index fields that other rows hold into that collection: slaves point into serial
 * ports and network slaves, and mappings point into slaves. Last, it clears the matching
 * select-all flag and calls RefreshDerivedOptions.
 */
using Pn2MbConfigurator.Models;
using Pn2MbConfigurator.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Pn2MbConfigurator;

public partial class MainWindow : Window
{
    /// <summary>
    /// Null whenever DataContext is not a MainViewModel, so every method that uses it returns early
    /// in that case.
    /// </summary>
    private MainViewModel? ViewModel => DataContext as MainViewModel;

    public MainWindow()
    {
        InitializeComponent();

        var viewModel = new MainViewModel();
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        DataContext = viewModel;

        // The handler only runs on later changes, so this first pass sets the headers for the
        // starting language.
        UpdateColumnHeaders();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Item[] is the name reported when an indexer changes, and the indexer is what supplies
        // the ViewModel["key"] header strings; either notice rebuilds every header.
        if (e.PropertyName == "Item[]" || e.PropertyName == nameof(MainViewModel.SelectedLanguage))
        {
            UpdateColumnHeaders();
        }
    }

    private void UpdateColumnHeaders()
    {
        if (ViewModel == null) return;

        // Discovered Gateways
        SetHeader(DiscoveredGatewaysGrid, 0, ViewModel["id"]);
        SetHeader(DiscoveredGatewaysGrid, 1, ViewModel["address"]);
        SetHeader(DiscoveredGatewaysGrid, 2, "MAC"); // Common
        SetHeader(DiscoveredGatewaysGrid, 3, ViewModel["station_name"]);
        SetHeader(DiscoveredGatewaysGrid, 4, ViewModel["model"]);

        // PROFINET IO Ports
        SetHeader(ProfinetPortsGrid, 0, ViewModel["dhcp"]);
        SetHeader(ProfinetPortsGrid, 1, ViewModel["ip"]);
        SetHeader(ProfinetPortsGrid, 2, ViewModel["mask"]);
        SetHeader(ProfinetPortsGrid, 3, ViewModel["gateway"]);

        // Serial Ports
        SetHeader(SerialPortsGrid, 1, ViewModel["id"]);
        SetHeader(SerialPortsGrid, 2, ViewModel["dev"]);
        SetHeader(SerialPortsGrid, 3, ViewModel["baud"]);
        SetHeader(SerialPortsGrid, 4, ViewModel["data"]);
        SetHeader(SerialPortsGrid, 5, ViewModel["parity"]);
        SetHeader(SerialPortsGrid, 6, ViewModel["stop"]);
        SetHeader(SerialPortsGrid, 7, ViewModel["timeout"]);

        // TCP Slaves
        SetHeader(TcpSlavesGrid, 1, ViewModel["id"]);
        SetHeader(TcpSlavesGrid, 2, ViewModel["ip"]);
        SetHeader(TcpSlavesGrid, 3, ViewModel["port"]);
        SetHeader(TcpSlavesGrid, 4, ViewModel["timeout"]);
        SetHeader(TcpSlavesGrid, 5, ViewModel["reconnect"]);

        // Modbus Slaves
        SetHeader(SlavesGrid, 1, ViewModel["id"]);
        SetHeader(SlavesGrid, 2, ViewModel["type"]);
        SetHeader(SlavesGrid, 3, ViewModel["addr"]);
        SetHeader(SlavesGrid, 4, ViewModel["cycle"]);
        SetHeader(SlavesGrid, 5, ViewModel["serial_index"]);
        SetHeader(SlavesGrid, 6, ViewModel["tcp_index"]);

        // Mappings
        SetHeader(MappingsGrid, 1, ViewModel["id"]);
        SetHeader(MappingsGrid, 2, ViewModel["pn_offset"]);
        SetHeader(MappingsGrid, 3, ViewModel["pn_len"]);
        SetHeader(MappingsGrid, 4, ViewModel["dir"]);
        SetHeader(MappingsGrid, 5, ViewModel["slave_index"]);
        SetHeader(MappingsGrid, 6, ViewModel["mb_addr"]);
        SetHeader(MappingsGrid, 7, ViewModel["mb_count"]);
        SetHeader(MappingsGrid, 8, ViewModel["func"]);
        SetHeader(MappingsGrid, 9, ViewModel["dtype"]);
        SetHeader(MappingsGrid, 10, ViewModel["scale"]);
    }

    private static void SetHeader(DataGrid grid, int index, string header)
    {
        // An index outside the grid's columns is skipped without error, leaving that column's
        // header unchanged.
        if (index >= 0 && index < grid.Columns.Count)
        {
            grid.Columns[index].Header = header;
        }
    }

    private static void CommitGrid(DataGrid grid)
    {
        // The cell edit is committed before the row edit so a value still in an editing cell
        // reaches the bound item, and IsSelected and the index fields read afterwards are current.
        grid.CommitEdit(DataGridEditingUnit.Cell, true);
        grid.CommitEdit(DataGridEditingUnit.Row, true);
    }

    private static void RemoveSelected<T>(ObservableCollection<T> items, Func<T, bool> isSelected)
    {
        // ToList takes a snapshot of the matches first, because removing from the collection while
        // enumerating it would throw.
        foreach (var item in items.Where(isSelected).ToList())
        {
            items.Remove(item);
        }
    }

    /// <summary>
    /// Returns positions in ascending order as they stand before removal, so callers must call this
    /// before RemoveSelected.
    /// </summary>
    private static List<int> SelectedIndexes<T>(ObservableCollection<T> items, Func<T, bool> isSelected)
    {
        var indexes = new List<int>();
        for (var i = 0; i < items.Count; i++)
        {
            if (isSelected(items[i]))
            {
                indexes.Add(i);
            }
        }

        return indexes;
    }

    /// <summary>
    /// Each removed index below oldIndex shifts it down by one. Example: five items, removed {1,
    /// 3}, three remain. Old 4 becomes 2 and old 2 becomes 1. Old 3, itself removed, becomes 2, the
    /// survivor that followed it, and old 1 becomes 1. The result is clamped to
    /// 0..remainingCount-1, so removing the last of three items sends old 2 to 1. An empty
    /// collection or a negative index gives 0.
    /// </summary>
    private static int RemapIndex(int oldIndex, IReadOnlyCollection<int> removedIndexes, int remainingCount)
    {
        if (remainingCount <= 0)
        {
            return 0;
        }

        if (oldIndex < 0)
        {
            return 0;
        }

        var shift = removedIndexes.Count(index => index < oldIndex);
        var newIndex = oldIndex - shift;

        if (newIndex < 0)
        {
            newIndex = 0;
        }

        if (newIndex >= remainingCount)
        {
            newIndex = remainingCount - 1;
        }

        return newIndex;
    }

    private void RowSelectionCheckBox_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox checkBox) return;
        // Writes the checkbox state straight into the row's model object; rows of any other type
        // are ignored.
        var isChecked = checkBox.IsChecked == true;

        switch (checkBox.DataContext)
        {
            case SerialPortConfig serialPort:
                serialPort.IsSelected = isChecked;
                break;
            case TcpSlaveConfig tcpSlave:
                tcpSlave.IsSelected = isChecked;
                break;
            case SlaveConfig slave:
                slave.IsSelected = isChecked;
                break;
            case MappingEntry mapping:
                mapping.IsSelected = isChecked;
                break;
        }
    }

    private void RemoveSerialPorts_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        // The slaves grid is committed too, so a serial index still being edited there is in the
        // model before it is remapped.
        CommitGrid(SerialPortsGrid);
        CommitGrid(SlavesGrid);

        var removedIndexes = SelectedIndexes(ViewModel.Config.SerialPorts, item => item.IsSelected);
        RemoveSelected(ViewModel.Config.SerialPorts, item => item.IsSelected);

        // Slave references are only shifted when something was removed, and each SerialIndex is
        // remapped against the new port count.
        if (removedIndexes.Count > 0)
        {
            var remainingCount = ViewModel.Config.SerialPorts.Count;
            foreach (var slave in ViewModel.Config.Slaves)
            {
                slave.SerialIndex = RemapIndex(slave.SerialIndex, removedIndexes, remainingCount);
            }
        }

        // Reset after removal; RefreshDerivedOptions is called last so it sees the final
        // collections and the remapped indexes.
        ViewModel.SelectAllSerialPorts = false;
        ViewModel.RefreshDerivedOptions();
    }

    private void RemoveTcpSlaves_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        CommitGrid(TcpSlavesGrid);
        CommitGrid(SlavesGrid);

        // Same sequence as for serial ports, applied to each slave's TcpIndex.
        var removedIndexes = SelectedIndexes(ViewModel.Config.TcpSlaves, item => item.IsSelected);
        RemoveSelected(ViewModel.Config.TcpSlaves, item => item.IsSelected);

        if (removedIndexes.Count > 0)
        {
            var remainingCount = ViewModel.Config.TcpSlaves.Count;
            foreach (var slave in ViewModel.Config.Slaves)
            {
                slave.TcpIndex = RemapIndex(slave.TcpIndex, removedIndexes, remainingCount);
            }
        }

        ViewModel.SelectAllTcpSlaves = false;
        ViewModel.RefreshDerivedOptions();
    }

    private void RemoveSlaves_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        CommitGrid(SlavesGrid);
        CommitGrid(MappingsGrid);

        // Removing slaves shifts each mapping's SlaveIndex, so the mappings grid is committed
        // first.
        var removedIndexes = SelectedIndexes(ViewModel.Config.Slaves, item => item.IsSelected);
        RemoveSelected(ViewModel.Config.Slaves, item => item.IsSelected);

        if (removedIndexes.Count > 0)
        {
            var remainingCount = ViewModel.Config.Slaves.Count;
            foreach (var mapping in ViewModel.Config.Mapping)
            {
                mapping.SlaveIndex = RemapIndex(mapping.SlaveIndex, removedIndexes, remainingCount);
            }
        }

        ViewModel.SelectAllSlaves = false;
        ViewModel.RefreshDerivedOptions();
    }

    private void RemoveMappings_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        CommitGrid(MappingsGrid);
        // No other collection holds mapping positions, so nothing is remapped and
        // RefreshDerivedOptions is not called.
        RemoveSelected(ViewModel.Config.Mapping, item => item.IsSelected);
        ViewModel.SelectAllMappings = false;
    }
}
