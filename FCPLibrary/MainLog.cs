/*
 * Appends timestamped lines to a text file, opening, writing and closing it on each call, under a
 * lock so calls from several threads write whole lines in turn. Nothing is written until startLog
 * has run and the path is non-empty, and there is no way to switch logging back off. Any failure
 * while writing, including a bad path, is caught and the entry is lost.
 */
using System;
using System.IO;

namespace FCPLibrary
{
    class MainLog
    {
        private bool run;
        private String path = "";
        /// <summary>
        /// Guards path and run as well as the file writes.
        /// </summary>
        private object _sync = new object();
        public MainLog(String path = "")
        {
            lock (_sync)
            {
                this.path = path;
            }
        }
        public void setPath(String path)
        {
            lock (_sync)
            {
                this.path = path;
            }
        }

        /// <summary>
        /// Only turns logging on; the path may be set before or after, since each write reads it
        /// afresh.
        /// </summary>
        public void startLog()
        {
            lock (_sync)
            {
                this.run = true;
                
            }
        }
        public void log(String text)
        {
            lock (_sync)
            {
                if (run)
                {
                    if (path.Length > 0)
                    {
                        try
                        {
                            // The timestamp is DateTime.Now in the current culture's default
                            // format.
                            String timestamp = DateTime.Now.ToString();

                            if (!File.Exists(path))
                            {
                                using (StreamWriter sw = File.CreateText(path))
                                {
                                    sw.WriteLine(timestamp + " : " + text);
                                }
                            }
                            else
                            {
                                using (StreamWriter sw = File.AppendText(path))
                                {
                                    sw.WriteLine(timestamp + " : " + text);
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Formats exception details into one line prefixed "EX ". The line is built inside the
        /// try, so a null exception or one with no TargetSite drops the entry instead of throwing.
        /// </summary>
        public void log(string text, int nb, Exception exception)
        {
            lock (_sync)
            {
                if (run)
                {
                    if (path.Length > 0)
                    {
                        try
                        {
                            String timestamp = DateTime.Now.ToString();

                            String entry = "EX " + text +
                                " : " + nb.ToString() + " " +
                                exception.Source + " " +
                                exception.TargetSite.ToString() + " " +
                                exception.Message + " " +
                                exception.StackTrace;


                            if (!File.Exists(path))
                            {
                                using (StreamWriter sw = File.CreateText(path))
                                {
                                    sw.WriteLine(timestamp + " : " + entry);
                                }
                            }
                            else
                            {
                                using (StreamWriter sw = File.AppendText(path))
                                {
                                    sw.WriteLine(timestamp + " : " + entry);
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }
        }
    }
}
