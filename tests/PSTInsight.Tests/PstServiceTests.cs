using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// The stand-in's Outlook session and PstService's TempPath are shared by every PstService.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSTInsight.Tests
{
    public class PstServiceTests : IDisposable
    {
        /// <summary>
        /// Inbox holds one mail with a recipient, HTML referring to cid:logo1, an inline attachment
        /// with that content ID and a plain notes.txt, plus one bare mail. Sent Items holds a mail
        /// with two recipients and one with no recipient and no received date. The comma and quotes
        /// in the first subject exercise CSV quoting and file-name cleaning.
        /// </summary>
        private const string Archive = @"<store name='Archive'>
  <folder name='Inbox'>
    <mail subject='Report, ""Q1""' senderName='Alice Smith' senderEmail='alice@example.com' received='2024-03-01T09:30:00' sent='2024-03-01T09:29:00'>
      <recipient address='bob@example.com'/>
      <html><![CDATA[<p>Logo: <img src=""cid:logo1""></p>]]></html>
      <attachment fileName='logo.png' contentId='logo1'>iVBORw0KGgo=</attachment>
      <attachment fileName='notes.txt'>aGVsbG8=</attachment>
    </mail>
    <mail subject='No body' senderName='Carol' senderEmail='carol@example.com' received='2024-03-02T10:00:00' sent='2024-03-02T09:59:00'/>
  </folder>
  <folder name='Sent Items'>
    <mail subject='Re: report' senderName='Bob' senderEmail='bob@example.com' received='2024-03-03T08:00:00' sent='2024-03-03T07:59:00'>
      <recipient address='alice@example.com'/>
      <recipient address='dave@example.com'/>
    </mail>
    <mail subject='Draft' senderName='Bob' senderEmail='bob@example.com' sent='2024-03-04T12:00:00'/>
  </folder>
</store>";

        /// <summary>
        /// The GUID keeps each instance's files apart from those of other instances and earlier
        /// runs.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "PSTInsight.Tests", Guid.NewGuid().ToString("N"));
        private readonly PstService _service = new PstService();

        public PstServiceTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            _service.Dispose();
            // Recursive, so exported folders and files go too.
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// Overwrites an existing file of that name; LoadFolderAsync relies on this by rewriting
        /// archive.pst on every call.
        /// </summary>
        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(_directory, name);
            File.WriteAllText(path, content);
            return path;
        }

        // The Outlook interop types are embedded interop types (TypeIdentifier), which no other assembly can name,
        // so the tests reach the folders, and the PstService members that take or give them, through reflection.
        private object GetRootFolder(string pstPath)
        {
            // Gives the root folder as a plain object, or null for a path that is not loaded.
            return typeof(PstService).GetMethod(nameof(PstService.GetRootFolder)).Invoke(_service, new object[] { pstPath });
        }

        private static object FolderProperty(object folder, string name)
        {
            // Reads the property from GetRootFolder's declared return type, the folder interface
            // that the tests cannot name.
            return typeof(PstService).GetMethod(nameof(PstService.GetRootFolder)).ReturnType.GetProperty(name).GetValue(folder);
        }

        /// <summary>
        /// Loads Archive, picks its direct subfolder of that name and calls LoadEmailsAsync with
        /// sent mode on only for "Sent Items", as MainWindow does. With no list given, progress
        /// values are dropped.
        /// </summary>
        private async Task<List<EmailItem>> LoadFolderAsync(string folderName, List<int> progress = null)
        {
            string pstPath = WriteFile("archive.pst", Archive);
            Assert.True(await _service.LoadPstFileAsync(pstPath));
            // Single throws unless exactly one subfolder has the name.
            object folder = ((IEnumerable)FolderProperty(GetRootFolder(pstPath), "Folders")).Cast<object>()
                .Single(f => (string)FolderProperty(f, "Name") == folderName);
            Action<int> progressCallback = p => progress?.Add(p);
            var loading = typeof(PstService).GetMethod(nameof(PstService.LoadEmailsAsync))
                .Invoke(_service, new object[] { folder, folderName == "Sent Items", progressCallback });
            // Invoke returns the task as object, so it is cast back before awaiting.
            return await (Task<List<EmailItem>>)loading;
        }

        [Fact]
        public async Task LoadPstFile_opens_a_data_file_and_remembers_it()
        {
            string pstPath = WriteFile("archive.pst", Archive);

            Assert.True(await _service.LoadPstFileAsync(pstPath));
            Assert.Equal("Archive", FolderProperty(GetRootFolder(pstPath), "Name"));
            Assert.Contains(pstPath, _service.LoadSavedPstPaths());
        }

        [Fact]
        public async Task LoadPstFile_refuses_a_missing_file_and_one_that_is_no_data_file()
        {
            string notData = WriteFile("notes.pst", "plain text");

            // A missing file and a file that is not XML both fail. The second is then neither
            // loaded nor saved.
            Assert.False(await _service.LoadPstFileAsync(Path.Combine(_directory, "missing.pst")));
            Assert.False(await _service.LoadPstFileAsync(notData));
            Assert.Null(GetRootFolder(notData));
            Assert.DoesNotContain(notData, _service.LoadSavedPstPaths());
        }

        [Fact]
        public async Task RemovePstFile_and_SwitchToPstFile_leave_only_the_files_still_wanted()
        {
            string first = WriteFile("first.pst", Archive);
            string second = WriteFile("second.pst", Archive);
            string third = WriteFile("third.pst", Archive);
            await _service.LoadPstFileAsync(first);
            await _service.LoadPstFileAsync(second);

            // Removing gives a null root folder and drops the path from the saved list.
            _service.RemovePstFile(first);
            Assert.Null(GetRootFolder(first));
            Assert.DoesNotContain(first, _service.LoadSavedPstPaths());

            // Switching loads third and unloads second, the file loaded before.
            Assert.True(await _service.SwitchToPstFileAsync(third));
            Assert.Null(GetRootFolder(second));
            Assert.NotNull(GetRootFolder(third));
        }

        [Fact]
        public async Task LoadEmails_reads_a_received_folder()
        {
            var progress = new List<int>();
            List<EmailItem> emails = await LoadFolderAsync("Inbox", progress);

            EmailItem report = emails[0];
            // Mails come in document order.
            Assert.Equal(new[] { "Report, \"Q1\"", "No body" }, emails.Select(e => e.Subject));
            Assert.Equal("Alice Smith", report.SenderName);
            Assert.Equal("alice@example.com", report.SenderEmail);
            // The received time (09:30), not the sent time (09:29), because Inbox is not in sent
            // mode.
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), report.DateValue);
            Assert.False(report.IsSentItem);
            Assert.Equal(new[] { "logo.png", "notes.txt" }, report.Attachments.Select(a => a.FileName));
            // notes.txt has no contentId attribute, so its ContentId is null.
            Assert.Equal(new[] { "logo1", null }, report.Attachments.Select(a => a.ContentId));
            Assert.False(emails[1].HasAttachments);
            // Progress is reported after each mail as a percentage: 1 of 2 gives 50, and 2 of 2
            // gives 100.
            Assert.Equal(new[] { 50, 100 }, progress);
        }

        [Fact]
        public async Task LoadEmails_reads_the_sent_items_folder_by_sent_date_and_first_recipient()
        {
            List<EmailItem> emails = await LoadFolderAsync("Sent Items");

            // The sent time 07:59 is used, not the received time 08:00.
            Assert.Equal(new DateTime(2024, 3, 3, 7, 59, 0), emails[0].DateValue);
            Assert.Equal("alice@example.com", emails[0].SenderEmail);
            // Draft has no recipient, so the placeholder "No recipient" takes the address column.
            Assert.Equal("No recipient", emails[1].SenderEmail);
            Assert.True(emails[0].IsSentItem);
        }

        [Fact]
        public async Task GetEmailHtmlContent_links_inline_images_to_the_temp_folder()
        {
            List<EmailItem> emails = await LoadFolderAsync("Inbox");

            string html = await _service.GetEmailHtmlContentAsync(emails[0]);
            // cid:logo1 is rewritten to the local.files host that MainWindow maps to TempPath, and
            // only attachments with a content ID are written there.
            Assert.Contains("<img src=\"https://local.files/logo.png\">", html);
            Assert.Equal(Convert.FromBase64String("iVBORw0KGgo="), File.ReadAllBytes(Path.Combine(_service.TempPath, "logo.png")));
            Assert.False(File.Exists(Path.Combine(_service.TempPath, "notes.txt")));

            // An empty body gives placeholder HTML instead of an empty page.
            Assert.Contains("Email content is empty", await _service.GetEmailHtmlContentAsync(emails[1]));
        }

        private static void AssertIsMsgFile(string path)
        {
            // .msg files are OLE compound files, which start with this eight-byte signature.
            byte[] compoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
            Assert.Equal(compoundFileSignature, File.ReadAllBytes(path).Take(8));
        }

        [Fact]
        public async Task ExportEmails_writes_each_mail_and_its_attachments_to_a_folder_of_its_own()
        {
            List<EmailItem> emails = await LoadFolderAsync("Inbox");
            string exportPath = Path.Combine(_directory, "export");
            var progress = new List<int>();

            // The return value counts the mails written: 2 of 2.
            Assert.Equal(2, await _service.ExportEmailsAsync(exportPath, emails, progress.Add));

            // Names come from the received time as ddMMyy_HHmmss plus the cleaned subject. For
            // example, 2024-03-01 09:30:00 gives 010324_093000, and Report, "Q1" gives
            // Report___Q1: the comma, space and opening quote each become an underscore, and the
            // closing quote leaves none.
            string reportFolder = Path.Combine(exportPath, "010324_093000_Report___Q1");
            AssertIsMsgFile(Path.Combine(reportFolder, "010324_093000_Report___Q1.msg"));
            // Attachment files take the same time prefix, with the dot of their name turned into
            // an underscore and no extension kept.
            Assert.Equal("hello", File.ReadAllText(Path.Combine(reportFolder, "Attachments", "010324_093000_notes_txt")));
            Assert.True(File.Exists(Path.Combine(exportPath, "020324_100000_No_body", "020324_100000_No_body.msg")));
            // A mail without attachments gets no Attachments folder.
            Assert.False(Directory.Exists(Path.Combine(exportPath, "020324_100000_No_body", "Attachments")));
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public async Task One_mail_and_one_attachment_are_saved_where_asked()
        {
            List<EmailItem> emails = await LoadFolderAsync("Inbox");
            string msgPath = Path.Combine(_directory, "report.msg");
            string attachmentPath = Path.Combine(_directory, "saved.txt");

            await _service.ExportEmailAsMsgAsync(emails[0], msgPath);
            // Index 1 is notes.txt; the list counts from 0.
            await _service.SaveAttachmentAsync(emails[0].Attachments[1], attachmentPath);

            AssertIsMsgFile(msgPath);
            Assert.Equal("hello", File.ReadAllText(attachmentPath));
        }

        [Fact]
        public async Task GetTempFilePaths_gives_msg_files_to_drag()
        {
            List<EmailItem> emails = await LoadFolderAsync("Inbox");

            string[] paths = _service.GetTempFilePaths(emails);

            // Temp files follow the export naming, with each .msg in its own folder.
            Assert.Equal(new[] { "010324_093000_Report___Q1.msg", "020324_100000_No_body.msg" }, paths.Select(Path.GetFileName));
            AssertIsMsgFile(paths[0]);
            // The inline logo is written too, so every attachment is exported, not just plain
            // ones.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(paths[0]), "Attachments", "010324_093000_logo_png")));
            foreach (string path in paths)
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public async Task ExportEmailsToCsv_writes_a_row_per_mail_with_quoted_fields()
        {
            List<EmailItem> emails = await LoadFolderAsync("Inbox");
            string csvPath = Path.Combine(_directory, "emails.csv");
            string emptyCsvPath = Path.Combine(_directory, "empty.csv");
            var progress = new List<int>();

            await _service.ExportEmailsToCsvAsync(emails, csvPath, progress.Add);
            await _service.ExportEmailsToCsvAsync(new List<EmailItem>(), emptyCsvPath, progress.Add);

            // Only the subject with a comma and quotes is quoted, and its inner quotes are
            // doubled. Dates use yyyy-MM-dd HH:mm:ss, attachment names are joined with "; ", and
            // no attachments leave the last field empty.
            Assert.Equal(new[]
            {
                "Subject,SenderName,SenderEmail,Date,Attachments",
                "\"Report, \"\"Q1\"\"\",Alice Smith,alice@example.com,2024-03-01 09:30:00,logo.png; notes.txt",
                "No body,Carol,carol@example.com,2024-03-02 10:00:00,"
            }, File.ReadAllLines(csvPath));
            // Still 50 and 100 after both calls, so the empty export reports no progress.
            Assert.Equal(new[] { 50, 100 }, progress);
            // An empty list still writes the header row.
            Assert.Equal(new[] { "Subject,SenderName,SenderEmail,Date,Attachments" }, File.ReadAllLines(emptyCsvPath));
        }

        [Fact]
        public async Task Dispose_removes_the_temp_folder()
        {
            List<EmailItem> emails = await LoadFolderAsync("Inbox");
            // Writes the inline logo into TempPath, so there is a folder for Dispose to remove.
            await _service.GetEmailHtmlContentAsync(emails[0]);

            _service.Dispose();

            // TempPath can still be read after Dispose; the folder it names is gone.
            Assert.False(Directory.Exists(_service.TempPath));
        }
    }
}
