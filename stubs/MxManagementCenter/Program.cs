// Stand-in for the MxManagementCenter client, a host program that can't be had on this machine.
// Its native executable is named MxManagementCenter, so the watcher finds it by process name under
// Mono. When it starts it appends a line naming its process id to
// LocalApplicationData/Mobotix/MxManagementCenter.log, where the watcher backs up the client's log,
// then it runs until it is killed.
using System;
using System.IO;
using System.Threading;

String folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mobotix");
Directory.CreateDirectory(folder);
File.AppendAllText(Path.Combine(folder, "MxManagementCenter.log"),
    "MxManagementCenter stand-in started, process " + Environment.ProcessId + Environment.NewLine);
Thread.Sleep(Timeout.Infinite);
