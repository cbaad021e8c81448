// What a run installs: set from the switches or the wizard, written by Installer as agent.json.
using System;
using System.IO;

namespace Lormedor.AgentSetup
{
    class Options
    {
        public string ApiBase = "https://api.lormedor.com", Token, CustomerId, CustomerName,
            InstallDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "LORMEDOR", "IT Asset Agent");
        public bool Daily = true, AtLogon = true, RunNow = true;
    }
}
