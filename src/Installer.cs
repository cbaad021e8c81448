// Installs the agent into InstallDir with its settings, registry key and scheduled tasks; Uninstall
// undoes it. Each step is reported through log, and a failure throws.
using System;
using System.Diagnostics;
using System.IO;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace Lormedor.AgentSetup
{
    static class Installer
    {
        /// <summary>
        /// Task is a name prefix: appending DAILY or ONLOGON gives each task's full name, so
        /// Install and Uninstall must build the names the same way.
        /// </summary>
        const string Key = @"SOFTWARE\LORMEDOR\IT Asset Agent", Task = "LORMEDOR IT Asset Agent ";

        public static void Install(Options o, Action<string> log)
        {
            string exe = Path.Combine(o.InstallDir, "agent.exe");
            log("copy " + exe);
            Directory.CreateDirectory(o.InstallDir);
            // The source is the agent.exe beside the running setup; overwrite is true so a
            // reinstall replaces the old copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent.exe"), exe, true);
            // The whole Options object is written, Token included, so the agent reads its settings
            // from this file.
            File.WriteAllText(Path.Combine(o.InstallDir, "agent.json"), new JavaScriptSerializer().Serialize(o));
            using (var k = Registry.LocalMachine.CreateSubKey(Key)) k.SetValue("InstallDir", o.InstallDir);
            // A switched-off schedule becomes null and is skipped; the same word serves as the /SC
            // value and the name suffix, /F replaces an existing task, and the escaped quotes keep
            // a path with spaces as one /TR argument.
            foreach (var sc in new[] { o.Daily ? "DAILY" : null, o.AtLogon ? "ONLOGON" : null })
                if (sc != null) Schtasks(log, "/Create /F /TN \"" + Task + sc + "\" /SC " + sc + " /TR \"\\\"" + exe + "\\\"\"");
            if (o.RunNow) { log("run " + exe); Process.Start(exe); }
        }

        public static void Uninstall(Action<string> log)
        {
            string dir;
            // OpenSubKey returns null when the key is absent, so ?. turns a missing install into a
            // null dir and the throw below.
            using (var k = Registry.LocalMachine.OpenSubKey(Key)) dir = k?.GetValue("InstallDir") as string;
            if (dir == null) throw new Exception("not installed");
            // A task that /nodaily or /nologon left out is not there to delete.
            foreach (var sc in new[] { "DAILY", "ONLOGON" })
                try { Schtasks(log, "/Delete /F /TN \"" + Task + sc + "\""); } catch { }
            log("delete " + dir);
            // The registry key goes last, so if anything earlier throws, the key remains and
            // Uninstall can be run again.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Registry.LocalMachine.DeleteSubKeyTree(Key);
        }

        static void Schtasks(Action<string> log, string args)
        {
            log("schtasks " + args);
            // Runs schtasks directly and waits; a non-zero exit throws, which stops Install but is
            // swallowed by Uninstall's deletes.
            var p = Process.Start(new ProcessStartInfo("schtasks", args) { UseShellExecute = false });
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception("schtasks: exit code " + p.ExitCode);
        }
    }
}
