using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using HtmlAgilityPack;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace PSTInsight
{
     /// <summary>
    /// Provides services for interacting with PST (Outlook Personal Folders) files.
    /// Handles loading, parsing, and exporting email content from PST files using Outlook Interop.
    /// </summary>
    public class PstService : IDisposable
    {
        /// <summary>
        /// A thread-safe dictionary mapping PST file paths to their corresponding Outlook Store objects.
        /// </summary>
        private readonly ConcurrentDictionary<string, Store> _stores;

        /// <summary>
        /// The Outlook application instance used for accessing PST files.
        /// </summary>
        private Application _outlookApp;

        /// <summary>
        /// The Outlook namespace object for accessing MAPI folders.
        /// </summary>
        private NameSpace _outlookNamespace;

        /// <summary>
        /// Initializes a new instance of the <see cref="PstService"/> class.
        /// Sets up the Outlook application and namespace, and prepares the temporary directory.
        /// </summary>
        public PstService()
        {
            // A concurrent dictionary, because LoadPstFileAsync reads and writes it from
            // thread-pool tasks.
            _stores = new ConcurrentDictionary<string, Store>();
            // TempPath sits under the user's Documents folder (SpecialFolder.Personal).
            // CleanupTempFiles deletes this whole directory on Reset and Dispose, so nothing else
            // should be kept there.
            TempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PSTInsight_Temp");
            // Runs before InitializeOutlook, so a failure to create the directory throws before
            // any Outlook object exists that would need releasing.
            EnsureTempDirectoryExists();
            InitializeOutlook();
        }

        /// <summary>
        /// Initializes the Outlook application and namespace objects.
        /// </summary>
        private void InitializeOutlook()
        {
            try
            {
                // Creating the Application throws if Outlook cannot be started. The bare throw
                // below passes the exception to the constructor's caller with its stack trace
                // intact.
                _outlookApp = new Application();
                _outlookNamespace = _outlookApp.GetNamespace("MAPI"); //Enumerate All MAPI folders, which may include PST files, email accounts, and more
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Releases COM objects used by the service.
        /// </summary>
        private void ReleaseComObjects()
        {
            // The namespace is released before the application it came from. Each field is nulled
            // so that a second call skips it.
            if (_outlookNamespace != null)
            {
                Marshal.ReleaseComObject(_outlookNamespace);
                _outlookNamespace = null;
            }

            if (_outlookApp != null)
            {
                Marshal.ReleaseComObject(_outlookApp);
                _outlookApp = null;
            }

            // When Reset calls this, it has already cleared _stores, so only the namespace and
            // application are released here.
            foreach (var store in _stores.Values)
            {
                Marshal.ReleaseComObject(store);
            }
            _stores.Clear();

            // Collecting and then waiting for finalizers frees runtime callable wrappers that are
            // still held by unreachable objects, such as folders and items never passed to
            // ReleaseComObject. This lets Outlook drop its references.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Releases all resources used by the <see cref="PstService"/>.
        /// </summary>
        public void Dispose()
        {
            // Each PST is detached from the Outlook profile before it is released, so it does not
            // stay listed in Outlook afterwards. Failures are ignored so the remaining stores and
            // the cleanup below still run.
            foreach (var store in _stores.Values)
            {
                try
                {
                    _outlookNamespace.RemoveStore(store.GetRootFolder());
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Released in finally, so the store is released even when RemoveStore throws.
                    Marshal.ReleaseComObject(store);
                }
            }

            _stores.Clear();

            // The namespace is released only after the stores, because RemoveStore above needs it.
            if (_outlookNamespace != null)
            {
                Marshal.ReleaseComObject(_outlookNamespace);
                _outlookNamespace = null;
            }

            if (_outlookApp != null)
            {
                Marshal.ReleaseComObject(_outlookApp);
                _outlookApp = null;
            }

            // Clean up temporary files
            CleanupTempFiles();

            // Force garbage collection
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Cleans up temporary files created during PST operations.
        /// </summary>
        private void CleanupTempFiles()
        {
            try
            {
                if (Directory.Exists(TempPath))
                {
                    // A recursive delete removes every file saved for the HTML preview. Errors,
                    // such as a file that is still locked, are ignored and the directory is left
                    // in place.
                    Directory.Delete(TempPath, true);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asynchronously loads a PST file and adds it to the Outlook namespace.
        /// </summary>
        /// <param name="pstPath">The file path to the PST file.</param>
        /// <returns>A task that represents the asynchronous operation. The task result is true if the file is successfully loaded; otherwise, false.</returns>
        public async Task<bool> LoadPstFileAsync(string pstPath)
        {
            // Check if the PST is already loaded
            if (_stores.ContainsKey(pstPath))
            {
                // Fast path: a path that is already a key counts as loaded without calling
                // Outlook. Keys compare ordinally, so the same file under a differently cased path
                // is treated as new.
                return true;
            }

            return await Task.Run(() =>
            {
                try
                {
                    // Check if the file exists
                    if (!File.Exists(pstPath))
                    {
                        // Returning before AddStore matters here, because AddStore would otherwise
                        // create a new PST at this path.
                        return false;
                    }

                    // Check again if the PST has been loaded in the meantime
                    if (_stores.ContainsKey(pstPath))
                    {
                        // Checked again inside the task, because another load of the same path may
                        // have finished while this one was waiting to run.
                        return true;
                    }

                    // Try to open the file with FileShare.ReadWrite to allow concurrent access
                    using (var fileStream = File.Open(pstPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The file is accessible, proceed with adding it to Outlook
                    }

                    // Add the Outlook data file (PST) to Outlook's namespace using the specified file path
                    _outlookNamespace.AddStore(pstPath);

                    // Find the correct Store based on the PST path
                    var targetStore = _outlookNamespace.Stores
                        .Cast<Store>()
                        .LastOrDefault(s => s.FilePath == pstPath);

                    // Null means no store reported exactly this path (the == comparison is
                    // ordinal), and the load counts as failed.
                    if (targetStore != null)
                    {
                        // Added to _stores before SavePstPaths, which writes out the _stores keys.
                        _stores[pstPath] = targetStore;
                        SavePstPaths(); // Save the updated list of PST paths
                        return true;
                    }

                    return false;
                }
                catch (Exception)
                {
                    // Any failure returns false instead of throwing, whether the file is locked
                    // against reading or AddStore fails.
                    return false;
                }
            });
        }

        /// <summary>
        /// Removes a PST file from the Outlook namespace.
        /// </summary>
        /// <param name="pstPath">The file path to the PST file to remove.</param>
        public void RemovePstFile(string pstPath)
        {
            // A path that is not loaded does nothing, and the saved path list is left unchanged
            // too.
            if (_stores.TryGetValue(pstPath, out Store store))
            {
                try
                {
                    // Failure here is ignored, so in finally the store is still released, removed
                    // from _stores and dropped from the saved list.
                    _outlookNamespace.RemoveStore(store.GetRootFolder());
                }
                catch (Exception)
                {
                }
                finally
                {
                    Marshal.ReleaseComObject(store);
                    _stores.TryRemove(pstPath, out _);
                    RemoveSavedPstPath(pstPath);
                }
            }
        }

        /// <summary>
        /// Switches to a previously loaded PST file.
        /// </summary>
        /// <param name="pstPath">The file path to the PST file to switch to.</param>
        public async Task<bool> SwitchToPstFileAsync(string pstPath)
        {
            // Reset unloads every PST and recreates the Outlook objects before the one requested
            // path is loaded, so afterwards only that PST is tracked. The saved path list is not
            // touched. Errors from Reset, including Outlook failing to start, give false.
            try
            {
                // Reload the PST file
                Reset();
                return await LoadPstFileAsync(pstPath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Resets the PST service, removing all loaded PST files.
        /// </summary>
        public void Reset()
        {
            // Each store is detached and released. A COMException from RemoveStore is swallowed,
            // but other exceptions reach the caller after finally has released the store.
            foreach (var store in _stores.Values)
            {
                try
                {
                    if (_outlookNamespace != null && store != null)
                    {
                        _outlookNamespace.RemoveStore(store.GetRootFolder());
                    }
                }
                catch (COMException)
                {
                    //Do nothing
                }
                finally
                {
                    if (store != null)
                    {
                        Marshal.ReleaseComObject(store);
                    }
                }
            }
            // The order matters. _stores is cleared first so ReleaseComObjects does not release
            // the stores a second time. Outlook is then recreated so later loads have a namespace.
            // The temp directory is deleted last, and GetEmailHtmlContentAsync recreates it when
            // needed.
            _stores.Clear();
            ReleaseComObjects();
            InitializeOutlook();
            CleanupTempFiles();
        }

        /// <summary>
        /// Asynchronously loads email items from the specified MAPI folder.
        /// </summary>
        /// <param name="folder">The MAPI folder to load emails from.</param>
        /// <param name="isSentItemsFolder">Indicates whether the folder is the Sent Items folder.</param>
        /// <param name="progressCallback">Callback method to report loading progress.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of EmailItem objects representing the emails in the folder.</returns>
        public async Task<List<EmailItem>> LoadEmailsAsync(MAPIFolder folder, bool isSentItemsFolder, Action<int> progressCallback)
        {
            return await Task.Run(() =>
            {
                List<EmailItem> emailItems = new List<EmailItem>();
                // Count is read once, before the loop. When it is 0 the loop never runs, so the
                // division below never sees zero.
                int totalEmails = folder.Items.Count;
                int processedEmails = 0;
                foreach (var item in folder.Items)
                {
                    try
                    {
                        // Items that are not a MailItem are skipped, but they still count toward
                        // progress.
                        if (item is MailItem email)
                        {
                            emailItems.Add(new EmailItem(email, isSentItemsFolder));
                        }
                    }
                    catch (COMException) { }
                    finally
                    {
                        // EmailItem.Email points to this same wrapper, so it cannot be used once
                        // released here. Later work reopens the item through EntryID and StoreID.
                        if (item is MailItem mailItem)
                        {
                            Marshal.ReleaseComObject(mailItem);
                        }
                    }

                    processedEmails++;
                    // Percent done, rounded down: item 3 of 8 gives 37.
                    int progress = (int)((double)processedEmails / totalEmails * 100);
                    // Called on the pool thread, so a callback that touches the UI has to dispatch
                    // to the UI thread itself.
                    progressCallback(progress);
                }
                return emailItems;
            });
        }

        /// <summary>
        /// Asynchronously retrieves the HTML content of an email, including embedded images.
        /// </summary>
        /// <param name="emailItem">The EmailItem object representing the email.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the HTML content of the email as a string.</returns>
        public async Task<string> GetEmailHtmlContentAsync(EmailItem emailItem)
        {
            return await Task.Run(() =>
            {
                // This call creates its own Application and namespace instead of using the shared
                // ones, and releases all three objects in finally.
                Application outlookApp = null;
                NameSpace outlookNamespace = null;
                MailItem email = null;

                try
                {
                    // Create a new Outlook instance for this operation
                    outlookApp = new Application();
                    outlookNamespace = outlookApp.GetNamespace("MAPI");

                    // Get the MailItem using the store-aware method
                    email = outlookNamespace.GetItemFromID(emailItem.EntryID, emailItem.StoreID) as MailItem;

                    // Null covers both a lookup that finds nothing and an item that is not a
                    // MailItem. Either way the viewer gets an error page rather than an exception.
                    if (email == null)
                    {
                        return "<html><body><p>Error: Unable to retrieve email content.</p></body></html>";
                    }

                    string htmlContent = email.HTMLBody;

                    if (string.IsNullOrEmpty(htmlContent))
                    {
                        return "<html><body><p>Error: Email content is empty.</p></body></html>";
                    }

                    var doc = new HtmlDocument();
                    doc.LoadHtml(htmlContent);

                    foreach (Attachment attachment in email.Attachments)
                    {
                        try
                        {
                            // Only attachments that have a content ID can be referenced from the
                            // body as cid: sources, so the rest are skipped.
                            string contentId = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F") as string;
                            if (!string.IsNullOrEmpty(contentId))
                            {
                                // GetFileName drops any directory part from the attachment name.
                                // An empty result is skipped.
                                string attachmentFileName = Path.GetFileName(attachment.FileName);
                                if (string.IsNullOrEmpty(attachmentFileName))
                                {
                                    continue;
                                }

                                string attachmentPath = Path.Combine(TempPath, attachmentFileName);
                                // The combined full path must lie directly in TempPath, which
                                // rejects names such as "..".
                                if (!IsInsideTempPath(attachmentPath))
                                {
                                    continue;
                                }

                                // Recreated here because Reset and Dispose delete the whole temp
                                // directory.
                                EnsureTempDirectoryExists();
                                attachment.SaveAsFile(attachmentPath);

                                // Matches img elements whose src is exactly "cid:" followed by the
                                // content ID.
                                var imgNodes = doc.DocumentNode.SelectNodes($"//img[@src='cid:{contentId}']");
                                if (imgNodes != null)
                                {
                                    foreach (var node in imgNodes)
                                    {
                                        // The new URL ends in the saved file name; that name is
                                        // the only link between the page and the file in TempPath.
                                        node.SetAttributeValue("src", $"https://local.files/{attachmentFileName}");
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Serialised after every rewrite, so the output contains all the replaced
                    // sources.
                    htmlContent = doc.DocumentNode.OuterHtml;

                    // Wrap the content in a div with responsive styles
                    string wrappedContent = $@"
                    <!DOCTYPE html>
                    <html>
                    <head>
                        <meta charset='utf-8'>
                        <meta http-equiv='X-UA-Compatible' content='IE=edge'>
                        <style>
                            body {{ 
                                font-family: Arial, sans-serif; 
                                background-color: #1E1E1E; 
                                color: #FFFFFF; 
                            }}
                            img {{ 
                                max-width: 100%; 
                                height: auto; 
                                filter: invert(1) hue-rotate(180deg);
                            }}
                        </style>
                    </head>
                    <body>
                        {htmlContent}
                    </body>
                    </html>";

                    // A dark page: images are scaled to the page width and colour-inverted, with
                    // the hue turned 180 degrees back, so they suit the dark background.
                    return wrappedContent;
                }
                catch (Exception ex)
                {
                    // Errors are shown inside the page instead of thrown, so the caller always
                    // gets HTML.
                    return $"<html><body><p>Error loading email content: {ex.Message}</p></body></html>";
                }
                finally
                {
                    // Cleanup
                    if (email != null) Marshal.ReleaseComObject(email);
                    // Released in reverse order of creation: item, then namespace, then
                    // application.
                    if (outlookNamespace != null) Marshal.ReleaseComObject(outlookNamespace);
                    if (outlookApp != null) Marshal.ReleaseComObject(outlookApp);
                }
            });
        }
        /// <summary>
        /// Asynchronously exports selected email items to the specified path.
        /// </summary>
        /// <param name="exportPath">The directory path where the emails will be exported.</param>
        /// <param name="emailsToExport">A list of EmailItem objects representing the emails to be exported.</param>
        /// <param name="progressCallback">Callback method to report export progress.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the number of emails successfully exported.</returns>
        public async Task<int> ExportEmailsAsync(string exportPath, List<EmailItem> emailsToExport, Action<int> progressCallback)
        {
            // Runs on a pool thread and uses the shared _outlookNamespace.
            return await Task.Run(() =>
            {
                // With an empty list the loop never runs, so progress is never divided by zero.
                int totalEmails = emailsToExport.Count;
                int exportedCount = 0;
                int processedCount = 0;

                foreach (var emailItem in emailsToExport)
                {
                    MailItem email = null;
                    try
                    {
                        // Retrieve the MailItem object from Outlook using the EntryID and StoreID
                        email = _outlookNamespace.GetItemFromID(emailItem.EntryID, emailItem.StoreID) as MailItem;

                        if (email != null)
                        {
                            // Define the file path for the exported .msg file
                            DateTime emailDateTime = emailItem.DateValue;
                            // The folder and the .msg share a timestamped name. For example, the
                            // subject "Re: Q3 report!" becomes the timestamp, an underscore and
                            // "Re__Q3_report".
                            string safeSubject = GetSafeFileName(email.Subject, emailDateTime);
                            string emailFolder = Path.Combine(exportPath, safeSubject);

                            // Ensure the directory exists
                            Directory.CreateDirectory(emailFolder);

                            string filePath = Path.Combine(emailFolder, safeSubject + ".msg");

                            // Save the email item as .msg
                            email.SaveAs(filePath, OlSaveAsType.olMSG);

                            // Save attachments to a subfolder using a simplified naming scheme
                            if (email.Attachments.Count > 0)
                            {
                                string attachmentFolderPath = Path.Combine(emailFolder, "Attachments");
                                Directory.CreateDirectory(attachmentFolderPath);

                                foreach (Attachment attachment in email.Attachments)
                                {
                                    try
                                    {
                                        // A failure on one attachment is ignored; the other
                                        // attachments are still saved and the mail still counts as
                                        // exported.
                                        string safeFileName = GetSafeFileName(attachment.FileName, emailDateTime);
                                        string attachmentFilePath = Path.Combine(attachmentFolderPath, safeFileName);
                                        attachment.SaveAsFile(attachmentFilePath);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            // Counted once the .msg is saved, even if some attachments failed.
                            exportedCount++;
                        }
                        else
                        {
                            // continue still runs finally, so an item that cannot be found still
                            // advances progress.
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (email != null) Marshal.ReleaseComObject(email);

                        // The pre-increment counts the current item before the percentage is
                        // taken: item 1 of 4 gives 25.
                        int progress = (int)((double)++processedCount / totalEmails * 100);
                        progressCallback(progress);
                    }
                }

                return exportedCount;
            });
        }

        /// <summary>
        /// Checks if Outlook is installed on the system.
        /// </summary>
        /// <returns>True if Outlook is installed; otherwise, false.</returns>
        public bool IsOutlookInstalled()
        {
            try
            {
                // Only checks that the ProgID is registered; Outlook is not started.
                return Type.GetTypeFromProgID("Outlook.Application") != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the root folder of the specified PST file.
        /// </summary>
        /// <param name="pstPath">The file path of the PST file.</param>
        /// <returns>The root MAPIFolder of the PST file, or null if not found.</returns>
        public MAPIFolder GetRootFolder(string pstPath)
        {
            if (!_stores.TryGetValue(pstPath, out Store store))
                return null;

            // A path that was not loaded through LoadPstFileAsync returns null above.
            return store.GetRootFolder();
        }

        /// <summary>
        /// Saves an attachment to the specified file path.
        /// </summary>
        /// <param name="attachmentItem">The AttachmentItem to save.</param>
        /// <param name="filePath">The file path where the attachment should be saved.</param>
        public void SaveAttachment(AttachmentItem attachmentItem, string filePath)
        {
            try
            {
                attachmentItem.Attachment.SaveAsFile(filePath);
            }
            catch (Exception)
            {
                throw; // Re-throw the exception to be handled by the caller
            }
        }

        /// <summary>
        /// Gets temporary file paths for the selected emails that can be used for drag and drop operations.
        /// </summary>
        /// <param name="selectedItems">The list of selected EmailItem objects.</param>
        /// <returns>An array of strings containing the temporary file paths.</returns>
        public string[] GetTempFilePaths(List<EmailItem> selectedItems)
        {
            List<string> tempFilePaths = new List<string>();


            // Files go under the system temp path, not TempPath, so CleanupTempFiles never deletes
            // them. A failure stops work on that mail and leaves any files already written.
            foreach (EmailItem emailItem in selectedItems)
            {
                try
                {
                    MailItem email = null;
                    // A null entry leaves email null and is skipped.
                    if (emailItem != null)
                    {
                        // Retrieve the MailItem object from Outlook using the EntryID and StoreID
                        email = _outlookNamespace.GetItemFromID(emailItem.EntryID, emailItem.StoreID) as MailItem;
                    }

                    if (email != null)
                    {
                        // Define the file path for the exported .msg file
                        DateTime emailDateTime = emailItem.DateValue;
                        string safeSubject = GetSafeFileName(emailItem.Subject, emailDateTime);
                        string emailFolder = Path.Combine(Path.GetTempPath(), safeSubject);
                        
                        // Ensure the directory exists
                        Directory.CreateDirectory(emailFolder);

                        string filePath = Path.Combine(emailFolder, safeSubject + ".msg");

                        // Save the email item as .msg
                        email.SaveAs(filePath, OlSaveAsType.olMSG);
                        // The path is added before the attachments are saved, so the .msg is still
                        // returned if a later attachment save throws.
                        tempFilePaths.Add(filePath);

                        // Save attachments to a subfolder using a simplified naming scheme
                        if (email.Attachments.Count > 0)
                        {
                            string attachmentFolderPath = Path.Combine(emailFolder, "Attachments");

                            Directory.CreateDirectory(attachmentFolderPath);

                            foreach (Attachment attachment in email.Attachments)
                            {
                                string safeFileName = GetSafeFileName(attachment.FileName, emailDateTime);
                                string attachmentFilePath = Path.Combine(attachmentFolderPath, safeFileName);
                                attachment.SaveAsFile(attachmentFilePath);
                            }
                        }

                        Marshal.ReleaseComObject(email);
                    }
                }
                catch (Exception)
                {
                }
            }

            return tempFilePaths.ToArray();
        }

        /// <summary>
        /// Gets a safe file name for exporting emails or attachments.
        /// </summary>
        /// <param name="fileName">The original file name.</param>
        /// <returns>A safe file name without invalid characters.</returns>
        private string GetSafeFileName(string fileName, DateTime timestamp)
        {
            // Format the timestamp
            string timestampString = timestamp.ToString("ddMMyy_HHmmss");

            // Remove characters that are invalid in file names, including spaces
            string safeName = Regex.Replace(fileName, @"[^\w\-]", "_");

            // Remove any remaining leading or trailing underscores
            safeName = safeName.Trim('_');

            // Truncate the name if it's too long (Windows has a 255 character limit for file paths)
            // Subtract the length of the timestamp, the underscore, and some extra characters for the directory path
            if (safeName.Length > 180)
            {
                // The timestamp and its underscore add 14 characters, so one name is at most 194
                // characters long. \w also keeps non-Latin letters and digits. A null name throws
                // from Regex.Replace, and the callers catch that.
                safeName = safeName.Substring(0, 180);
            }

            // Combine the timestamp and sanitized filename
            return $"{timestampString}_{safeName}";
        }

        /// <summary>
        /// Loads saved PST file paths.
        /// </summary>
        /// <returns>A list of saved PST file paths.</returns>
        public List<string> LoadSavedPstPaths()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // One path per line in pst_paths.txt under the roaming AppData PSTInsight folder. A
            // missing or unreadable file gives an empty list.
            string pstPathsFile = Path.Combine(Path.Combine(appDataPath, "PSTInsight"), "pst_paths.txt");

            if (File.Exists(pstPathsFile))
            {
                try
                {
                    return File.ReadAllLines(pstPathsFile).ToList();
                }
                catch (Exception)
                {
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Saves PST file paths.
        /// </summary>
        public void SavePstPaths()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folderPath = Path.Combine(appDataPath, "PSTInsight");
            // Created before the read so that WriteAllLines cannot fail because the folder is
            // missing.
            Directory.CreateDirectory(folderPath);

            string pstPathsFile = Path.Combine(folderPath, "pst_paths.txt");
            try
            {
                // Union of the saved file and the stores loaded now, so paths from earlier
                // sessions are kept. The HashSet drops exact duplicates, and the order of lines is
                // not preserved.
                var allPaths = new HashSet<string>(File.Exists(pstPathsFile) ? File.ReadAllLines(pstPathsFile) : Array.Empty<string>());
                allPaths.UnionWith(_stores.Keys);
                File.WriteAllLines(pstPathsFile, allPaths);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes a PST file path from the saved paths.
        /// </summary>
        /// <param name="pstPath">The PST file path to remove.</param>
        public void RemoveSavedPstPath(string pstPath)
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string pstPathsFile = Path.Combine(Path.Combine(appDataPath, "PSTInsight"), "pst_paths.txt");

            try
            {
                if (File.Exists(pstPathsFile))
                {
                    var allPaths = new HashSet<string>(File.ReadAllLines(pstPathsFile));
                    // The file is rewritten only when the path was in it. The match is exact and
                    // case-sensitive.
                    if (allPaths.Remove(pstPath))
                    {
                        File.WriteAllLines(pstPathsFile, allPaths);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the path to the temporary directory used by the <see cref="PstService"/>.
        /// </summary>
        public string TempPath { get; }

        /// <summary>
        /// Determines whether the given path lies directly inside the temporary directory.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>True if the path's parent directory is the temporary directory; otherwise, false.</returns>
        private bool IsInsideTempPath(string path)
        {
            // Both sides are made absolute and stripped of trailing separators, then compared
            // ignoring case. Only a direct child passes: a file straight inside TempPath passes,
            // but one in a subfolder or behind ".." does not.
            string baseDir = Path.GetFullPath(TempPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string parentDir = Path.GetDirectoryName(Path.GetFullPath(path));
            return parentDir != null && string.Equals(parentDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Ensures that the temporary directory exists, creating it if necessary.
        /// </summary>
        private void EnsureTempDirectoryExists()
        {
            try
            {
                if (!Directory.Exists(TempPath))
                {
                    Directory.CreateDirectory(TempPath);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asynchronously saves an attachment to the specified file path.
        /// </summary>
        /// <param name="attachmentItem">The AttachmentItem to save.</param>
        /// <param name="filePath">The file path where the attachment should be saved.</param>
        public async Task SaveAttachmentAsync(AttachmentItem attachmentItem, string filePath)
        {
            // SaveAttachment rethrows, so a failed save faults the returned task.
            await Task.Run(() => SaveAttachment(attachmentItem, filePath));
        }

        /// <summary>
        /// Asynchronously exports selected email items to CSV.
        /// </summary>
        /// <param name="emailsToExport">A list of EmailItem objects representing the emails to be exported.</param>
        /// <param name="filePath">The file path where the CSV file will be saved.</param>
        public async Task ExportEmailsToCsvAsync(List<EmailItem> emailsToExport, string filePath, Action<int> progressCallback)
        {
            await Task.Run(() => ExportEmailsToCsv(emailsToExport, filePath, progressCallback));
        }

        /// <summary>
        /// Exports selected email items to a CSV file.
        /// </summary>
        /// <param name="emailsToExport">A list of EmailItem objects representing the emails to be exported.</param>
        /// <param name="filePath">The file path where the CSV file will be saved.</param>
        private void ExportEmailsToCsv(List<EmailItem> emailsToExport, string filePath, Action<int> progressCallback)
        {
            // Quotes a field that holds a comma, a double quote or a line break, doubling the quotes inside (RFC 4180)
            string EscapeCsvField(string field)
            {
                // Null is returned as null, and string.Join writes it as an empty field.
                if (field == null || field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                {
                    return field;
                }
                return $"\"{field.Replace("\"", "\"\"")}\"";
            }

            int totalEmails = emailsToExport.Count;
            int exportedCount = 0;

            // This constructor overwrites any existing file and writes UTF-8 without a byte order
            // mark. An empty list writes only the header and reports no progress.
            using (var writer = new StreamWriter(filePath))
            {
                writer.WriteLine("Subject,SenderName,SenderEmail,Date,Attachments");

                foreach (var emailItem in emailsToExport)
                {
                    string[] fields =
                    {
                        emailItem.Subject,
                        emailItem.SenderName,
                        emailItem.SenderEmail,
                        emailItem.DateValue.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                        string.Join("; ", emailItem.Attachments.Select(attachment => attachment.FileName))
                    };
                    // Example: the subject Say "hi", all is written as "Say ""hi"", all".
                    writer.WriteLine(string.Join(",", fields.Select(EscapeCsvField)));

                    exportedCount++;
                    // Percent done, rounded down, as in LoadEmailsAsync.
                    int progress = (int)((double)exportedCount / totalEmails * 100);
                    progressCallback(progress);
                }
            }
        }

        /// <summary>
        /// Asynchronously exports a single email item as an MSG file.
        /// </summary>
        /// <param name="emailItem">The EmailItem to export.</param>
        /// <param name="filePath">The file path where the MSG file will be saved.</param>
        public async Task ExportEmailAsMsgAsync(EmailItem emailItem, string filePath)
        {
            await Task.Run(() =>
            {
                try
                {
                    
                    // Uses the shared namespace from a pool thread. When the item is missing or is
                    // not a MailItem, nothing is written and no error is raised.
                    var email = _outlookNamespace.GetItemFromID(emailItem.EntryID, emailItem.StoreID) as MailItem;

                    if (email != null)
                    {
                        email.SaveAs(filePath, OlSaveAsType.olMSG);
                        Marshal.ReleaseComObject(email);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

    }
}
