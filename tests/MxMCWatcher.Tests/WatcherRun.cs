using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace MxMCWatcher.Tests
{
    /// <summary>
    /// One run of the built watcher, started as stubs/run-on-mono.sh starts it, with its own HOME,
    /// working folder and settings. Disposing it stops the watcher and every stand-in it started.
    /// </summary>
    public sealed class WatcherRun : IDisposable
    {
        public const String ErrorReportingKey = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting";
        public const String CrashKey = @"SOFTWARE\Mobotix\MxManagementCenter\preferences\general";

        static readonly String Root = FindRoot();
        public static readonly String StandIn = Path.Combine(Root, "stubs", "MxManagementCenter", "bin", "Debug", "net10.0", "MxManagementCenter");

        readonly String folder = Directory.CreateTempSubdirectory("mxmcwatcher-").FullName;
        Process watcher;

        public String Home => Path.Combine(folder, "home");
        public String Work => Path.Combine(folder, "work");
        /// <summary>
        /// LocalApplicationData/Mobotix under this run's HOME, where the client keeps its log.
        /// </summary>
        public String Mobotix => Path.Combine(Home, ".local", "share", "Mobotix");

        public WatcherRun()
        {
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(Work);
        }

        /// <summary>
        /// Start the watcher with the shipped userSettings.config, short delays and the built stand-in
        /// as the client, then the given settings over those. With fakeTime an hour passes in about
        /// six seconds.
        /// </summary>
        public void Start(Dictionary<String, String> settings, Boolean fakeTime = false)
        {
            Dictionary<String, String> values = new Dictionary<String, String>
            {
                ["MxMCExecutablePath"] = StandIn,
                ["PollDelayMilliseconds"] = "200",
                ["DelayProgramNotRespondingMilliseconds"] = "60000",
                ["DelayStartProgramMilliseconds"] = "500",
            };
            foreach (KeyValuePair<String, String> setting in settings)
            {
                values[setting.Key] = setting.Value;
            }

            XDocument document = XDocument.Load(Path.Combine(Root, "src", "bin", "Debug", "net48", "userSettings.config"));
            foreach (XElement setting in document.Root.Elements("setting"))
            {
                if (values.TryGetValue((String)setting.Attribute("name"), out String value))
                {
                    setting.Element("value").Value = value;
                }
            }
            String settingsFile = Path.Combine(folder, "userSettings.config");
            document.Save(settingsFile);

            ProcessStartInfo info = new ProcessStartInfo(fakeTime ? "faketime" : "bash") { WorkingDirectory = Work };
            if (fakeTime)
            {
                foreach (String argument in new[] { "-f", "+0 x600", "bash" })
                {
                    info.ArgumentList.Add(argument);
                }
            }
            info.ArgumentList.Add(Path.Combine(Root, "stubs", "run-on-mono.sh"));
            info.ArgumentList.Add(settingsFile);
            info.Environment["HOME"] = Home;
            info.Environment.Remove("XDG_DATA_HOME");
            watcher = Process.Start(info);
        }

        /// <summary>
        /// Whether the watcher ended within the given number of seconds.
        /// </summary>
        public Boolean Exits(int seconds)
        {
            return watcher.WaitForExit(seconds * 1000);
        }

        /// <summary>
        /// The text of the watcher's log file of the given order, or "" where there is none.
        /// </summary>
        public String Log(int order = 0, String extension = ".txt")
        {
            String file = Path.Combine(Work, "test_log_" + order.ToString("00") + extension);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// Write a value into Mono's registry for HKEY_CURRENT_USER under this run's HOME.
        /// </summary>
        public void SetRegistryValue(String key, String name, String type, String value)
        {
            String keyFolder = RegistryFolder(key);
            Directory.CreateDirectory(keyFolder);
            new XElement("values", new XElement("value", new XAttribute("name", name), new XAttribute("type", type), value))
                .Save(Path.Combine(keyFolder, "values.xml"));
        }

        /// <summary>
        /// A value of Mono's registry under this run's HOME, or null where there is none.
        /// </summary>
        public String RegistryValue(String key, String name)
        {
            return XDocument.Load(Path.Combine(RegistryFolder(key), "values.xml")).Root.Elements("value")
                .Where(value => (String)value.Attribute("name") == name)
                .Select(value => value.Value).FirstOrDefault();
        }

        /// <summary>
        /// The folder of Mono's registry that holds a key of HKEY_CURRENT_USER under this run's HOME.
        /// </summary>
        String RegistryFolder(String key)
        {
            return Path.Combine(Home, ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/'));
        }

        /// <summary>
        /// The process ids that the stand-ins of this run wrote into the client's log files, the
        /// backed-up ones included.
        /// </summary>
        public List<int> StandIns(String pattern = "MxManagementCenter.log*")
        {
            if (!Directory.Exists(Mobotix))
            {
                return new List<int>();
            }
            return Directory.GetFiles(Mobotix, pattern)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"process (\d+)"))
                .Select(match => int.Parse(match.Groups[1].Value)).ToList();
        }

        /// <summary>
        /// Whether the process with this id runs, not ended, from the stand-in's executable.
        /// </summary>
        public static Boolean Runs(int id)
        {
            try
            {
                return new FileInfo("/proc/" + id + "/exe").LinkTarget == StandIn;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Poll the condition until it holds or the seconds have passed.
        /// </summary>
        public static Boolean WaitFor(Func<Boolean> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            if (watcher != null && !watcher.HasExited)
            {
                watcher.Kill(true);
                watcher.WaitForExit();
            }
            foreach (int id in StandIns().Where(Runs))
            {
                Process.GetProcessById(id).Kill();
            }
            // A killed stand-in whose watcher is gone stays listed until the system reaps it, and
            // Mono's ProcessName throws for it, which would end the next run's watcher.
            WaitFor(() => StandIns().All(id => !Directory.Exists("/proc/" + id)), 30);
            Directory.Delete(folder, true);
        }

        static String FindRoot()
        {
            String directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "MxMCWatcher.slnx")))
            {
                directory = Path.GetDirectoryName(directory.TrimEnd('/'));
            }
            return directory;
        }
    }
}
