using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading;

namespace MxMCWatcher
{
    /// <summary>
    /// This application makes sure that MxManagementCenter is running all the time and restarts it 
    /// if it becomes unresponsive or if the memory it is using is higher than a maximum allowed memory.
    /// </summary>
    class Program
    {
        static Logger logger = new Logger("test_log_");

        /// <summary>
        /// Compared with Process.ProcessName, which has no ".exe" extension.
        /// </summary>
        static readonly String MxMCName = "MxManagementCenter"; // Name of the Mobotix Client (MxManagementCenter)
        
        static Process processMxMCStarted = null;
        /// <summary>
        /// Refreshed on every poll and read by the timer thread, so a periodic restart acts on
        /// whatever the last poll found, which may be null.
        /// </summary>
        static Process processMxMCList = null;

        // Each setting can be modified from the userSettings.config file. Default values are in
        // ConfigMxMCWatcher.Designer.cs
        static readonly int pollDelay = ConfigMxMCWatcher.Default.PollDelayMilliseconds;
        /// <summary>
        /// Both delays block the polling loop, so a restart can take up to startDelay twice over
        /// (waiting for exit, then waiting before the start) on top of notRespondingDelay.
        /// </summary>
        static readonly int notRespondingDelay = ConfigMxMCWatcher.Default.DelayProgramNotRespondingMilliseconds;
        static readonly int startDelay  = ConfigMxMCWatcher.Default.DelayStartProgramMilliseconds;
        static readonly int maxMemUsage = ConfigMxMCWatcher.Default.MaxMemoryUsageMB;
        static readonly bool restartMxMCPeriodically = ConfigMxMCWatcher.Default.RestartMxMCPeriodically;
        static readonly bool RestartMxMCOnHighMemoryUsage = ConfigMxMCWatcher.Default.RestartMxMCOnHighMemoryUsage;

        // Will call the callback function TimerCallback every RestartMxMCEveryHours hours
        static readonly Timer t = new Timer(
            TimerCallback,  // Called each time the timer triggers
            null,           // No arguments to the callback
            0,              // Start immediately after calling it ...
            ConfigMxMCWatcher.Default.RestartMxMCEveryHours * 1000 * 3600); 
        static readonly Boolean EnableWERDontShowUI = ConfigMxMCWatcher.Default.EnableWERDontShowUI;
        static readonly Boolean StartMxMCIfNotRunning = ConfigMxMCWatcher.Default.StartMxMCIfNotRunning;
        static Boolean firstTime = true;
        /// <summary>
        /// Not volatile and set from the timer thread. The poll loop skips restarts and starts
        /// while it is true so the two threads don't restart the client at the same time.
        /// </summary>
        static Boolean timerON = false;

        /// <summary>
        /// This is what the program does. Polls every PollDelayMilliseconds milliseconds to check if MxMC is responding and checks 
        /// also the amount of memory used. If MxMC is not responding or the amount of memory is higher than the maximum 
        /// allowed, the program closes MxMC and starts it over. If MxMC isn't running (because the user closed it), the program 
        /// will start it again.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {


            if (EnableWERDontShowUI)
            {
                // Runs before the executable check, so the registry is changed even when the
                // watcher then exits.
                TurnOffWindowsErrorReporting(); // If MxMC crashes, WER doesn't show the normal window as it usually does 
            }
            // Check if MxMC.exe is at the specified path
            FileInfo fi = new FileInfo(ConfigMxMCWatcher.Default.MxMCExecutablePath);
            if (!fi.Exists)
            {
                logger.LogMessage("MxMC executable could not be found. Exiting.");
                return;
            }
           

