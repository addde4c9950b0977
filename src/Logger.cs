using System;
using System.IO;

namespace MxMCWatcher
{
    /// <summary>
    /// This class is used to write all messages describing the execution of the program 
    /// onto a log file.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Reassigned on every LogMessage call, so here it only ever holds the writer of the most
        /// recent write, which the using block has already disposed.
        /// </summary>
        private StreamWriter sw;
        private FileInfo fi;
        private String fileNamePrefix;
        private readonly long maxSize = ConfigMxMCWatcher.Default.LogFileMaxSizeBytes;
        private readonly String fileExtension = ConfigMxMCWatcher.Default.LogFileExtension;
        private readonly int maxNumberOfLogFiles = ConfigMxMCWatcher.Default.MaxNumberOfLogFiles;
        /// <summary>
        /// True while CreateNewLogFile runs, so a message it logs doesn't start another rotation.
        /// </summary>
        private Boolean rotating;

        /// <summary>
        /// Create a new Logger class.
        /// </summary>
        /// <param name="fileName">The prefix of the log files</param>
        public Logger(String fileName)
        {
            fileNamePrefix = fileName;
            CreateNewLogFile();
        }

        /// <summary>
        /// Add the date and hour to the beginning of each message.
        /// </summary>
        /// <returns>The time stamp (Date and hour)</returns>
        private String AddTimeStamp()
        {
           
                DateTime currentTime = DateTime.Now;
                return currentTime.ToShortDateString() + " " + currentTime.ToShortTimeString() + " "; // 23-02-2032 11:59 AM 
            
        }

        /// <summary>
        /// Write a message in the log file
        /// </summary>
        /// <param name="message"></param>
        public void LogMessage(String message)
        {
            // Opens and closes the file on every message, so nothing stays locked between writes
            // and other tools can read file 00 while the watcher runs.
            try
            {
                using (sw = new StreamWriter(getFileName(0), true)) 
                {
                    sw.WriteLine(AddTimeStamp() + message);
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("IO exception. Could not write message to the log file. " + e.Message);
            }      
            // The size check comes after the write, so a file can grow past maxSize by one message
            // before it is rotated.
            fi = new FileInfo(getFileName(0));

            // Create a new file when the log file exceeds the allowed maximum size
            if (fi.Length > maxSize && !rotating)
            {
                // Rotation renames 00 to 01, so the next message creates a new empty 00.
                CreateNewLogFile();
            }
        }

        /// <summary>
        /// Create a new log file.
        /// </summary>
        private void CreateNewLogFile()
        {

            if (sw != null)
            {
                sw.Close();
            }

            rotating = true;
            // The number of files won't exceed the maximum defined in the userSettings file
            for (int n = maxNumberOfLogFiles; n >= 0  ; n--)
            {
                String file = getFileName(n);
                fi = new FileInfo(file);
                if (fi.Exists)
                {
                    if (n == maxNumberOfLogFiles)
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception e)
                        {
                            // A failed delete or move is logged to file 00 even if it is still over
                            // maxSize, without rotating again.
                            LogMessage("Exception. Log file could not be deleted. " + e.Message);
                        }
                      
                    }
                    else
                    {
                        try
                        {
                            fi.MoveTo(getFileName(n + 1));
                        }
                        catch (Exception e)
                        {
                            LogMessage("Exception. Log file could not be moved. " + e.Message);
                        }
                        
                    }
                }
            }
            rotating = false;
        }

        /// <summary>
        /// Get the name of the log files, which will have the form LogFilePrefix0x.txt 
        /// where x indicates the order (sorted by date of creation)
        /// </summary>
        /// <param name="order">The order of the log file that we want to get a name of</param>
        /// <returns>The name of the log file indicated by order</returns>
        private String getFileName(int order)
        {
            // Adding 100 and dropping the first digit pads the order to two digits: 3 gives "103",
            // then "03". This only holds for orders 0 to 99, so MaxNumberOfLogFiles must stay
            // below 99.
            return fileNamePrefix + (100 + order).ToString().Substring(1) + fileExtension;
            
        }

        ~Logger()
        {
            if (sw != null)
            {
                sw.Close();
            }
            
        }
    }
}
