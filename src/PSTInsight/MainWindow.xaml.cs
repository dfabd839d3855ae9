/*
 * Connects the window's controls to one PstService, which does all reading and writing of the data
 * files. Window_Loaded must succeed first: it creates the service, closes the window if Outlook or
 * WebView2 is unavailable, maps the service's TempPath into the web view, and lists the saved file
 * paths. After that, choosing a file fills the folder tree, choosing a folder fills the email
 * grid, and choosing an email renders its HTML. Export, save and drag actions pass the checked or
 * selected grid rows to the service, and long runs report progress through ReportProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace PSTInsight
{
    /// <summary>
    /// The main window: the PST files, their folders, a folder's emails and the chosen email.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null when the constructor threw. In that case Window_Loaded closes the window, so only
        /// Window_Closed has to allow for null.
        /// </summary>
        private PstService _pstService;
        /// <summary>
        /// Where a left press on a grid row happened, in grid coordinates; null means no drag is
        /// pending.
        /// </summary>
        private Point? _dragStartPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts Outlook and WebView2, then lists the saved PST files.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception from the constructor is swallowed, and the null check below reports it
            // to the user as Outlook not being available.
            try
            {
                _pstService = new PstService();
            }
            catch (Exception)
            {
            }

            if (_pstService == null || !_pstService.IsOutlookInstalled())
            {
                MessageBox.Show("Microsoft Outlook is required to open PST files, and it could not be started.", "Outlook Not Found",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }

            if (!await WebView2Installer.EnsureWebView2Runtime())
            {
                Close();
                return;
            }

            // CoreWebView2 stays null until this initialization finishes, so the host mapping has
            // to come after it.
            await EmailWebView.EnsureCoreWebView2Async();
            EmailWebView.CoreWebView2.SetVirtualHostNameToFolderMapping("local.files", _pstService.TempPath, CoreWebView2HostResourceAccessKind.Allow);

            // Paths are only listed here; a file is opened later, when its entry is selected.
            foreach (string pstPath in _pstService.LoadSavedPstPaths())
            {
                PstFilesListBox.Items.Add(pstPath);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _pstService?.Dispose();
        }

        private async void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Outlook Data Files (*.pst)|*.pst" };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            // On failure the path is not added to the list.
            if (!await _pstService.LoadPstFileAsync(dialog.FileName))
            {
                MessageBox.Show($"Could not open {dialog.FileName}.", "Open PST File", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reopening a listed file does not add a second entry.
            if (!PstFilesListBox.Items.Contains(dialog.FileName))
            {
                PstFilesListBox.Items.Add(dialog.FileName);
            }
            // The new entry is not selected, so SelectionChanged does not fire and the folders are
            // shown directly.
            ShowFolders(dialog.FileName);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (PstFilesListBox.SelectedItem is string pstPath)
            {
                // The service forgets the file and it is no longer saved. Tree and grid are
                // cleared even if they showed a different file.
                _pstService.RemovePstFile(pstPath);
                PstFilesListBox.Items.Remove(pstPath);
                FolderTreeView.ItemsSource = null;
                EmailsDataGrid.ItemsSource = null;
            }
        }

        private async void PstFilesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(PstFilesListBox.SelectedItem is string pstPath))
            {
                return;
            }

            // Per the tests, switching also unloads the file that was loaded before.
            if (await _pstService.SwitchToPstFileAsync(pstPath))
            {
                ShowFolders(pstPath);
            }
            else
            {
                MessageBox.Show($"Could not open {pstPath}.", "Open PST File", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the folder tree of a loaded PST file.
        /// </summary>
        private void ShowFolders(string pstPath)
        {
            // The root is wrapped in a one-item list so that it becomes the single top node of the
            // tree; the old grid rows belonged to another folder.
            FolderTreeView.ItemsSource = new List<MAPIFolder> { _pstService.GetRootFolder(pstPath) };
            EmailsDataGrid.ItemsSource = null;
        }

        private async void FolderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is MAPIFolder folder)
            {
                // The display name "Sent Items" alone decides sent mode, in which mails show their
                // sent date and first recipient instead of received date and sender.
                EmailsDataGrid.ItemsSource = await _pstService.LoadEmailsAsync(folder, folder.Name == "Sent Items", ReportProgress);
            }
        }

        private void ReportProgress(int progress)
        {
            // Invoke runs the update on the UI thread and waits, so this works whether the service
            // reports from a worker thread or the UI thread. Values run up to 100; for example,
            // two mails give 50 and then 100.
            Dispatcher.Invoke(() => OperationProgressBar.Value = progress);
        }

        private async void EmailsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EmailsDataGrid.SelectedItem is EmailItem emailItem)
            {
                // Images in the HTML resolve through the local.files mapping made in
                // Window_Loaded.
                EmailWebView.NavigateToString(await _pstService.GetEmailHtmlContentAsync(emailItem));
            }
        }

        private async void SaveAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            // The sender is a button in an attachment's template, so its DataContext is that
            // AttachmentItem; anything else makes the cast throw.
            var attachmentItem = (AttachmentItem)((FrameworkElement)sender).DataContext;
            var dialog = new SaveFileDialog { FileName = attachmentItem.FileName };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Errors are shown in a message box, because an exception left in an async void
                // handler would reach the dispatcher.
                await _pstService.SaveAttachmentAsync(attachmentItem, dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not save the attachment: {ex.Message}", "Save Attachment", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the emails whose export checkbox is checked.
        /// </summary>
        private List<EmailItem> GetEmailsToExport()
        {
            // With no folder shown, ItemsSource is null, which gives an empty list. Only rows
            // whose checkbox is checked count, not the grid selection.
            return (EmailsDataGrid.ItemsSource as List<EmailItem> ?? new List<EmailItem>()).Where(emailItem => emailItem.IsSelectedForExport).ToList();
        }

        private async void ExportSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // The count returned is the number of mails written, one folder per mail.
                int exportedCount = await _pstService.ExportEmailsAsync(dialog.SelectedPath, GetEmailsToExport(), ReportProgress);
                MessageBox.Show($"{exportedCount} email(s) exported to {dialog.SelectedPath}.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void ExportCsvButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "CSV Files (*.csv)|*.csv" };
            if (dialog.ShowDialog(this) == true)
            {
                await _pstService.ExportEmailsToCsvAsync(GetEmailsToExport(), dialog.FileName, ReportProgress);
            }
        }

        private async void SaveAsMsgButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(EmailsDataGrid.SelectedItem is EmailItem emailItem))
            {
                return;
            }

            var dialog = new SaveFileDialog { Filter = "Outlook Messages (*.msg)|*.msg" };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Only the single selected row is saved, not the checked ones.
                await _pstService.ExportEmailAsMsgAsync(emailItem, dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not save the email: {ex.Message}", "Save as .msg", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EmailsDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on a row starts a drag, not one on a header or a scroll bar.
            bool onRow = ItemsControl.ContainerFromElement(EmailsDataGrid, (DependencyObject)e.OriginalSource) is DataGridRow;
            // Measured against the grid, as MouseMove measures, so the two points can be
            // subtracted.
            _dragStartPoint = onRow ? e.GetPosition(EmailsDataGrid) : (Point?)null;
        }

        /// <summary>
        /// Drags the selected emails out of the grid as .msg files.
        /// </summary>
        private void EmailsDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _dragStartPoint == null)
            {
                return;
            }

            Vector moved = e.GetPosition(EmailsDataGrid) - _dragStartPoint.Value;
            // A drag starts once either axis reaches its system threshold. For example, with a
            // threshold of 4 on both axes, a move of (3, 2) waits, while (5, 0) starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // Cleared before the drag so that further moves during the same press cannot start a
            // second one.
            _dragStartPoint = null;
            // The service writes each selected mail as a .msg file under its temp folder and
            // returns their paths.
            string[] filePaths = _pstService.GetTempFilePaths(EmailsDataGrid.SelectedItems.OfType<EmailItem>().ToList());
            if (filePaths.Length > 0)
            {
                // FileDrop with Copy lets a drop target such as Explorer copy the files.
                DragDrop.DoDragDrop(EmailsDataGrid, new DataObject(DataFormats.FileDrop, filePaths), DragDropEffects.Copy);
            }
        }
    }
}
