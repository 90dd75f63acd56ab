// Stand-in for the LxUpload COM upload component of the maker (not available here).
// Called members only. There is no upload server here: the files of the list are handed over to
// the outbox folder "<TEMP>/LxUpload/<report>", where a transfer would pick them up.
using System;
using System.IO;

namespace LxUpload
{
    public enum enumReport
    {
        enumReportLisa = 1
    }

    public interface UploadManager
    {
        /// <summary>fileList: files, separated by ';'.</summary>
        void UploadFileList(string fileList, int report, int flags);
    }

    public class UploadManagerClass : UploadManager
    {
        public void UploadFileList(string fileList, int report, int flags)
        {
            var outbox = Path.Combine(Path.GetTempPath(), "LxUpload", Enum.GetName(typeof(enumReport), report) ?? report.ToString());
            Directory.CreateDirectory(outbox);
            foreach (var file in fileList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                File.Copy(file, Path.Combine(outbox, Path.GetFileName(file)), true);
            }
        }
    }
}
