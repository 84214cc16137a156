/*
 * Shows the caller's list of file conflicts in a grid and lets the user settle each one. Keeping
 * mine deletes the file at TheirsFileName, and keeping theirs replaces FullFileName with it.
 * Because the list is passed by reference, every successful resolution removes the item from the
 * caller's list too, and the grid is then rebound. A failure is traced and reported, and the item
 * stays listed. Hyperlinks in the grid open a file through the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// Interaction logic for ResolveConflicts.xaml
    /// </summary>
    public partial class ResolveConflicts : Window
    {
        private const string CAT = "ResolveConflicts";

        #region Fields

        List<ConflictsDataItem> _conflicts;

        #endregion
        
        #region Constructor
        public ResolveConflicts(List<ConflictsDataItem> conflicts)
        {
            InitializeComponent();
            _conflicts = conflicts;
            conflictGrid.ItemsSource = _conflicts;
        }
        #endregion
        
        #region Private Methods
        private void RefreshGrid()
        {
            // List<T> raises no change notifications, so the grid is detached and then reattached
            // to make it re-read the list after a removal.
            conflictGrid.ItemsSource = null;
            conflictGrid.ItemsSource = _conflicts;
        }
        #endregion
        
        #region Event Handlers

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(null, Utilities.OnlineHelpURL);
        }
        private void btnMine_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.ResolveConflicts_KeepMineMessage, Properties.Resources.ResolveConflicts_Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==  MessageBoxResult.Yes)
            {
                try
                {
                    Button btn = sender as Button;
                    // The button's CommandParameter must carry its row's ConflictsDataItem. If it
                    // does not, the cast throws and the catch handles it.
                    ConflictsDataItem item = (ConflictsDataItem)btn.CommandParameter;
                    // The item is removed only after the delete succeeds, so a failed delete
                    // leaves the conflict listed.
                    File.Delete(item.TheirsFileName);
                    _conflicts.Remove(item);
                    RefreshGrid();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex, CAT);
                    MessageBox.Show(Properties.Resources.ResolveConflicts_CouldNotResolve);
                }
            }
        }

        private void btnTheirs_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.ResolveConflicts_KeepTheirsMessage, Properties.Resources.ResolveConflicts_Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==  MessageBoxResult.Yes)
            {
                try
                {
                    Button btn = sender as Button;
                    ConflictsDataItem item = (ConflictsDataItem)btn.CommandParameter;
                    // File.Move throws when the destination already exists, so the local copy is
                    // deleted first. The item is removed only after both steps succeed.
                    File.Delete(item.FullFileName);
                    File.Move(item.TheirsFileName, item.FullFileName);
                    _conflicts.Remove(item);
                    RefreshGrid();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex, CAT);
                    MessageBox.Show(Properties.Resources.ResolveConflicts_CouldNotResolve);
                }

            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Declared outside the try so the error message can name the file. It stays empty if
            // the failure happens before the parameter is read.
            string fileName = string.Empty;
            try
            {
                Hyperlink linkFile = (Hyperlink)e.OriginalSource;
                fileName = (string)linkFile.CommandParameter;
                System.Diagnostics.Process.Start(fileName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, CAT);
                MessageBox.Show(string.Format(Properties.Resources.ResolveConflicts_CouldNotFindFile, fileName), Properties.Resources.ResolveConflicts_Title);
            }
            
        }
        #endregion
    }
}
