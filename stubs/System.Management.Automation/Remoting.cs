// Stand-in for System.Management.Automation.Remoting (PSSessionOption) of the PowerShell hosting API.
using System;

namespace System.Management.Automation.Remoting
{
    public sealed class PSSessionOption
    {
        public bool SkipCACheck { get; set; }

        public bool SkipCNCheck { get; set; }

        public bool SkipRevocationCheck { get; set; }

        public TimeSpan OperationTimeout { get; set; }

        public TimeSpan OpenTimeout { get; set; }

        public PSSessionOption()
        {
            OperationTimeout = TimeSpan.FromMinutes(3);
            OpenTimeout = TimeSpan.FromMinutes(3);
        }
    }
}
