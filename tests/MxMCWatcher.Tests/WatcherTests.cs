using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MxMCWatcher.Tests
{
    /// <summary>
    /// Each job of the watcher, run through the built program under Mono. The tests of one class run
    /// one at a time, as they must: the watcher sees every process named MxManagementCenter.
    /// </summary>
    public class WatcherTests
    {
        /// <summary>
        /// A path under a folder that does not exist makes the watcher log and exit, so these runs
        /// are short but still do their start-up work, such as the registry changes checked below.
        /// </summary>
        static readonly String Missing = "/nonexistent/MxManagementCenter";

        [Fact]
        public void ExitsWhenTheClientExecutableIsMissing()
        {
            using (WatcherRun run = new WatcherRun())
            {
                run.Start(new Dictionary<String, String> { ["MxMCExecutablePath"] = Missing });

                Assert.True(run.Exits(30));
                Assert.Contains("MxMC executable could not be found. Exiting.", run.Log());
            }
        }

        [Fact]
        public void StartsTheClientWhenItIsNotRunning()
        {
            using (WatcherRun run = new WatcherRun())
            {
                // crash-log is set to "true" first so that the test can see the watcher rewrite it
                // to "false".
                run.SetRegistryValue(WatcherRun.CrashKey, "crash-log", "string", "true");
                Directory.CreateDirectory(run.Mobotix);
                // Both client logs are seeded, so the start has something to back up; both texts
                // begin with "old", which lets one StartsWith check cover both backups.
                File.WriteAllText(Path.Combine(run.Mobotix, "MxManagementCenter.log"), "old log");
                File.WriteAllText(Path.Combine(run.Mobotix, "MxManagementCenter_IE.log"), "old IE log");
                run.Start(new Dictionary<String, String>());

                Assert.True(WatcherRun.WaitFor(() => run.StandIns().Any(WatcherRun.Runs), 30));
                Assert.Contains("MxMC is not running. Starting...", run.Log());
                Assert.Contains("Registry key crash-log set to false", run.Log());
                Assert.True(WatcherRun.WaitFor(() => run.RegistryValue(WatcherRun.CrashKey, "crash-log") == "false", 10));
                foreach (String file in new[] { "MxManagementCenter.log", "MxManagementCenter_IE.log" })
                {
                    // Exactly one backup is expected per file. The name ends in a four-digit year
                    // followed by five parts of one or two digits each, so single-digit parts are
                    // not zero-padded.
                    String backup = Assert.Single(Directory.GetFiles(run.Mobotix, file + ".*.bak"));
                    Assert.Matches(@"\.\d{4}_\d{1,2}_\d{1,2}-\d{1,2}_\d{1,2}_\d{1,2}\.bak$", backup);
                    Assert.StartsWith("old", File.ReadAllText(backup));
                }
            }
            using (WatcherRun run = new WatcherRun())
            {
                run.Start(new Dictionary<String, String> { ["StartMxMCIfNotRunning"] = "False" });

                // Nothing is expected to happen here, so the test waits a fixed time; Exits(0)
                // then checks, without waiting, that the watcher is still alive.
                Thread.Sleep(5000);
                Assert.False(run.Exits(0));
                Assert.Empty(run.StandIns());
                Assert.DoesNotContain("Starting", run.Log());
            }
        }

        [Fact]
        public void RestartsAClientThatStopsResponding()
        {
            using (WatcherRun run = new WatcherRun())
            {
                run.Start(new Dictionary<String, String> { ["DelayProgramNotRespondingMilliseconds"] = "1000" });

                Assert.True(WatcherRun.WaitFor(() => run.StandIns().Count > 0, 30));
                int first = run.StandIns().Single();
                Assert.True(WatcherRun.WaitFor(() => run.StandIns("MxManagementCenter.log").Any(id => id != first && WatcherRun.Runs(id)), 30));
                Assert.True(WatcherRun.WaitFor(() => !WatcherRun.Runs(first), 10));
                Assert.Contains("MxMC not responding. Restarting program", run.Log());
                Assert.Contains("Closing MxMC.", run.Log());
            }
            using (WatcherRun run = new WatcherRun())
            {
                // With all delays near zero, restarts follow each other within a second, which is
                // the case the comment below relies on.
                run.Start(new Dictionary<String, String>
                {
                    ["PollDelayMilliseconds"] = "100",
                    ["DelayProgramNotRespondingMilliseconds"] = "0",
                    ["DelayStartProgramMilliseconds"] = "100",
                });

                // Two starts within one second give the client's log the same backup name.
                Assert.True(WatcherRun.WaitFor(() => run.Log().Contains("MxMC log file could not be backed up."), 30));
                // The failed backup must not end the watcher: it is still running two seconds
                // later.
                Assert.False(run.Exits(2));
            }
        }

        [Fact]
        public void RestartsTheClientEveryRestartMxMCEveryHours()
        {
            // Under faketime at x600, the 60000 ms poll takes 100 ms of real time, the 600000 ms
            // not-responding delay takes one real second, and the one-hour restart comes after
            // about six real seconds.
            Dictionary<String, String> settings = new Dictionary<String, String>
            {
                ["StartMxMCIfNotRunning"] = "False",
                ["RestartMxMCEveryHours"] = "1",
                ["PollDelayMilliseconds"] = "60000",
                ["DelayProgramNotRespondingMilliseconds"] = "600000",
            };
            using (WatcherRun run = new WatcherRun())
            {
                run.Start(settings, fakeTime: true);

                Assert.True(WatcherRun.WaitFor(() => run.Log().Contains("Restarting program after 1 hours."), 30));
                // Only the periodic restart starts the client while StartMxMCIfNotRunning is off.
                Assert.True(WatcherRun.WaitFor(() => run.StandIns().Any(WatcherRun.Runs), 30));
            }
            // The same settings are used with the periodic restart turned off.
            settings["RestartMxMCPeriodically"] = "False";
            using (WatcherRun run = new WatcherRun())
            {
                run.Start(settings, fakeTime: true);

                // 15 real seconds at x600 is 9000 fake seconds, about two and a half hours, so at
                // least two restarts would have been due.
                Thread.Sleep(15000);
                Assert.False(run.Exits(0));
                Assert.DoesNotContain("Restarting program after", run.Log());
            }
        }

        [Fact]
        public void TurnsOffTheErrorReportingPopUp()
        {
            using (WatcherRun run = new WatcherRun())
            {
                run.SetRegistryValue(WatcherRun.ErrorReportingKey, "DontShowUI", "int", "0");
                run.Start(new Dictionary<String, String> { ["MxMCExecutablePath"] = Missing });

                Assert.True(run.Exits(30));
                Assert.Equal("1", run.RegistryValue(WatcherRun.ErrorReportingKey, "DontShowUI"));
                Assert.Contains("Registry key DontShowUI set to 1", run.Log());
            }
            using (WatcherRun run = new WatcherRun())
            {
                // Here only Disabled is seeded. The watcher still writes DontShowUI as 1 but
                // leaves Disabled at 0, so it changes only the one value.
                run.SetRegistryValue(WatcherRun.ErrorReportingKey, "Disabled", "int", "0");
                run.Start(new Dictionary<String, String> { ["MxMCExecutablePath"] = Missing });

                Assert.True(run.Exits(30));
                Assert.Equal("1", run.RegistryValue(WatcherRun.ErrorReportingKey, "DontShowUI"));
                Assert.Equal("0", run.RegistryValue(WatcherRun.ErrorReportingKey, "Disabled"));
            }
            using (WatcherRun run = new WatcherRun())
            {
                run.SetRegistryValue(WatcherRun.ErrorReportingKey, "DontShowUI", "int", "0");
                // With EnableWERDontShowUI off, the preset 0 stays and the log says nothing about
                // DontShowUI.
                run.Start(new Dictionary<String, String> { ["MxMCExecutablePath"] = Missing, ["EnableWERDontShowUI"] = "False" });

                Assert.True(run.Exits(30));
                Assert.Equal("0", run.RegistryValue(WatcherRun.ErrorReportingKey, "DontShowUI"));
                Assert.DoesNotContain("DontShowUI", run.Log());
            }
        }

        [Fact]
        public void RotatesItsOwnLogFiles()
        {
            using (WatcherRun run = new WatcherRun())
            {
                // Older logs 00 to 03 are seeded so that the shifts can be traced by their texts.
                String[] earlier = { "zero", "one", "two", "three" };
                for (int order = 0; order < earlier.Length; order++)
                {
                    File.WriteAllText(Path.Combine(run.Work, "test_log_0" + order + ".log"), earlier[order]);
                }
                // DontShowUI is preset to 0, which makes the watcher write the second of the two
                // messages.
                run.SetRegistryValue(WatcherRun.ErrorReportingKey, "DontShowUI", "int", "0");
                run.Start(new Dictionary<String, String>
                {
                    ["MxMCExecutablePath"] = Missing,
                    ["LogFileExtension"] = ".log",
                    ["MaxNumberOfLogFiles"] = "3",
                    ["LogFileMaxSizeBytes"] = "40",
                });

                // The start moves 00 to 01, then each of the two messages fills 00 past 40 bytes and
                // moves the files up again; what would go past 03 is deleted.
                Assert.True(run.Exits(30));
                Assert.Equal(new[] { "test_log_01.log", "test_log_02.log", "test_log_03.log" },
                    Directory.GetFiles(run.Work).Select(Path.GetFileName).OrderBy(name => name));
                // The exit message is written last, so after the final shift it is in 01, and the
                // earlier registry message is in 02.
                Assert.Contains("MxMC executable could not be found. Exiting.", run.Log(1, ".log"));
                Assert.Contains("Registry key DontShowUI set to 1", run.Log(2, ".log"));
                // "zero" ends in 03 after three shifts from 00, while "one", "two" and "three"
                // were pushed past 03 and deleted, since MaxNumberOfLogFiles is 3.
                Assert.Equal("zero", run.Log(3, ".log"));
            }
            using (WatcherRun run = new WatcherRun())
            {
                // File 00 is over the size and can't be moved onto 01.
                File.WriteAllText(Path.Combine(run.Work, "test_log_00.log"), new String('x', 100));
                // A folder with the name of file 01 blocks the move of 00 onto it.
                Directory.CreateDirectory(Path.Combine(run.Work, "test_log_01.log"));
                run.Start(new Dictionary<String, String>
                {
                    ["MxMCExecutablePath"] = Missing,
                    ["LogFileExtension"] = ".log",
                    ["LogFileMaxSizeBytes"] = "40",
                });

                Assert.True(run.Exits(30));
                // When the move fails, the watcher keeps writing into 00, so the error and the
                // later exit message both end up there.
                Assert.Contains("Log file could not be moved.", run.Log(0, ".log"));
                Assert.Contains("MxMC executable could not be found. Exiting.", run.Log(0, ".log"));
            }
        }
    }
}
