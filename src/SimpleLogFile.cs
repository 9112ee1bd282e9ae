/*
 * Appends timestamped lines to one text file per day in a log folder, either written at once or
 * buffered in a static list until flush. The folder-taking log methods write straight away and
 * remember the first folder seen; the other log overloads only add to the buffer, and flush writes
 * it to the remembered folder, so a folder must come first from an earlier call or from
 * flush(path). File errors while writing are swallowed, so logging never throws from there.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HotlineCore
{
    public class SimpleLogFile
    {
        static public void log(string logFolder, DateTime time, string msg)
        {
            var lines = new List<string>();
            lines.Add(msg);
            log(logFolder, time, lines);
        }

        static public void log(string logFolder, DateTime time, List<string> lines)
        {
            // Only the first folder ever passed is remembered for flush; later, different folders
            // are written to but not remembered.
            if (s_logFolder == null)
            {
                s_logFolder = logFolder;
            }

            try {
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // Month and day are padded to two digits, so names take the form log_YYYYMMDD.txt
                // and sort by date.
                string path = Path.Combine(logFolder, string.Format("log_{0}{1:00}{2:00}.txt", time.Year, time.Month, time.Day));

                string s = "";
                foreach (string line in lines)
                {
                    // Each line becomes a line break, the short time, ": D/" and the text, so all
                    // lines in one call share the same time.
                    s += string.Format("\r\n{0}: D/{1}", time.ToShortTimeString(), line);
                }
                System.IO.File.AppendAllText(path, s);
            }catch(Exception ex)
            {

            }
          
        }

        static List<string> _lines = new List<string>();
        static string s_logFolder = null;

        static public void log(string msg)
        {
            // Buffered entries are formatted when added, already starting with their line break.
            _lines.Add(string.Format("\r\n{0}: D/{1}", DateTime.Now.ToShortTimeString(), msg));
        }

        static public void log(DateTime time, string msg)
        {
            _lines.Add(string.Format("\r\n{0}: D/{1}", time.ToShortTimeString(), msg));
        }

        static public void log(DateTime time, List<string> lines)
        {
            foreach (string line in lines)
            {
                _lines.Add(string.Format("\r\n{0}: D/{1}", time.ToShortTimeString(), line));
            }
        }

        static public void flush(string logFolderPath)
        {
            s_logFolder = logFolderPath;
            flush();
        }

        static public void flush()
        {
            try
            {
                if (!Directory.Exists(s_logFolder))
                {
                    Directory.CreateDirectory(s_logFolder);
                }

                if (!Directory.Exists(s_logFolder))
                {
                    return;
                }

                // The file name comes from the clock at flush time, not from the entry times, so
                // entries buffered before midnight go into the next day's file.
                string path = Path.Combine(s_logFolder, string.Format("log_{0}{1:00}{2:00}.txt", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));


                string s = "";
                foreach (string line in _lines)
                {
                    // Another line break goes before each entry, which already starts with one, so
                    // flushed entries are separated by a blank line.
                    s += string.Format("\r\n{0}", line);
                }
                System.IO.File.AppendAllText(path, s);
                // The buffer is cleared only after a successful append; on error its entries stay
                // for the next flush.
                _lines.Clear();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Expects the date already in the eight-digit form used in file names and returns an empty
        /// string when the folder or file is missing; read errors are not caught.
        /// </summary>
        static public String readLogFileByDate(string logFolder,string yyyymmdd)
        {
            if (s_logFolder == null)
            {
                s_logFolder = logFolder;
            }

            if (!Directory.Exists(logFolder))
            {
                return "";
            }

            string path = Path.Combine(logFolder, string.Format("log_{0}.txt", yyyymmdd));

            if (!File.Exists(path))
            {
                return "";
            }

            return File.ReadAllText(path);
        }
    }

}