            while (true)
            {
                // In case the program is started manually, use its reference
                processMxMCList = GetMxMCProcess();
                if (processMxMCList != null)
                {
                    // MB for current and peak memory usage
                    float wm = processMxMCList.WorkingSet64 / (1024 * 1024);
                    float pwsm = processMxMCList.PeakWorkingSet64 / (1024 * 1024);

                    // If MxMC is not responding or the amount of memory being used is higher than the maximum allowed, 
                    // close and start again MxMC if the timer is ON it won't do anything.
                    if (!processMxMCList.Responding && !timerON)
                    {
                        Thread.Sleep(notRespondingDelay); // Wait, MxMC could just be thinking
                        processMxMCList.Refresh();

                        if (!processMxMCList.Responding)
                        {
                            logger.LogMessage("MxMC not responding. Restarting program");
                            processMxMCStarted = RestartMxMC(processMxMCList);
                        }
                    }
                    else if (wm > maxMemUsage && !timerON)
                    {
                        if (RestartMxMCOnHighMemoryUsage)
                        {
                            logger.LogMessage("MxMC maximum memory usage reached. Restarting program");
                            processMxMCStarted = RestartMxMC(processMxMCList);
                        }
                    }
                    else
                    {
                        logger.LogMessage(String.Format("{0} MB (current) {1} MB (peak)", wm, pwsm));
                    }
                }
                else if (StartMxMCIfNotRunning && !timerON) // If MxMC is not running make sure it is
                {
                    logger.LogMessage("MxMC is not running. Starting...");
                    processMxMCStarted = StartMxMC();
                }

                Thread.Sleep(pollDelay);
            }
        }

        /// <summary>
        /// Restart MxMC.
        /// </summary>
        /// <param name="proc">MxMC process that is running</param>
        /// <returns>The MxMC process object that was started</returns>
        [MethodImpl(MethodImplOptions.Synchronized)] // The poll loop and the timer restart one at a time
        private static Process RestartMxMC(Process proc)
        {
            CloseMxMC(proc);
            Thread.Sleep(startDelay); // Wait, MxMC takes a while to close
            return StartMxMC();
        }

        /// <summary>
        /// Start MxMC with the default arguments.
        /// </summary>
        /// <returns>A process object that was started</returns>
        private static Process StartMxMC()
        {
            // Returns null without starting anything if the client is already running, for example
            // when it was launched manually during the delay.
            if (GetMxMCProcess() == null)
            {
                Process proc = new Process();

                // Must happen before Start so the client sees a cleared crash flag and new log
                // files when it starts.
                DeleteMxMCCrashKey();
                BackUpMxMCLogFiles();

                proc.StartInfo.FileName = ConfigMxMCWatcher.Default.MxMCExecutablePath; 
                proc.StartInfo.Arguments = ""; 
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;

                try
                {
                    proc.Start();
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    logger.LogMessage("Win32 exception. MxMC process could not be started." + e.Message);
                    return null;
                }
                catch (System.InvalidOperationException e)
                {
                    logger.LogMessage("Invalid operation exception. MxMC process could not be started." + e.Message);
                    return null;
                }

                // When Start threw, null is returned as when nothing was started, so a later
                // CloseMxMC kills the client that runs then instead of waiting on this object.
                return proc;
            }

            return null;
        }

        /// <summary>
        /// Close MxMC process.
        /// </summary>
        /// <param name="proc">The process that we want to close</param>
        private static void CloseMxMC(Process proc)
        {
            // A process the watcher did not start has no handle here to wait on, so it is killed
            // at once.
            if (processMxMCStarted == null) // The watcher program wasn't the one who started it
            {
                KillMxMC();

            }
            else
            {
                try
                {
                    // Only waits. Nothing asks the client to close, so after startDelay it is
                    // killed through the process list lookup.
                    if (!processMxMCStarted.WaitForExit(startDelay))
                    {
                        KillMxMC(); // Kill the process if it couldn't close it
                    }
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    logger.LogMessage("Win32 exception. MxMC process could not be closed." + e.Message);
                }
                catch (System.SystemException e)
                {
                    logger.LogMessage("System exception. MxMC process could not be closed." + e.Message);
                }
            }
            
            logger.LogMessage("Closing MxMC.");
        }

        /// <summary>
        /// Kill MxMC process.
        /// </summary>
        private static void KillMxMC()
        {
            Process pr = GetMxMCProcess();

            if (pr != null)
            {
                try
                {
                    pr.Kill();
                }
                catch (NotSupportedException e)
                {
                    logger.LogMessage("Not Supported. No killing of MxMC. " + e.Message);
                }
                catch (InvalidOperationException e)
                {
                    logger.LogMessage("Invalid Operation. No killing of MxMC. " + e.Message);
                }
            }
        }

        /// <summary>
        /// Callback function that is called every x hours (as specified in the userSettings.config file)
        /// and restarts MxMC
        /// </summary>
        /// <param name="o"></param>
        private static void TimerCallback(Object o)
        {
            if (restartMxMCPeriodically)
            {
                // Skips the call made at time 0 so the first restart comes one full period after
                // startup.
                if (firstTime)
                {
                    firstTime = false;
                    return;
                }

                timerON =  true;
                logger.LogMessage("Restarting program after " + ConfigMxMCWatcher.Default.RestartMxMCEveryHours + " hours.");

                RestartMxMC(processMxMCList);

                timerON = false;
            }
        }

