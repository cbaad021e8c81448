/*
 * Reads the command-line switches into a case-insensitive map, then takes one of three paths:
 * uninstall, silent install, or the interactive wizard. A silent install gets its setup token in
 * one of two ways: by enrolling with staff credentials through Api.Enroll, or directly from /token
 * and /customer. It then fills Options and passes them to Installer.Install along with a logger
 * that writes to a temp log file. The return value is the exit code: 0 success, 1 cancelled or
 * failed install, 2 failed uninstall, 64 missing arguments, 65 enrollment error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Lormedor.AgentSetup
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // args: /user=EMAIL /password=PASS     (staff silent install)
            //       /token=SETUP_TOKEN /customer=ID (recorded token install)
            //       /S  or /silent                 (no UI, silent install)
            //       /api=https://...               (override API base)
            //       /dir=PATH                      (install dir)
            //       /nodaily /nologon /norun
            //       /uninstall /S
            var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each argument becomes a key and a value, and a repeated switch keeps its last value.
            // For example, "--dir=C:\a=b" yields key "dir" with value "C:\a=b", because all
            // leading slashes and dashes are trimmed and the split happens at the first '='.
            foreach (var raw in args)
            {
                var s = raw.TrimStart('/', '-');
                int i = s.IndexOf('=');
                // Bare flags such as /S get an empty value, so the code tests for them with
                // ContainsKey and never reads their value.
                if (i < 0) { a[s] = ""; }
                else { a[s.Substring(0, i)] = s.Substring(i + 1); }
            }
            bool silent = a.ContainsKey("S") || a.ContainsKey("silent");

            if (a.ContainsKey("uninstall"))
            {
                // Only an explicit Yes proceeds; any other answer exits with 1 before anything is
                // removed.
                if (!silent)
                {
                    Application.EnableVisualStyles();
                    if (MessageBox.Show("ต้องการถอนการติดตั้ง LORMEDOR IT Asset Agent ใช่ไหม?", "LORMEDOR IT Asset Agent",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return 1;
                }
                var log = new StringBuilder();
                try { Installer.Uninstall(s => { log.AppendLine(s); }); }
                catch (Exception ex)
                {
                    if (!silent) MessageBox.Show(ex.Message, "LORMEDOR IT Asset Agent");
                    return 2;
                }
                if (!silent) MessageBox.Show("ถอนการติดตั้งเรียบร้อย", "LORMEDOR IT Asset Agent",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 0;
            }

            if (silent)
            {
                var opt = new Options();
                if (a.ContainsKey("api")) opt.ApiBase = a["api"];

                if (a.ContainsKey("user") && a.ContainsKey("password"))
                {
                    try
                    {
                        var er = Api.Enroll(opt.ApiBase, a["user"], a["password"],
                                            a.ContainsKey("customer") ? a["customer"] : null);
                        // An empty token means the account could not be tied to a customer without
                        // /customer, so the run stops with the usage exit code 64.
                        if (string.IsNullOrEmpty(er.Token))
                        {
                            Console.Error.WriteLine("staff account: add /customer=ID");
                            return 64;
                        }
                        opt.Token = er.Token; opt.CustomerId = er.CustomerId; opt.CustomerName = er.CustomerName;
                    }
                    catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 65; }
                }
                else if (a.ContainsKey("token") && a.ContainsKey("customer"))
                {
                    // The "#" prefix marks a placeholder name, which the lookup inside the logging
                    // block may later replace.
                    opt.Token = a["token"]; opt.CustomerId = a["customer"]; opt.CustomerName = "#" + opt.CustomerId;
                }
                else { Console.Error.WriteLine("need /user= /password= (or /token= /customer=)"); return 64; }

                if (a.ContainsKey("dir")) opt.InstallDir = a["dir"];
                opt.Daily   = !a.ContainsKey("nodaily");
                opt.AtLogon = !a.ContainsKey("nologon");
                opt.RunNow  = !a.ContainsKey("norun");
                string log = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lormedor-it-agent-setup.log");

                try
                {
                    // The log is overwritten on each run and is written as UTF-8 without a
                    // byte-order mark.
                    using (var lg = new System.IO.StreamWriter(log, false, new UTF8Encoding(false)))
                    {
                        try
                        {
                            // The name is replaced only when a listed customer's Id matches
                            // exactly. A failed lookup is only logged and does not stop the
                            // install.
                            if (opt.CustomerName.StartsWith("#"))
                                foreach (var c in Api.Customers(opt.ApiBase, opt.Token))
                                    if (c.Id == opt.CustomerId) opt.CustomerName = c.Name;
                        }
                        catch (Exception e) { lg.WriteLine("customer lookup: " + e.Message); }
                        // The writer is flushed after every line so the log keeps progress even if
                        // Install throws partway through.
                        Installer.Install(opt, s => { lg.WriteLine(s); lg.Flush(); });
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    // The using block has already disposed the writer by this point, so the file
                    // is free to append to.
                    System.IO.File.AppendAllText(log, "ERROR: " + ex.Message + Environment.NewLine);
                    return 1;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new WizardForm());
            return 0;
        }
    }
}
