using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;

using Brametra.DataAccess.Common;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Wraps one PowerShell instance whose runspace has the Exchange Online module imported.
    /// OpenSession must run first, because it sets _config and creates _ps. After Dispose, only
    /// OpenSession makes the other methods usable again.
    /// </summary>
    public class ExchangePowerShellCmdletsExecutor : IDisposable
    {
        private BrametraLogger _logger;
        private EwsConfig _config;

        private PowerShell _ps = null;

        /// <summary>
        /// This is set to true only by DetermineConnectionUri for the outlook.office365.com host,
        /// and it is never reset. Until then, the group methods return empty lists.
        /// </summary>
        private bool _isOffice365 = false;

        public ExchangePowerShellCmdletsExecutor(BrametraLogger logger)
        {
            _logger = logger;
        }


        public Collection<UserMailbox> GetMailboxList()
        {
            _logger.LogDebug("Getting a mailbox list.");

            Clear();

            Collection<PSObject> users;
            try
            {
                users = _ps.AddCommand("Get-Mailbox").AddParameter("ResultSize", "Unlimited")
                    .AddParameter("RecipientTypeDetails", new string[] { "UserMailbox", "SharedMailbox" })
                    .AddCommand("Select-Object").AddParameter("Property", new string[] { "DisplayName", "PrimarySmtpAddress", "RecipientTypeDetails", "ExternalDirectoryObjectId" })
                    .Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Cannot get a list of the mailboxes: {ex}");
                throw new Exception($"Cannot get a list of the mailboxes: {ex.Message}");
            }

            // Non-terminating errors do not make Invoke throw; they only land here. Every record
            // is logged, and the first one becomes the exception message.
            if (_ps.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in _ps.Streams.Error)
                {
                    _logger.LogWarning(err.ToString());
                }

                throw new Exception($"Cannot get a list of the mailboxes: {_ps.Streams.Error[0].ToString()}.");
            }

            Collection<UserMailbox> retUsers = new Collection<UserMailbox>();
            foreach (var user in users)
            {
                // Every selected property must have a value. A null Value throws here and aborts
                // the whole list.
                retUsers.Add(new UserMailbox(
                    user.Properties["DisplayName"].Value.ToString(),
                    user.Properties["PrimarySmtpAddress"].Value.ToString(),
                    "",
                    user.Properties["RecipientTypeDetails"].Value.ToString(),
                    user.Properties["ExternalDirectoryObjectId"].Value.ToString()));
            }

            return retUsers;
        }


        public List<Group> GetGroups()
        {
            _logger.LogDebug("Getting a list of groups.");

            List<Group> retGroups = new List<Group>();

            if (!_isOffice365)
            {
                return retGroups;
            }

            Clear();

            Collection<PSObject> groups;
            try
            {
                groups = _ps.AddScript("Get-Group -ResultSize Unlimited | Select Identity, DisplayName, RecipientTypeDetails").Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Cannot get a list of groups: {ex}");
                throw new Exception($"Cannot get a list of groups: {ex.Message}");
            }

            if (_ps.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in _ps.Streams.Error)
                {
                    _logger.LogWarning(err.ToString());
                }

                throw new Exception($"Cannot get a list of groups: {_ps.Streams.Error[0].ToString()}.");
            }

			foreach (var group in groups)
			{
				retGroups.Add(new Group(
					group.Properties["Identity"].Value.ToString(),
					group.Properties["DisplayName"].Value.ToString(),
					group.Properties["RecipientTypeDetails"].Value.ToString()));
			}

			return retGroups;
        }


        public Collection<UserMailbox> GetGroupMembers(Group group)
        {
            _logger.LogDebug("Getting a list of mailboxes in given group.");

            Collection<UserMailbox> retUsers = new Collection<UserMailbox>();
            
            if (!_isOffice365)
            {
                return retUsers;
            }
            
            string script = "";
            // Doubling single quotes escapes them inside the single-quoted PowerShell literal
            // below. For example, Sales' Team becomes 'Sales'' Team'.
            string identity = group.Identity.Replace("'", "''");

            if (group.RecipientTypeDetails == "RoleGroup")
            {
                script = $"Get-RoleGroupMember '{identity}' -ResultSize Unlimited | " +
                         "Where {(\"UserMailbox\", \"SharedMailbox\" -contains $_.RecipientTypeDetails)} | " +
                         "Select DisplayName, PrimarySmtpAddress, RecipientTypeDetails, ExternalDirectoryObjectId";
            }
            else if (group.RecipientTypeDetails == "GroupMailbox")
            {
                script = $"Get-UnifiedGroupLinks '{identity}' -ResultSize Unlimited -LinkType Members | " +
                         "Where {(\"UserMailbox\", \"SharedMailbox\" -contains $_.RecipientTypeDetails)} | " +
                         "Select DisplayName, PrimarySmtpAddress, RecipientTypeDetails, ExternalDirectoryObjectId";
            }
            else if (group.RecipientTypeDetails == "MailUniversalDistributionGroup" || group.RecipientTypeDetails == "MailUniversalSecurityGroup")
            {
                script = $"Get-DistributionGroupMember '{identity}' -ResultSize Unlimited | " +
                         "Where {(\"UserMailbox\", \"SharedMailbox\" -contains $_.RecipientTypeDetails)} | " +
                         "Select DisplayName, PrimarySmtpAddress, RecipientTypeDetails, ExternalDirectoryObjectId";
            }

            // Group types other than the three handled above get no script. They yield an empty
            // list without touching the session.
            if (string.IsNullOrEmpty(script))
            {
                return retUsers;
            }

            Clear();

            Collection<PSObject> users;
            try
            {
                users = _ps.AddScript(script).Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Cannot get a list of the mailboxes in the group: {ex}");
                throw new Exception($"Cannot get a list of the mailboxes in the group: {ex.Message}");
            }

            if (_ps.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in _ps.Streams.Error)
                {
                    _logger.LogWarning(err.ToString());
                }

                throw new Exception($"Cannot get a list of the mailboxes in the group: {_ps.Streams.Error[0].ToString()}.");
            }

            foreach (var user in users)
            {
                retUsers.Add(new UserMailbox(
                    user.Properties["DisplayName"].Value.ToString(),
                    user.Properties["PrimarySmtpAddress"].Value.ToString(),
                    "",
                    user.Properties["RecipientTypeDetails"].Value.ToString(),
                    user.Properties["ExternalDirectoryObjectId"].Value.ToString()));
            }

            return retUsers;
        }


        /// <summary>
        /// AddCommand appends to the existing pipeline, and the error stream keeps earlier records.
        /// Without this reset, a call would rerun the previous commands and fail on old errors. The
        /// null check covers calls made before CreatePowerShell.
        /// </summary>
        private void Clear()
        {
            if (_ps != null)
            {
                _ps.Commands.Clear();
                _ps.Streams.Error.Clear();
            }
        }


        public void GetFullAccess(string mailbox)
        {
            _logger.LogDebug($"Getting a full access for '{mailbox}'.");

            Clear();
            try
            {
                // Grants the configured login, not the caller, full access to the given mailbox.
                _ps.AddCommand("Add-MailboxPermission")
                   .AddParameter("Identity", mailbox)
                   .AddParameter("User", _config.Username)
                   .AddParameter("AccessRights", "fullaccess")
                   .AddParameter("InheritanceType", "all")
                   .Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Cannot grant full access: {ex}");
                throw new Exception("Cannot grant full access: " + ex.Message);
            }

            if (_ps.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in _ps.Streams.Error)
                {
                    _logger.LogWarning(err.ToString());
                }

                throw new Exception($"Cannot grant full access: {_ps.Streams.Error[0].ToString()}.");
            }
        }


        public void CheckIfLoginHasExchangePermissions()
        {
            _logger.LogDebug("Check if the login has required permissions.");

            Clear();

            _ps.AddCommand("Add-MailboxPermission").Invoke();
        }


        private string DetermineConnectionUri()
        {
            _logger.LogDebug($"Determining a connection URI from '{_config.Url}'.");

            string uri = _config.Url.ToLower().Replace("https://", "").Replace("/ews/exchange.asmx", "");

            switch (uri)
            {
                case "outlook.office365.com":
                    _isOffice365 = true;
                    return "https://outlook.office365.com/powershell-liveid/";

                // This is a keyword compared against the stripped URL, not a host name.
                case "office365china":
                    return "https://partner.outlook.cn/PowerShell";

                default:
                    return $"https://{uri}/PowerShell/";
            }
        }


        public void OpenSession(EwsConfig config)
        {
            _logger.LogDebug("Creating a persistent connection to a remote computer.");

            _config = config;

            // This runs outside the retry wrapper, so a token refresh repeats only the connection,
            // not the module import.
            CreatePowerShell();
            CatchOAuth2AuthenticationException(() =>
            {
                CreateSession();
            });
        }


        private void CreatePowerShell()
        {
            _ps = PowerShell.Create();

            _logger.LogDebug("Changing the execution policy to RemoteSigned.");

            Clear();

            try
            {
                // Failure here is only logged at info level; the module import still proceeds.
                // Process scope applies to the whole process, so the runspace created below is
                // also covered.
                _ps.AddCommand("Set-ExecutionPolicy")
                    .AddParameter("Scope", "Process")
                    .AddParameter("ExecutionPolicy", "RemoteSigned")
                    .AddParameter("Force")
                    .Invoke();

                if (_ps.Streams.Error.Count > 0)
                {
                    foreach (var err in _ps.Streams.Error)
                    {
                        _logger.LogInfo(err.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogInfo(ex.Message);
            }

            _logger.LogDebug("Import Exchange Online Management module.");

            try
            {
                var iss = InitialSessionState.CreateDefault();
                iss.ImportPSModule(new[] { _config.EXOModulePath });

                var runspace = RunspaceFactory.CreateRunspace(iss);
                runspace.Open();

                // Module import problems during Open do not throw. They only show up in the
                // runspace's $Error variable. If that variable is not an ArrayList, no errors are
                // detected.
                object errorVariable = runspace.SessionStateProxy.PSVariable.GetValue("Error");
                _logger.LogDebug("Type of the Error variable is " + ((errorVariable == null) ? "null" : errorVariable.GetType().Name));
                var errors = errorVariable as System.Collections.ArrayList;
                if ((errors != null) && (errors.Count > 0))
                {
                    foreach (object error in errors)
                    {
                        _logger.LogWarning(error.ToString());
                    }
                    throw new Exception(errors[0].ToString());
                }

                // The runspace is attached only after the import has shown no errors.
                _ps.Runspace = runspace;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Cannot import the Exchange Online Management module: {ex}");
                throw;
            }
        }


        private void CreateSession()
        {
            string connectionUri = DetermineConnectionUri();

            _logger.LogDebug("Connect to Exchange Online PowerShell: " + connectionUri);

            Clear();

            var cmd = _ps.AddCommand("Connect-ExchangeOnline")
                   .AddParameter("ConnectionUri", new Uri(connectionUri));

            // Without a refresh token, the username and password are used. With one, an access
            // token is required. An empty token raises the OAuth exception, which makes
            // CatchOAuth2AuthenticationException refresh the tokens and retry.
            if (string.IsNullOrEmpty(_config.psOAuth2Credentials.RefreshToken))
            {
                cmd.AddParameter("Credential", CreateCredential());                
            }
            else
            {
                if (string.IsNullOrEmpty(_config.psOAuth2Credentials.AccessToken))
                {
                    throw new BrametraOAuth2AuthenticationException("Access token is empty.");
                }
                cmd.AddParameter("AccessToken", _config.psOAuth2Credentials.AccessToken).AddParameter("UserPrincipalName", _config.Username);
            }

            if (_config.TrustAnyCertificate)
            {
                var sessionOption = new PSSessionOption();
                sessionOption.SkipCACheck = true;
                sessionOption.SkipCNCheck = true;
                sessionOption.SkipRevocationCheck = true;

                cmd.AddParameter("PSSessionOption", sessionOption);
            }

            try
            {
                cmd.Invoke();
            }
            catch (Exception ex)
            {
                Exception tmpEx = ex;
                // Walks the whole inner-exception chain. An UnauthorizedAccessException at any
                // depth is treated as a token problem and triggers a refresh.
                while (tmpEx != null)
                {
                    if (tmpEx is UnauthorizedAccessException)
                    {
                        throw new BrametraOAuth2AuthenticationException(tmpEx.Message);
                    }
                    tmpEx = tmpEx.InnerException;
                }
                _logger.LogWarning($"Cannot connect to Exchange Online PowerShell: {ex}");
                throw new BrametraException($"Cannot connect to Exchange Online PowerShell: {ex.Message}", BrametraError.ErrorCannotConnectToExchangeOnlinePowerShell);
            }

            if (_ps.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in _ps.Streams.Error)
                {
                    // AccessDenied counts as a token problem only in OAuth mode. With a password,
                    // it is logged and ends in the generic exception below.
                    if (!string.IsNullOrEmpty(_config.psOAuth2Credentials.RefreshToken) && err.FullyQualifiedErrorId.Contains("AccessDenied"))
                    {
                        throw new BrametraOAuth2AuthenticationException(err.ToString());
                    }
                    // ComputerNotFound gets a distinct connection exception, so callers can tell
                    // an unreachable host from other failures.
                    if (err.FullyQualifiedErrorId.Contains("ComputerNotFound"))
                    {
                        throw new BrametraConnectionException("Fail to establish the connection to Exchange Online PowerShell.");
                    }
                    _logger.LogWarning($"{err.FullyQualifiedErrorId}: {err}");
                }

                // Any remaining error record fails the connection, even though each one was only
                // logged.
                throw new BrametraException($"Fail to establish the connection to Exchange Online PowerShell.", BrametraError.ErrorCannotConnectToExchangeOnlinePowerShell);
            }
        }


        /// <summary>
        /// Runs func, and on an OAuth failure retries it exactly once after refreshing the tokens.
        /// PowerShellAuth is tried first, then LegacyPowerShellAuth. If both fail, the original
        /// authentication exception is rethrown. A failure of the retry propagates unchanged.
        /// </summary>
        private void CatchOAuth2AuthenticationException(Action func)
        {
            try
            {
                func();
            }
            catch (BrametraOAuth2AuthenticationException ex1)
            {
                _logger.LogInfo("Updating EXO tokens...");

                try
                {
                    _config.psOAuth2Credentials.UpdateAccessToken(new PowerShellAuth(_logger));
                }
                catch (Exception)
                {
                    try
                    {
                        _config.psOAuth2Credentials.UpdateAccessToken(new LegacyPowerShellAuth(_logger));
                    }
                    catch
                    {
                        throw ex1;
                    }
                }

                _logger.LogInfo("EXO tokens have been updated.");

                func();
            }
        }


        private PSCredential CreateCredential()
        {
            _logger.LogDebug("Creating credential.");

            // Copies the password one character at a time into the SecureString. A null password
            // throws here.
            SecureString pwd = new SecureString();

            string password = _config.Password;

            for (int x = 0; x < password.Length; x++)
            {
                char c = password[x];
                pwd.AppendChar(c);
            }

            return new PSCredential(_config.Username, pwd);
        }


        public void CloseSession()
        {
            _logger.LogDebug("Disconnect the Exchange Online PowerShell.");

            Clear();
            try
            {
                _ps.AddCommand("Disconnect-ExchangeOnline").AddParameter("Confirm", false).Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"Cannot disconnect the Exchange Online PowerShell: {ex}");
                throw new Exception("Cannot disconnect the Exchange Online PowerShell: " + ex.Message);
            }

            if (_ps.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in _ps.Streams.Error)
                {
                    _logger.LogWarning(err.ToString());
                }

                throw new Exception($"Cannot disconnect: {_ps.Streams.Error[0].ToString()}.");
            }

            // Disposal happens only after a clean disconnect. If disconnecting throws, the caller
            // still has to call Dispose.
            Dispose();
        }


        /// <summary>
        /// The runspace assigned in CreatePowerShell is disposed explicitly, before the PowerShell
        /// instance. Nulling _ps makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            _config = null;

            if (_ps != null)
            {
                _ps.Runspace?.Dispose();
                _ps.Dispose();
                _ps = null;
            }
        }

    }
}