        /// <summary>
        /// Delete the crash keys so that the user can log in again without being prompted
        /// to send the crash report to Mobotix.
        /// </summary>
        private static void DeleteMxMCCrashKey()
        {
            String keyName = @"SOFTWARE\Mobotix\MxManagementCenter\preferences\general";
            String subKeyName = "crash-log";
            String value = "false";

            // Only sets the value when it is missing or differs from false.
            if (ModifyRegistryKey(keyName, subKeyName, value))
                logger.LogMessage("Registry key crash-log set to false");
        }

        /// <summary>
        /// Turn off Windows Error Repoting to prevent getting a popup when MxMC crashes.
        /// </summary>
        private static void TurnOffWindowsErrorReporting()
        {
            String keyName = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting";
            String subKeyName = "DontShowUI";
            Int32 value = 1;

            if (ModifyRegistryKey(keyName, subKeyName, value))
                logger.LogMessage("Registry key DontShowUI set to 1");
        }

        /// <summary>
        /// Backup MxMC log files found at %LOCALAPPDATA%\Mobotix to log.bak, with a suffix indicating its 
        /// creation time.
        /// </summary>
        private static void BackUpMxMCLogFiles()
        {
            DateTime currentTime = DateTime.Now;
            // Date parts are not zero-padded, so several backups in one second would share a name;
            // the later move then fails and the log file stays where it is.
            String suffix = "." + currentTime.Year + "_" + currentTime.Month + "_" + currentTime.Day + "-" +
                            currentTime.Hour + "_" + currentTime.Minute + "_" + currentTime.Second;
            
            String fileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                "Mobotix");
            
            String fileMxMCLog = "MxManagementCenter.log";
            String fileMxMCLogIE = "MxManagementCenter_IE.log";

            List<String> list = new List<string>();
            list.Add(fileMxMCLog);
            list.Add(fileMxMCLogIE);
            
            foreach (String file in list)
            {
                FileInfo fiMxMCLog = new FileInfo(Path.Combine(fileLocation, file));
                if (fiMxMCLog.Exists)
                {
                    try
                    {
                        fiMxMCLog.MoveTo(fiMxMCLog.FullName + suffix + ".bak");
                    }
                    catch (IOException e)
                    {
                        logger.LogMessage("IO exception. MxMC log file could not be backed up. " + e.Message);
                    }
                }
            }

        }

        /// <summary>
        /// Modify a key from the registry
        /// </summary>
        /// <param name="keyName">Registry key that contains the key we want to modify</param>
        /// <param name="subKeyName">Key we want to modify</param>
        /// <param name="value">New value of the key</param>
        /// <returns>True if the key was modified, false otherwise</returns>
        private static Boolean ModifyRegistryKey(String keyName, String subKeyName, Object value) 
        {
            Boolean ret = false;
            try
            {
                // Only reads HKEY_CURRENT_USER, so these settings apply to the user the watcher
                // runs as.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(keyName, true);

                if (rk != null)
                {
                    // A missing value is created. An existing value is only changed when its text
                    // differs, e.g. a stored 0 against 1.
                    Object current = rk.GetValue(subKeyName);
                    if (current == null || current.ToString() != value.ToString())
                    {
                        rk.SetValue(subKeyName, value);
                        ret = true;
                    }
                    rk.Close();
                }
            }
            catch (UnauthorizedAccessException e)
            {
                logger.LogMessage("The crash key could not be deleted from the registry. Access denied. " + e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                logger.LogMessage("The crash key could not be deleted from the registry. Security exception. " + e.Message);
            }
            catch (System.IO.IOException e)
            {
                logger.LogMessage("The crash key could not be deleted from the registry. IO exception. " + e.Message);
            }
           
            return ret;
        }

        /// <summary>
        /// Get the reference of the MxMC process from the list of running programs in the system
        /// </summary>
        /// <returns>The reference to the MxMC process</returns>
        private static Process GetMxMCProcess()
        {
            // Returns the first match. If more than one instance runs, only one is checked or
            // killed.
            Process[] processList = Process.GetProcesses();
            
            foreach (Process p in processList)
            {
                if (p.ProcessName == MxMCName)
                {
                    return p;
                }
            }
            return null;
        }
    }
}
