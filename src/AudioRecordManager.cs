/*
 * Maps stored call recordings to files on disk and stages them in a temp folder. getFilePathOnDisk
 * names a recording by its cache id and extension inside a folder mapped from a relative path
 * under ~/Content. createAndGetTemporaryFile then copies that file into ~/Content/tmp/audio and
 * returns the copy's path. createRelativeSaveFilePath builds a dated relative folder of the form
 * ghiam/yyyy/MM/dd, and GetBytes reads an uploaded file into memory.
 */
using System;
using System.IO;
using System.Web;

namespace HotlineCore
{
    public class AudioRecordManager
    {
        public static string getFilePathOnDisk(HttpServerUtilityBase server,
                string relative_save_path, string ten_file, int cache_id)
        {
            // getFullPathFromRelativePath lower-cases the folder, so the returned path is
            // lower-case except for the file name, which is only digits and the extension.
            string folder = getFullPathFromRelativePath(server, relative_save_path);
            string ext = ".wav";
            // Only a name ending in exactly lower-case .mp3 gives .mp3; anything else, including
            // .MP3, falls back to .wav. Example: ten_file call.mp3 with cache_id 42 gives 42.mp3
            // in the mapped folder.
            if (ten_file.EndsWith(".mp3"))
                ext = ".mp3";
            return Path.Combine(folder, String.Format("{0}{1}", cache_id, ext));
        }

        public static string createAndGetTemporaryFile(HttpServerUtilityBase server,
                string save_path, string ten_file, int cache_id)
        {
            SimpleLogFile.log(String.Format("createAndGetTemporaryFile: save_path:{0}, ten_file:{1}, cache_id:{2}",
                                            save_path, ten_file, cache_id));
            try
            {
                string path = getFilePathOnDisk(server, save_path, ten_file, cache_id);
                string tmpFolderPath = getTempFolderPathOnDisk(server);
                // Creates the temp folder on first use, including any missing parent folders.
                if (!Directory.Exists(tmpFolderPath))
                    Directory.CreateDirectory(tmpFolderPath);
                FileInfo f = new FileInfo(path);
                // The temp copy keeps the source file name, so all calls for the same cache id and
                // extension share one temp file.
                string tmpFilePath = Path.Combine(tmpFolderPath, f.Name);
                // A missing source gives null rather than an exception, so callers must handle
                // null both here and on the catch path.
                if (!f.Exists)
                {
                    SimpleLogFile.log("WARNING: GhiAm Folder not SYNC!!!: missing file: " + path);
                    tmpFilePath = null;
                }
                else if (!File.Exists(tmpFilePath))
                {
                    // An existing temp copy is reused as it is and never refreshed, so a later
                    // change to the source only shows once the temp file is removed.
                    File.Copy(path, tmpFilePath);
                }
                SimpleLogFile.flush();
                return tmpFilePath;
            }
            catch (Exception exc)
            {
                SimpleLogFile.log("STACKTRACE: " + exc);
                SimpleLogFile.flush();
            }
            return null;
        }

        public static string createRelativeSaveFilePath(HttpServerUtilityBase server)
        {
            // Uses local server time and pads the year to four digits and the month and day to
            // two, e.g. month 3, day 5 ends in /03/05.
            DateTime now = DateTime.Now;
            return String.Format("ghiam/{0:0000}/{1:00}/{2:00}",
                    now.Year, now.Month, now.Day).ToLower();
        }

        public static byte[] GetBytes(HttpPostedFileBase f)
        {
            byte[] arr = new byte[f.ContentLength];
            // Reads ContentLength bytes from the upload stream into an array of exactly that size;
            // a zero-length upload gives an empty array.
            f.InputStream.Read(arr, 0, arr.Length);
            return arr;
        }

        public static string getTempFolderPathOnDisk(HttpServerUtilityBase server)
        {
            return server.MapPath("~/Content/tmp/audio");
        }

        public static string getFullPathFromRelativePath(HttpServerUtilityBase server, string relativePath)
        {
            // Lower-cases the whole mapped path, including the server folders, not just
            // relativePath.
            return server.MapPath("~/Content/" + relativePath).ToLower();
        }
    }
}
