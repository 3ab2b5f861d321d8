// Stand-in for the PowerShell hosting API of System.Management.Automation (PowerShell, PSCommand, PSObject, ErrorRecord, PSCredential, exceptions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;

namespace System.Management.Automation
{
    public enum ErrorCategory
    {
        NotSpecified = 0,
        OpenError = 1,
        InvalidArgument = 5,
        ObjectNotFound = 13,
        SecurityError = 18,
        ResourceUnavailable = 20,
        PermissionDenied = 28,
        InvalidOperation = 7,
        ConnectionError = 31
    }

    public class ErrorRecord
    {
        public Exception Exception { get; private set; }

        public string FullyQualifiedErrorId { get; private set; }

        public ErrorCategory Category { get; private set; }

        public object TargetObject { get; private set; }

        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            Exception = exception;
            FullyQualifiedErrorId = errorId ?? "";
            Category = errorCategory;
            TargetObject = targetObject;
        }

        public override string ToString()
        {
            return Exception.Message;
        }
    }

    public class RuntimeException : SystemException
    {
        private ErrorRecord errorRecord_;

        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }

        public RuntimeException(string message, Exception innerException) : base(message, innerException) { }

        public virtual ErrorRecord ErrorRecord
        {
            get { return errorRecord_ ?? (errorRecord_ = new ErrorRecord(this, GetType().Name, ErrorCategory.NotSpecified, null)); }
        }

        internal void SetErrorRecord(string errorId, ErrorCategory category, object target)
        {
            errorRecord_ = new ErrorRecord(this, errorId, category, target);
        }
    }

    public class CommandNotFoundException : RuntimeException
    {
        public string CommandName { get; set; }

        public CommandNotFoundException() { }

        public CommandNotFoundException(string message) : base(message) { }

        public CommandNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ParameterBindingException : RuntimeException
    {
        public string ParameterName { get; internal set; }

        public ParameterBindingException() { }

        public ParameterBindingException(string message) : base(message) { }

        public ParameterBindingException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ParseException : RuntimeException
    {
        public ParseException() { }

        public ParseException(string message) : base(message) { }
    }

    public sealed class PSCredential
    {
        public string UserName { get; private set; }

        public SecureString Password { get; private set; }

        public PSCredential(string userName, SecureString password)
        {
            // A null password is kept here; PowerShell's PSCredential throws ArgumentNullException
            // for it.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName");
            }

            UserName = userName;
            Password = password;
        }

        public NetworkCredential GetNetworkCredential()
        {
            string password = "";
            if (Password != null && Password.Length > 0)
            {
                IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(Password);
                try
                {
                    password = Marshal.PtrToStringUni(ptr);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }

            string user = UserName;
            string domain = "";
            int slash = user.IndexOf('\\');
            if (slash >= 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }

            return new NetworkCredential(user, password, domain);
        }
    }

    public abstract class PSMemberInfo
    {
        public string Name { get; protected set; }

        public abstract object Value { get; set; }
    }

    public abstract class PSPropertyInfo : PSMemberInfo
    {
    }

    public sealed class PSNoteProperty : PSPropertyInfo
    {
        private object value_;

        public PSNoteProperty(string name, object value)
        {
            Name = name;
            value_ = value;
        }

        public override object Value { get { return value_; } set { value_ = value; } }

        public override string ToString()
        {
            return Name + "=" + value_;
        }
    }

    public sealed class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly List<T> members_ = new List<T>();

        /// <summary>
        /// The member of that name (case-insensitive), or null.
        /// </summary>
        public T this[string name]
        {
            get { return members_.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// A member whose name is already present, ignoring case, is replaced here; PowerShell
        /// throws ExtendedTypeSystemException instead.
        /// </summary>
        public void Add(T member)
        {
            members_.RemoveAll(m => string.Equals(m.Name, member.Name, StringComparison.OrdinalIgnoreCase));
            members_.Add(member);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return members_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PSObject
    {
        private readonly PSMemberInfoCollection<PSPropertyInfo> properties_ = new PSMemberInfoCollection<PSPropertyInfo>();

        public PSObject()
        {
            BaseObject = this;
        }

        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; private set; }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return properties_; } }

        public override string ToString()
        {
            if (BaseObject != null && !ReferenceEquals(BaseObject, this))
            {
                return BaseObject.ToString();
            }

            return "@{" + string.Join("; ", properties_.Select(p => p.Name + "=" + p.Value)) + "}";
        }
    }

    public class PSDataCollection<T> : IList<T>
    {
        private readonly List<T> items_ = new List<T>();

        public T this[int index] { get { return items_[index]; } set { items_[index] = value; } }

        public int Count { get { return items_.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item) { items_.Add(item); }

        public void Clear() { items_.Clear(); }

        public bool Contains(T item) { return items_.Contains(item); }

        public void CopyTo(T[] array, int arrayIndex) { items_.CopyTo(array, arrayIndex); }

        public int IndexOf(T item) { return items_.IndexOf(item); }

        public void Insert(int index, T item) { items_.Insert(index, item); }

        public bool Remove(T item) { return items_.Remove(item); }

        public void RemoveAt(int index) { items_.RemoveAt(index); }

        public IEnumerator<T> GetEnumerator() { return items_.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class PSDataStreams
    {
        private readonly PSDataCollection<ErrorRecord> error_ = new PSDataCollection<ErrorRecord>();

        public PSDataCollection<ErrorRecord> Error { get { return error_; } }

        internal PSDataStreams()
        {
        }

        public void ClearStreams()
        {
            error_.Clear();
        }
    }

    /// <summary>
    /// One command of a pipeline with its parameters (name null = positional argument).
    /// </summary>
    public sealed class Command
    {
        public string CommandText { get; private set; }

        public bool IsScript { get; private set; }

        internal List<KeyValuePair<string, object>> Parameters { get; private set; }

        public Command(string command) : this(command, false)
        {
        }

        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
            Parameters = new List<KeyValuePair<string, object>>();
        }
    }

    public sealed class PSCommand
    {
        private readonly List<Command> commands_ = new List<Command>();

        public Collection<Command> Commands { get { return new Collection<Command>(commands_); } }

        internal List<Command> List { get { return commands_; } }

        public PSCommand AddCommand(string command)
        {
            commands_.Add(new Command(command));
            return this;
        }

        public PSCommand AddScript(string script)
        {
            commands_.Add(new Command(script, true));
            return this;
        }

        public PSCommand AddParameter(string parameterName, object value)
        {
            Last().Parameters.Add(new KeyValuePair<string, object>(parameterName, value));
            return this;
        }

        public PSCommand AddParameter(string parameterName)
        {
            return AddParameter(parameterName, true);
        }

        public PSCommand AddArgument(object value)
        {
            Last().Parameters.Add(new KeyValuePair<string, object>(null, value));
            return this;
        }

        private Command Last()
        {
            if (commands_.Count == 0)
            {
                throw new InvalidOperationException("A command is required to add a parameter. A command must be added to the PowerShell instance before adding a parameter.");
            }

            return commands_[commands_.Count - 1];
        }

        public void Clear()
        {
            commands_.Clear();
        }
    }

    public sealed class PowerShell : IDisposable
    {
        private readonly PSCommand commands_ = new PSCommand();
        private readonly PSDataStreams streams_ = new PSDataStreams();
        private Runspace runspace_;
        private bool ownsRunspace_;

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PSCommand Commands { get { return commands_; } }

        public PSDataStreams Streams { get { return streams_; } }

        public bool HadErrors { get; private set; }

        public Runspace Runspace
        {
            get
            {
                if (runspace_ == null)
                {
                    runspace_ = RunspaceFactory.CreateRunspace();
                    runspace_.Open();
                    ownsRunspace_ = true;
                }

                return runspace_;
            }
            set
            {
                runspace_ = value;
                ownsRunspace_ = false;
            }
        }

        public PowerShell AddCommand(string cmdlet)
        {
            commands_.AddCommand(cmdlet);
            return this;
        }

        public PowerShell AddScript(string script)
        {
            commands_.AddScript(script);
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            commands_.AddParameter(parameterName, value);
            return this;
        }

        public PowerShell AddParameter(string parameterName)
        {
            commands_.AddParameter(parameterName);
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            commands_.AddArgument(value);
            return this;
        }

        /// <summary>
        /// Runs the commands as one pipeline in the runspace. Commands added with AddCommand that
        /// cannot be found or bound throw; statements of a script write their errors to
        /// Streams.Error, as PowerShell does.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            if (commands_.List.Count == 0)
            {
                throw new InvalidOperationException("No commands are specified.");
            }

            int errorsBefore = streams_.Error.Count;
            Collection<PSObject> result = Runspace.Host.Invoke(commands_.List, streams_.Error);
            HadErrors = streams_.Error.Count > errorsBefore;
            return result;
        }

        /// <summary>
        /// Does nothing in this stub; PowerShell's Stop halts a running pipeline.
        /// </summary>
        public void Stop()
        {
        }

        public void Dispose()
        {
            if (ownsRunspace_ && runspace_ != null)
            {
                runspace_.Dispose();
            }

            runspace_ = null;
        }
    }
}
