// Stand-in for Exchange (Online) remote PowerShell: the Exchange cmdlets, answered from the EWS stand-in's JSON store.
//
// Connect-ExchangeOnline -ConnectionUri https://<host>/PowerShell/ works on $EWS_STANDIN_DIR/<host>/, the
// same folder the EWS stand-in uses for https://<host>/EWS/Exchange.asmx (see StandInStore.cs of
// Microsoft.Exchange.WebServices). Mailboxes come from mailboxes.json; besides smtp, displayName, password
// an entry may carry recipientTypeDetails (default "UserMailbox"), externalDirectoryObjectId (default ""),
// guid (default: derived from the address) and admin (default true; false = the login has no Exchange admin
// role, so Add-MailboxPermission is not found). Groups come from an optional groups.json:
//   [{"identity": "Sales", "displayName": "Sales", "recipientTypeDetails": "MailUniversalDistributionGroup",
//     "members": ["alice@example.com", "bob@example.com"]}]
// (recipientTypeDetails as Exchange names them: RoleGroup, GroupMailbox, MailUniversalDistributionGroup,
// MailUniversalSecurityGroup).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation.Runspaces
{
    internal sealed class ExchangeCmdletHost
    {
        private readonly InitialSessionState initialSessionState_;
        private string storeDir_;
        private string host_;
        private JObject login_;

        internal ExchangeCmdletHost(InitialSessionState initialSessionState)
        {
            initialSessionState_ = initialSessionState;
        }

        private bool IsConnected { get { return storeDir_ != null; } }

        #region Pipeline

        private sealed class Token
        {
            internal string Kind;   // "param", "value", "block", "comma", "pipe"
            internal string Text;
        }

        internal Collection<PSObject> Invoke(List<Command> commands, PSDataCollection<ErrorRecord> errors)
        {
            List<Command> pipeline = new List<Command>();
            bool fromScript = false;
            try
            {
                foreach (Command command in commands)
                {
                    if (command.IsScript)
                    {
                        fromScript = true;
                        pipeline.AddRange(ParseScript(command.CommandText));
                    }
                    else
                    {
                        pipeline.Add(command);
                    }
                }
            }
            catch (RuntimeException ex)
            {
                errors.Add(ex.ErrorRecord);
                return new Collection<PSObject>();
            }

            List<PSObject> input = null;
            try
            {
                foreach (Command command in pipeline)
                {
                    input = Run(command, input, errors);
                }
            }
            catch (RuntimeException ex)
            {
                if (!fromScript)
                {
                    throw;
                }

                errors.Add(ex.ErrorRecord);
                return new Collection<PSObject>();
            }

            return new Collection<PSObject>(input ?? new List<PSObject>());
        }

        private static List<Command> ParseScript(string script)
        {
            List<Token> tokens = Tokenize(script);
            List<Command> commands = new List<Command>();
            int i = 0;
            while (i < tokens.Count)
            {
                if (tokens[i].Kind != "value")
                {
                    throw ParseError(script);
                }

                Command command = new Command(tokens[i].Text);
                i++;
                while (i < tokens.Count && tokens[i].Kind != "pipe")
                {
                    string name = null;
                    if (tokens[i].Kind == "param")
                    {
                        name = tokens[i].Text;
                        i++;
                        if (i >= tokens.Count || tokens[i].Kind == "param" || tokens[i].Kind == "pipe")
                        {
                            command.Parameters.Add(new KeyValuePair<string, object>(name, true));
                            continue;
                        }
                    }

                    List<object> values = new List<object>();
                    values.Add(TokenValue(tokens[i]));
                    i++;
                    while (i + 1 < tokens.Count && tokens[i].Kind == "comma")
                    {
                        values.Add(TokenValue(tokens[i + 1]));
                        i += 2;
                    }

                    command.Parameters.Add(new KeyValuePair<string, object>(name, values.Count == 1 ? values[0] : values.ToArray()));
                }

                commands.Add(command);
                i++;
            }

            return commands;
        }

        private static object TokenValue(Token token)
        {
            return token.Kind == "block" ? (object)new ScriptBlockText(token.Text) : token.Text;
        }

        private static List<Token> Tokenize(string script)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < script.Length)
            {
                char c = script[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '|')
                {
                    tokens.Add(new Token { Kind = "pipe" });
                    i++;
                }
                else if (c == ',')
                {
                    tokens.Add(new Token { Kind = "comma" });
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    // Double-quoted text is taken literally in this stub, apart from a doubled
                    // quote, while PowerShell expands variables and backtick escapes inside double
                    // quotes.
                    StringBuilder text = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= script.Length)
                        {
                            throw ParseError(script);
                        }

                        if (script[i] == c)
                        {
                            if (i + 1 < script.Length && script[i + 1] == c)
                            {
                                text.Append(c);
                                i += 2;
                                continue;
                            }

                            i++;
                            break;
                        }

                        text.Append(script[i]);
                        i++;
                    }

                    tokens.Add(new Token { Kind = "value", Text = text.ToString() });
                }
                else if (c == '{')
                {
                    int depth = 0;
                    int start = i;
                    for (; i < script.Length; i++)
                    {
                        if (script[i] == '{') depth++;
                        if (script[i] == '}' && --depth == 0) break;
                    }

                    if (i >= script.Length)
                    {
                        throw ParseError(script);
                    }

                    tokens.Add(new Token { Kind = "block", Text = script.Substring(start + 1, i - start - 1) });
                    i++;
                }
                else if (c == '-' && i + 1 < script.Length && char.IsLetter(script[i + 1]) && (i == 0 || char.IsWhiteSpace(script[i - 1])))
                {
                    int start = ++i;
                    while (i < script.Length && (char.IsLetterOrDigit(script[i]) || script[i] == '_')) i++;
                    string name = script.Substring(start, i - start);
                    if (i < script.Length && script[i] == ':')
                    {
                        // -Name:value
                        i++;
                        int valueStart = i;
                        while (i < script.Length && !char.IsWhiteSpace(script[i]) && script[i] != '|') i++;
                        tokens.Add(new Token { Kind = "param", Text = name });
                        tokens.Add(new Token { Kind = "value", Text = script.Substring(valueStart, i - valueStart) });
                    }
                    else
                    {
                        tokens.Add(new Token { Kind = "param", Text = name });
                    }
                }
                else
                {
                    int start = i;
                    while (i < script.Length && !char.IsWhiteSpace(script[i]) && script[i] != ',' && script[i] != '|') i++;
                    tokens.Add(new Token { Kind = "value", Text = script.Substring(start, i - start) });
                }
            }

            return tokens;
        }

        private static ParseException ParseError(string script)
        {
            ParseException ex = new ParseException("The script cannot be parsed: " + script);
            ex.SetErrorRecord("ParseException", ErrorCategory.InvalidArgument, script);
            return ex;
        }

        private sealed class ScriptBlockText
        {
            internal string Text;

            internal ScriptBlockText(string text)
            {
                Text = text;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        private static object Parameter(Command command, string name, int position = -1)
        {
            foreach (KeyValuePair<string, object> kv in command.Parameters)
            {
                // Parameter names must match in full here, while PowerShell also binds any
                // unambiguous prefix of a parameter name.
                if (kv.Key != null && string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Value;
                }
            }

            if (position >= 0)
            {
                List<object> positional = command.Parameters.Where(kv => kv.Key == null).Select(kv => kv.Value).ToList();
                if (position < positional.Count)
                {
                    return positional[position];
                }
            }

            return null;
        }

        private static IEnumerable<string> Strings(object value)
        {
            if (value == null)
            {
                return Enumerable.Empty<string>();
            }

            if (value is string)
            {
                return new[] { (string)value };
            }

            if (value is IEnumerable)
            {
                return ((IEnumerable)value).Cast<object>().Select(o => Convert.ToString(o));
            }

            return new[] { Convert.ToString(value) };
        }

        #endregion

        #region Cmdlets

        private List<PSObject> Run(Command command, List<PSObject> input, PSDataCollection<ErrorRecord> errors)
        {
            string name = command.CommandText.Trim();
            switch (name.ToLowerInvariant())
            {
                // Set-ExecutionPolicy changes nothing in this stub, unlike PowerShell, where it
                // sets the execution policy.
                case "set-executionpolicy":
                    return new List<PSObject>();
                case "select-object":
                case "select":
                    return SelectObject(command, input);
                case "where-object":
                case "where":
                case "?":
                    return WhereObject(command, input);
            }

            if (initialSessionState_.Modules.Count > 0)
            {
                switch (name.ToLowerInvariant())
                {
                    case "connect-exchangeonline":
                        return ConnectExchangeOnline(command, errors);
                    case "disconnect-exchangeonline":
                        storeDir_ = null;
                        login_ = null;
                        return new List<PSObject>();
                }
            }

            if (IsConnected)
            {
                switch (name.ToLowerInvariant())
                {
                    case "get-mailbox":
                        return GetMailbox(command, errors);
                    case "get-recipient":
                        return GetMailbox(command, errors).Concat(ReadGroups().Select(GroupObject)).ToList();
                    case "get-group":
                        // Get-Group ignores -Identity and its other parameters in this stub and
                        // returns every group; in Exchange, -Identity narrows the result.
                        return ReadGroups().Select(GroupObject).ToList();
                    case "get-rolegroupmember":
                    case "get-distributiongroupmember":
                    // -LinkType is ignored in this stub, while Exchange requires it for
                    // Get-UnifiedGroupLinks.
                    case "get-unifiedgrouplinks":
                        return GetGroupMembers(command, errors);
                    case "add-mailboxpermission":
                        if (login_ == null || login_["admin"] == null || (bool)login_["admin"])
                        {
                            return AddMailboxPermission(command, errors);
                        }
                        break;
                }
            }

            CommandNotFoundException notFound = new CommandNotFoundException(string.Format(
                "The term '{0}' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.", name));
            notFound.CommandName = name;
            notFound.SetErrorRecord("CommandNotFoundException", ErrorCategory.ObjectNotFound, name);
            throw notFound;
        }

        private List<PSObject> ConnectExchangeOnline(Command command, PSDataCollection<ErrorRecord> errors)
        {
            object uriValue = Parameter(command, "ConnectionUri");
            Uri uri = uriValue as Uri ?? (uriValue == null ? new Uri("https://outlook.office365.com/powershell-liveid/") : new Uri(uriValue.ToString()));
            string host = uri.Host;
            string baseDir = Environment.GetEnvironmentVariable("EWS_STANDIN_DIR");
            string dir = string.IsNullOrEmpty(baseDir) || string.IsNullOrEmpty(host) ? null : Path.Combine(baseDir, host.ToLowerInvariant());
            if (dir == null || !Directory.Exists(dir))
            {
                errors.Add(new ErrorRecord(new InvalidOperationException(string.Format(
                    "Connecting to remote server {0} failed with the following error message : The WinRM client cannot process the request because the server name cannot be resolved. For more information, see the about_Remote_Troubleshooting Help topic.", host)),
                    "ComputerNotFound,PSSessionOpenFailed", ErrorCategory.OpenError, uri));
                return new List<PSObject>();
            }

            string user;
            string password = null;
            PSCredential credential = Parameter(command, "Credential") as PSCredential;
            if (credential != null)
            {
                user = credential.GetNetworkCredential().UserName;
                password = credential.GetNetworkCredential().Password;
            }
            else
            {
                user = Convert.ToString(Parameter(command, "UserPrincipalName"));
                // Any non-empty -AccessToken is accepted without checking it, unlike Exchange
                // Online, which validates the token.
                if (string.IsNullOrEmpty(Convert.ToString(Parameter(command, "AccessToken"))))
                {
                    user = null;
                }
            }

            JObject entry = user == null ? null : ReadMailboxes(dir).FirstOrDefault(m => string.Equals((string)m["smtp"], user, StringComparison.OrdinalIgnoreCase));
            bool accepted = user != null &&
                (entry == null ? ReadAutoCreate(dir) : (credential == null || string.IsNullOrEmpty((string)entry["password"]) || (string)entry["password"] == password));
            if (!accepted)
            {
                errors.Add(new ErrorRecord(new UnauthorizedAccessException(string.Format(
                    "Connecting to remote server {0} failed with the following error message : Access is denied. For more information, see the about_Remote_Troubleshooting Help topic.", host)),
                    "AccessDenied,PSSessionOpenFailed", ErrorCategory.OpenError, uri));
                return new List<PSObject>();
            }

            storeDir_ = dir;
            host_ = host;
            login_ = entry;
            return new List<PSObject>();
        }

        private List<PSObject> GetMailbox(Command command, PSDataCollection<ErrorRecord> errors)
        {
            HashSet<string> types = new HashSet<string>(Strings(Parameter(command, "RecipientTypeDetails")), StringComparer.OrdinalIgnoreCase);
            string identity = Convert.ToString(Parameter(command, "Identity", 0));
            List<PSObject> mailboxes = ReadMailboxes(storeDir_).Select(MailboxObject)
                .Where(m => types.Count == 0 || types.Contains((string)m.Properties["RecipientTypeDetails"].Value))
                .Where(m => string.IsNullOrEmpty(identity) || Matches(m, identity))
                .ToList();
            if (!string.IsNullOrEmpty(identity) && mailboxes.Count == 0)
            {
                errors.Add(NotFound(identity));
            }

            int limit;
            object resultSize = Parameter(command, "ResultSize");
            if (resultSize != null && int.TryParse(resultSize.ToString(), out limit))
            {
                mailboxes = mailboxes.Take(limit).ToList();
            }

            return mailboxes;
        }

        private static bool Matches(PSObject recipient, string identity)
        {
            return new[] { "Identity", "PrimarySmtpAddress", "DisplayName", "Name", "Alias" }
                .Any(p => recipient.Properties[p] != null && string.Equals(Convert.ToString(recipient.Properties[p].Value), identity, StringComparison.OrdinalIgnoreCase));
        }

        private List<PSObject> GetGroupMembers(Command command, PSDataCollection<ErrorRecord> errors)
        {
            string identity = Convert.ToString(Parameter(command, "Identity", 0));
            JObject group = ReadGroups().FirstOrDefault(g => Matches(GroupObject(g), identity));
            if (group == null)
            {
                errors.Add(NotFound(identity));
                return new List<PSObject>();
            }

            List<JObject> mailboxes = ReadMailboxes(storeDir_);
            List<PSObject> members = new List<PSObject>();
            foreach (string smtp in Strings(group["members"] == null ? null : group["members"].Select(t => (string)t).ToArray()))
            {
                JObject entry = mailboxes.FirstOrDefault(m => string.Equals((string)m["smtp"], smtp, StringComparison.OrdinalIgnoreCase));
                if (entry != null)
                {
                    members.Add(MailboxObject(entry));
                }
                else
                {
                    JObject nested = ReadGroups().FirstOrDefault(g => string.Equals((string)g["identity"], smtp, StringComparison.OrdinalIgnoreCase));
                    members.Add(nested != null ? GroupObject(nested) : MailboxObject(new JObject { { "smtp", smtp }, { "recipientTypeDetails", "MailContact" } }));
                }
            }

            return members;
        }

        private List<PSObject> AddMailboxPermission(Command command, PSDataCollection<ErrorRecord> errors)
        {
            object identity = Parameter(command, "Identity", 0);
            object user = Parameter(command, "User");
            object accessRights = Parameter(command, "AccessRights");
            List<string> missing = new List<string>();
            if (identity == null) missing.Add("Identity");
            if (user == null) missing.Add("User");
            if (accessRights == null) missing.Add("AccessRights");
            if (missing.Count > 0)
            {
                ParameterBindingException ex = new ParameterBindingException(
                    "Cannot process command because of one or more missing mandatory parameters: " + string.Join(" ", missing) + ".");
                ex.ParameterName = missing[0];
                ex.SetErrorRecord("MissingMandatoryParameter,Add-MailboxPermission", ErrorCategory.InvalidArgument, null);
                throw ex;
            }

            PSObject mailbox = ReadMailboxes(storeDir_).Select(MailboxObject).FirstOrDefault(m => Matches(m, identity.ToString()));
            if (mailbox == null)
            {
                errors.Add(NotFound(identity.ToString()));
                return new List<PSObject>();
            }

            // Nothing is stored. The permission is only echoed back, while Exchange grants it on
            // the mailbox.
            PSObject permission = new PSObject();
            permission.Properties.Add(new PSNoteProperty("Identity", mailbox.Properties["Identity"].Value));
            permission.Properties.Add(new PSNoteProperty("User", user.ToString()));
            permission.Properties.Add(new PSNoteProperty("AccessRights", Strings(accessRights).ToArray()));
            permission.Properties.Add(new PSNoteProperty("InheritanceType", Convert.ToString(Parameter(command, "InheritanceType") ?? "All")));
            permission.Properties.Add(new PSNoteProperty("IsInherited", false));
            permission.Properties.Add(new PSNoteProperty("Deny", false));
            return new List<PSObject> { permission };
        }

        private static List<PSObject> SelectObject(Command command, List<PSObject> input)
        {
            List<string> properties = Strings(Parameter(command, "Property", 0)).ToList();
            List<PSObject> output = new List<PSObject>();
            foreach (PSObject item in input ?? new List<PSObject>())
            {
                if (properties.Count == 0)
                {
                    output.Add(item);
                    continue;
                }

                PSObject selected = new PSObject();
                foreach (string property in properties)
                {
                    PSPropertyInfo source = item.Properties[property];
                    selected.Properties.Add(new PSNoteProperty(source == null ? property : source.Name, source == null ? null : source.Value));
                }

                output.Add(selected);
            }

            object first = Parameter(command, "First");
            return first == null ? output : output.Take(Convert.ToInt32(first)).ToList();
        }

        /// <summary>
        /// Understands the filters the product writes: ("a", "b" -contains $_.Prop) and $_.Prop -eq 'a'.
        /// </summary>
        private static List<PSObject> WhereObject(Command command, List<PSObject> input)
        {
            string block = Convert.ToString(Parameter(command, "FilterScript", 0)).Trim();
            Match contains = Regex.Match(block, @"^\(?\s*\(?\s*((?:""[^""]*""|'[^']*')(?:\s*,\s*(?:""[^""]*""|'[^']*'))*)\s*\)?\s*-contains\s+\$_\.(\w+)\s*\)?$");
            Match equals = Regex.Match(block, @"^\(?\s*\$_\.(\w+)\s+-eq\s+(""[^""]*""|'[^']*')\s*\)?$");
            Func<PSObject, bool> predicate;
            if (contains.Success)
            {
                HashSet<string> values = new HashSet<string>(Regex.Matches(contains.Groups[1].Value, @"""([^""]*)""|'([^']*)'").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value), StringComparer.OrdinalIgnoreCase);
                string property = contains.Groups[2].Value;
                predicate = o => o.Properties[property] != null && values.Contains(Convert.ToString(o.Properties[property].Value));
            }
            else if (equals.Success)
            {
                string property = equals.Groups[1].Value;
                string value = equals.Groups[2].Value.Substring(1, equals.Groups[2].Value.Length - 2);
                predicate = o => o.Properties[property] != null && string.Equals(Convert.ToString(o.Properties[property].Value), value, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                // Any other filter is rejected as a parse error, while Where-Object in PowerShell
                // runs any script block.
                throw ParseError(block);
            }

            return (input ?? new List<PSObject>()).Where(predicate).ToList();
        }

        #endregion

        #region Store

        private ErrorRecord NotFound(string identity)
        {
            return new ErrorRecord(new InvalidOperationException(string.Format(
                "The operation couldn't be performed because object '{0}' couldn't be found on '{1}'.", identity, host_)),
                "ManagementObjectNotFoundException", ErrorCategory.ObjectNotFound, identity);
        }

        private static List<JObject> ReadMailboxes(string dir)
        {
            string path = Path.Combine(dir, "mailboxes.json");
            return File.Exists(path) ? JArray.Parse(File.ReadAllText(path, Encoding.UTF8)).OfType<JObject>().ToList() : new List<JObject>();
        }

        private static bool ReadAutoCreate(string dir)
        {
            string path = Path.Combine(dir, "store.json");
            if (!File.Exists(path))
            {
                return true;
            }

            JToken value = JObject.Parse(File.ReadAllText(path, Encoding.UTF8))["autoCreateMailboxes"];
            return value == null || (bool)value;
        }

        private List<JObject> ReadGroups()
        {
            string path = Path.Combine(storeDir_, "groups.json");
            return File.Exists(path) ? JArray.Parse(File.ReadAllText(path, Encoding.UTF8)).OfType<JObject>().ToList() : new List<JObject>();
        }

        private static PSObject MailboxObject(JObject entry)
        {
            string smtp = (string)entry["smtp"] ?? "";
            string alias = smtp.Contains("@") ? smtp.Substring(0, smtp.IndexOf('@')) : smtp;
            string displayName = (string)entry["displayName"] ?? alias;
            string guid = (string)entry["guid"];
            if (string.IsNullOrEmpty(guid))
            {
                using (MD5 md5 = MD5.Create())
                {
                    guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(smtp.ToLowerInvariant()))).ToString();
                }
            }

            PSObject mailbox = new PSObject();
            mailbox.Properties.Add(new PSNoteProperty("Identity", displayName));
            mailbox.Properties.Add(new PSNoteProperty("Name", displayName));
            mailbox.Properties.Add(new PSNoteProperty("Alias", alias));
            mailbox.Properties.Add(new PSNoteProperty("DisplayName", displayName));
            mailbox.Properties.Add(new PSNoteProperty("PrimarySmtpAddress", smtp));
            mailbox.Properties.Add(new PSNoteProperty("UserPrincipalName", smtp));
            mailbox.Properties.Add(new PSNoteProperty("RecipientType", "UserMailbox"));
            mailbox.Properties.Add(new PSNoteProperty("RecipientTypeDetails", (string)entry["recipientTypeDetails"] ?? "UserMailbox"));
            mailbox.Properties.Add(new PSNoteProperty("ExternalDirectoryObjectId", (string)entry["externalDirectoryObjectId"] ?? ""));
            mailbox.Properties.Add(new PSNoteProperty("Guid", guid));
            mailbox.Properties.Add(new PSNoteProperty("ArchiveStatus", entry["hasArchive"] != null && (bool)entry["hasArchive"] ? "Active" : "None"));
            return mailbox;
        }

        private static PSObject GroupObject(JObject entry)
        {
            string identity = (string)entry["identity"] ?? (string)entry["displayName"] ?? "";
            PSObject group = new PSObject();
            group.Properties.Add(new PSNoteProperty("Identity", identity));
            group.Properties.Add(new PSNoteProperty("Name", identity));
            group.Properties.Add(new PSNoteProperty("DisplayName", (string)entry["displayName"] ?? identity));
            group.Properties.Add(new PSNoteProperty("RecipientTypeDetails", (string)entry["recipientTypeDetails"] ?? "MailUniversalDistributionGroup"));
            group.Properties.Add(new PSNoteProperty("PrimarySmtpAddress", (string)entry["smtp"] ?? ""));
            group.Properties.Add(new PSNoteProperty("ExternalDirectoryObjectId", (string)entry["externalDirectoryObjectId"] ?? ""));
            return group;
        }

        #endregion
    }
}
