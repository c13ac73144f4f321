/*
 * Attached properties that let XAML choose which DataGrid columns are shown and in what order, and
 * collapse the Expanders inside a grid. Setting SelectedColumns hides every column that has a
 * header, then shows the listed ones again. It places them either by the saved DataGridHeader
 * positions kept in the grid's Tag or one after another from a starting index. That starting index
 * sits in one static field shared by all grids, so StartingColumnIndexNumber must be set before
 * SelectedColumns to take effect, and the last value set on any grid is used for every later
 * ordering pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.ViewModel;

namespace Cyrenex.SPMigrator.WPF.App.Behaviors
{
    public class DatagridHideColumnsBehavior
    {
        /// <summary>
        /// The callback runs only when a different list instance is assigned, so changing the
        /// contents of the same list does not reorder the grid.
        /// </summary>
        public static readonly DependencyProperty SelectedColumnsProperty = DependencyProperty.RegisterAttached("SelectedColumns", typeof(IList<string>), typeof(DatagridHideColumnsBehavior), new UIPropertyMetadata(null, OnSelectedColumnsChanged));
    
        public static readonly DependencyProperty ReportNameProperty = DependencyProperty.RegisterAttached("ReportName", typeof(String), typeof(DatagridHideColumnsBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The default of 1 matches the starting value of indexNumber, because WPF does not run the
        /// change callback for a default value.
        /// </summary>
        public static readonly DependencyProperty StartingColumnIndexNumberProperty = DependencyProperty.RegisterAttached("StartingColumnIndexNumber", typeof(int), typeof(DatagridHideColumnsBehavior), new UIPropertyMetadata(1, OnColumnIndexNumberChanged));

        /// <summary>
        /// Static, so one value serves every grid that uses this behavior; each SelectedColumns
        /// pass reads it when it starts.
        /// </summary>
        private static int indexNumber = 1;

        /// <summary>
        /// Because the default is true, assigning true first raises no change and collapses
        /// nothing; assigning false, or true after false, runs OnExpanedChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.RegisterAttached("IsExpanded", typeof(bool), typeof(DatagridHideColumnsBehavior), new UIPropertyMetadata(true, OnExpanedChanged));

        public static void SetIsExpanded(DependencyObject target, bool value)
        {
            target.SetValue(IsExpandedProperty, value);
        }
        //To collapse all expanders within the grid
        private static void OnExpanedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The new value is a bool, so this check always passes and any change, to true or
                // to false, collapses the expanders.
                if (e.NewValue != null)
                {
                    var newValue = e.NewValue as IList<String>;
                    var target = d as DataGrid;
                    // The app's own VisualTreeHelper collects only elements whose type is exactly
                    // Expander, anywhere below the grid; when d is not a DataGrid it returns null
                    // and the loop's exception ends in the empty catch.
                    var allChildExpanders = VisualTreeHelper.GetVisualChildren<Expander>(target);
                    foreach (var expander in allChildExpanders)
                    {
                        expander.IsExpanded = false;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        //To keep the index number increasing for each columns
        private static void OnColumnIndexNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The value is always an int here, so the parse succeeds; the fallback covers a failed
            // parse, which would otherwise leave 0 in the field.
            if (!int.TryParse(e.NewValue.ToString(), out indexNumber))
            {
                indexNumber = 1;
            }
        }

        public static void SetStartingColumnIndexNumber(DependencyObject target, int value)
        {
            target.SetValue(StartingColumnIndexNumberProperty, value);
        }

        public static void SetSelectedColumns(DependencyObject target, IList<string> value)
        {
            target.SetValue(SelectedColumnsProperty, value);
        }

        public static void SetReportName(DependencyObject target, string value)
        {
            target.SetValue(ReportNameProperty, value);
        }

        //To order the columns based on user selected column and its order
        private static void OnSelectedColumnsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    var selectedColumns = e.NewValue as IList<String>;
                    var grid = target as DataGrid;
                    // Columns without a header are never hidden by this pass.
                    foreach (var s in grid.Columns.Where(s => s.Header != null))
                    {
                        s.Visibility = Visibility.Collapsed;
                    }
                    // Running position for columns placed in sequence, starting from the shared
                    // indexNumber, which is 1 unless set.
                    int displayIndex = indexNumber;
                    // When the Tag holds saved header settings, each selected name that matches a
                    // column header through EqualInvariant goes to its saved ColumnIndex if a
                    // setting with that name exists.
                    if (grid.Tag != null && grid.Tag is IList<DataGridHeader>)
                    {
                        List<DataGridHeader> headers = grid.Tag as List<DataGridHeader>;
                        foreach (var item in selectedColumns)
                        {
                            var column = grid.Columns.FirstOrDefault(s => s.Header != null && item.EqualInvariant(s.Header.ToString()));
                            if (column != null)
                            {
                                var setting = headers.FirstOrDefault(s => s.Name.EqualInvariant(column.Header.ToString()));
                                if (setting != null)
                                {
                                    column.DisplayIndex = setting.ColumnIndex;
                                }
                                else
                                {
                                    // Columns with no saved setting are placed after the saved
                                    // ones. Example: indexNumber 1 and five saved headers put the
                                    // first such column at 6 and the next at 7. A DisplayIndex at
                                    // or above the grid's column count makes WPF throw, which ends
                                    // in the catch below.
                                    if (displayIndex < headers.Count)
                                        displayIndex = headers.Count + 1;
                                    column.DisplayIndex = displayIndex;
                                    displayIndex++;
                                }
                                column.Visibility = Visibility.Visible;         
                            }
                        }
                    }
                    else
                    {
                        // Without saved settings the listed columns take consecutive display slots
                        // in list order. Example: indexNumber 1 and the list Title, Size put Title
                        // at 1 and Size at 2; a name with no matching column uses no slot.
                        foreach (var item in selectedColumns)
                        {
                            var column = grid.Columns.FirstOrDefault(s => s.Header != null && item.EqualInvariant(s.Header.ToString()));
                            if (column != null)
                            {
                                column.DisplayIndex = displayIndex;
                                column.Visibility = Visibility.Visible;
                                displayIndex = displayIndex + 1;
                            }
                        }
                        // Afterwards the first and third columns in collection order go back to
                        // display positions 0 and 2, shifting the others; a grid with no columns
                        // throws here and ends in the catch.
                        grid.Columns[0].DisplayIndex = 0;
                        if (grid.Columns.Count > 2)
                            grid.Columns[2].DisplayIndex = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                // Listed columns are shown again, so a failed ordering pass leaves them visible.
                var failedGrid = target as DataGrid;
                var selected = e.NewValue as IList<String>;
                if (failedGrid != null && selected != null)
                {
                    // Null names in the list are skipped in this recovery match.
                    foreach (var s in failedGrid.Columns.Where(s => s.Header != null && selected.Any(item => item != null && item.EqualInvariant(s.Header.ToString()))))
                    {
                        s.Visibility = Visibility.Visible;
                    }
                }
            }
        }
    }
}
