// Stand-in for System.Management.Automation.Runspaces (InitialSessionState, RunspaceFactory, Runspace) of the PowerShell hosting API.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public class InitialSessionState
    {
        internal List<string> Modules { get; private set; }

        protected InitialSessionState()
        {
            Modules = new List<string>();
        }

        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }

        public static InitialSessionState CreateDefault2()
        {
            return new InitialSessionState();
        }

        /// <summary>
        /// Same as CreateDefault in this stub; PowerShell's Create gives an empty session state
        /// with no commands.
        /// </summary>
        public static InitialSessionState Create()
        {
            return new InitialSessionState();
        }

        public void ImportPSModule(string[] name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Modules.AddRange(name);
        }
    }

    public enum RunspaceState { BeforeOpen, Opening, Opened, Closed, Closing, Broken, Disconnecting, Disconnected, Connecting }

    public sealed class PSVariableIntrinsics
    {
        private readonly Dictionary<string, object> variables_ = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal PSVariableIntrinsics()
        {
            variables_["Error"] = new ArrayList();
        }

        public object GetValue(string name)
        {
            object value;
            return variables_.TryGetValue(name, out value) ? value : null;
        }

        public void Set(string name, object value)
        {
            variables_[name] = value;
        }
    }

    public sealed class SessionStateProxy
    {
        private readonly PSVariableIntrinsics variables_ = new PSVariableIntrinsics();

        internal SessionStateProxy()
        {
        }

        public PSVariableIntrinsics PSVariable { get { return variables_; } }

        public object GetVariable(string name)
        {
            return variables_.GetValue(name);
        }

        public void SetVariable(string name, object value)
        {
            variables_.Set(name, value);
        }
    }

    public abstract class Runspace : IDisposable
    {
        internal Runspace()
        {
        }

        public abstract RunspaceState State { get; }

        public abstract SessionStateProxy SessionStateProxy { get; }

        public abstract InitialSessionState InitialSessionState { get; }

        internal abstract ExchangeCmdletHost Host { get; }

        public abstract void Open();

        public abstract void Close();

        public void Dispose()
        {
            Close();
        }
    }

    internal sealed class LocalRunspace : Runspace
    {
        private readonly InitialSessionState initialSessionState_;
        private readonly SessionStateProxy sessionStateProxy_ = new SessionStateProxy();
        private readonly ExchangeCmdletHost host_;
        private RunspaceState state_ = RunspaceState.BeforeOpen;

        internal LocalRunspace(InitialSessionState initialSessionState)
        {
            initialSessionState_ = initialSessionState ?? InitialSessionState.CreateDefault();
            host_ = new ExchangeCmdletHost(initialSessionState_);
        }

        public override RunspaceState State { get { return state_; } }

        public override SessionStateProxy SessionStateProxy { get { return sessionStateProxy_; } }

        public override InitialSessionState InitialSessionState { get { return initialSessionState_; } }

        internal override ExchangeCmdletHost Host
        {
            get
            {
                if (state_ != RunspaceState.Opened)
                {
                    throw new InvalidRunspaceStateException("Cannot perform operation because the runspace is not in the 'Opened' state. Current state of runspace is '" + state_ + "'.");
                }

                return host_;
            }
        }

        public override void Open()
        {
            if (state_ != RunspaceState.BeforeOpen)
            {
                throw new InvalidRunspaceStateException("Cannot open the runspace because it is not in the 'BeforeOpen' state.");
            }

            state_ = RunspaceState.Opened;
        }

        public override void Close()
        {
            state_ = RunspaceState.Closed;
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new LocalRunspace(null);
        }

        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new LocalRunspace(initialSessionState);
        }
    }

    public class InvalidRunspaceStateException : SystemException
    {
        public InvalidRunspaceStateException() { }

        public InvalidRunspaceStateException(string message) : base(message) { }
    }
}
