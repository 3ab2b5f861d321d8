using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

using Brametra.BusinessLogic;
using Brametra.DataAccess.Common;

namespace Brametra.UI.ConsoleApp {
  internal class NamedPipeStreamsProgram {

    private MailCopier mCopier;
    private Dictionary<string, BrametraMailbox> mMailboxes = new Dictionary<string, BrametraMailbox>();

    private NamedPipeClientStream mRequestClientStream;
    private NamedPipeClientStream mResponseClientStream;
    private BinaryReader mReader;
    private BinaryWriter mWriter;
    private bool mStop = false;

    private SynchronizedQueue<Command> commandQueue_ = new SynchronizedQueue<Command>();
    private SynchronizedQueue<string> returnQueue_ = new SynchronizedQueue<string>();

    XmlDocument responseXmlDoc = new XmlDocument();

    /// <summary>
    /// Both streams are closed here whichever way _Main ended, so the host sees the pipes close
    /// when this returns. Failures during close are only printed to the console.
    /// </summary>
    internal int Main(string requestPipeName, string responsePipeName) {
      int ret = _Main(requestPipeName, responsePipeName);
      try {
        if (mWriter != null) {
          mWriter.Close();
          mWriter = null;
        }
        if (mReader != null) {
          mReader.Close();
          mReader = null;
        }
      } catch (Exception ex) {
        Console.WriteLine(ex.ToString());
      }
      return ret;
    }

    internal int _Main(string requestPipeName, string responsePipeName) {
      string requestString;
      string commandName;

      if (!OpenNamedPipes(requestPipeName, responsePipeName))
        return 1;

      // Background thread, so it never keeps the process alive after Main returns.
      Thread processCommandThread = new Thread(ExecuteCommandProc);
      processCommandThread.IsBackground = true;
      processCommandThread.Start();

      try {
        // The main thread only reads and queues requests; all work except Stop runs on the command
        // thread. Stop is handled here so it can interrupt a long Connect or Download that is
        // still running there.
        while (!mStop) {
          requestString = ReadLine();

          // Answers to user-input requests are handed to the command thread that is waiting for them.
          if (ParseReturn(requestString) != null) {
            returnQueue_.Put(requestString);
            continue;
          }

          XmlNode requestNode = ParseRequest(requestString);
          if (requestNode == null)
            SendErrorAndThrow("Bad request");

          commandName = ExtractCommand(requestNode);
          // Stop bypasses the queue. The process exits only when the copier reports that it
          // stopped; otherwise the loop keeps reading requests.
          if (commandName == "Stop") {
            if (ExecuteStopCommand(requestNode))
              return 0;
          } else
            commandQueue_.Put(new Command(commandName, requestNode));
        }
      } catch (Exception) {
        return 1;
      }

      return 0;
    }

    private void ExecuteCommandProc() {
      while (!mStop) {
        // Get is expected to return null when the queue is empty. The one-second sleep then bounds
        // how often the thread polls, and so how late a queued command can start.
        Command command = commandQueue_.Get();
        if (command == null)
          Thread.Sleep(1000);
        else try {
          switch (command.Name) {
            // A command that returns false sets mStop, which ends both loops. The main thread sees
            // the flag only after its current blocking ReadLine returns.
            case "Init": if (!ExecuteInitCommand(command.Param)) mStop = true; break;
            case "Connect": if (!ExecuteConnectCommand(command.Param)) mStop = true; break;
            case "GetMailboxes": if (!ExecuteGetMailboxesCommand(command.Param)) mStop = true; break;
            // Download is always the last command: mStop is set whether it succeeded or not.
            case "Download": ExecuteDownloadCommand(command.Param); mStop = true; break;
            // An exception thrown here is caught below and sets mStop, which ends both loops.
            default: SendErrorAndThrow("Bad command: " + command); break;
          }
        } catch (Exception) {
          mStop = true;
        }
      }
    }

    /// <summary>
    /// The request pipe is connected before the response pipe, so the host must accept the
    /// connections in that order. Connect() with no timeout waits indefinitely for each one.
    /// </summary>
    private bool OpenNamedPipes(string requestPipeName, string responsePipeName) {
      try {
        mRequestClientStream = new NamedPipeClientStream(requestPipeName);
        mRequestClientStream.Connect();
        mReader = new BinaryReader(mRequestClientStream);
        mResponseClientStream = new NamedPipeClientStream(responsePipeName);
        mResponseClientStream.Connect();
        mWriter = new BinaryWriter(mResponseClientStream);
        return true;
      } catch (System.Exception ex) {
        Console.WriteLine(ex.ToString());
      }
      return false;
    }

    private bool ExecuteInitCommand(XmlNode node) {
      const string command = "Init";
      try {
        // Both checks run again below to build the message, so "A, B" lists exactly the packages
        // that are missing. A missing package is reported as an Error state but still returns
        // true, which keeps the process running.
        if (!RequiredSoftwareChecker.IsVisualCPP2010RedistributablePackageInstalled()
            || !RequiredSoftwareChecker.IsDotNetFramework4FullProfileInstalled()) {
          StringBuilder requiredSoftwareBuilder = new StringBuilder();
          if (!RequiredSoftwareChecker.IsVisualCPP2010RedistributablePackageInstalled()) {
            requiredSoftwareBuilder.Append(
                RequiredSoftwareChecker.GetNameForVisualCPP2010SP1RedistributablePackage());
          }
          if (!RequiredSoftwareChecker.IsDotNetFramework4FullProfileInstalled()) {
            if (requiredSoftwareBuilder.Length != 0) {
              requiredSoftwareBuilder.Append(", ");
            }
            requiredSoftwareBuilder.Append(
                RequiredSoftwareChecker.GetNameForDotNetFramework4FullProfile());
          }

          SendErrorState(
              command,
              String.Format(
                  "Required software must be installed: {0}",
                  requiredSoftwareBuilder.ToString()));
        } else {
          SendCompleteState(command);
        }
      } catch (Exception exception) {
        SendErrorState(command, exception.Message);
        return false;
      }

      return true;
    }

    BrametraConfig ParseInitParams(XmlNode node) {
      return null;
    }

    private bool ExecuteConnectCommand(XmlNode node) {
      const string command = "Connect";

      string logsDir;
      BrametraLogger.LoggingLevel loggingLevel;
      bool skipUndocumentedFolders;
      int taskId;
      string taskName;
      bool isRunTime;
      string appId, appVersion;
      string downloadMode;
      string supportCompany;
      // Returns null config after reporting "Bad params"; in practice SendErrorAndThrow throws
      // first, so a parse failure escapes this method and ends the command thread.
      BrametraConfig config = ParseConnectParams(node, out logsDir, out loggingLevel, out skipUndocumentedFolders, out taskId, out taskName, out isRunTime, out appId, out appVersion, out downloadMode, out supportCompany);
      XmlElement verElement = CreateXmlElement("brametra_version", Assembly.GetEntryAssembly().GetName().ToString());
      bool retry;
      // The loop repeats only after the user accepts an invalid certificate. A fresh MailCopier is
      // built for each attempt, with TrustAnyCertificate now set on the same config.
      do {
        retry = false;
        try {
          mCopier = new MailCopier(taskId, taskName, logsDir, loggingLevel, appId, appVersion, supportCompany, isRunTime);
          // The default download mode, "download_mailbox_items", selects the main mailbox only.
          // "download_all_items" selects both main and archive, and "download_archive_items"
          // selects only the archive.
          mCopier.DownloadMainMailbox = (downloadMode != "download_archive_items");
          mCopier.DownloadArchiveMailbox = (downloadMode == "download_archive_items") || (downloadMode == "download_all_items");
          mCopier.SkipUndocumentedFolders = skipUndocumentedFolders;
          mCopier.ConnectToSource(config, OnConnectProgress, isRunTime);
          SendCompleteState(command, verElement);
        } catch (BrametraStopException) {
          SendCompleteState(command, verElement);
          return false;
        } catch (BrametraCertificatIsInvalidException) {
          if (DoesUserAcceptCertificate()) {
            (config as EwsConfig).TrustAnyCertificate = true;
            retry = true;
          } else {
            SendErrorState(command, "The remote certificate is invalid according to the validation procedure.", verElement);
            return false;
          }
        } catch (BrametraException e) {
          if (e.ErrorCode.HasValue) {
            XmlElement errorElement = CreateXmlElement("response_code", e.ErrorCode.ToString());
            // AccessDenied is reported as Complete with its response code, and the process stays
            // alive so the host can send further commands.
            if (e.ErrorCode == BrametraError.AccessDenied) {
              SendCompleteState(command, verElement, errorElement);
              return true;
            }
            SendErrorState(command, e.Message, verElement, errorElement);
          } else {
            SendErrorState(command, e.Message, verElement);
          }
          return false;
        } catch (Exception error) {
          SendErrorState(command, error.Message, verElement);
          return false;
        }
      } while (retry);
      return true;
    }

    private bool ExecuteGetMailboxesCommand(XmlNode node) {
      // The dictionary is emptied on every call but never filled in this class.
      mMailboxes.Clear();
      try {
        Collection<UserMailbox> mailboxes;
        List<Group> groups;
        List<Group> securityGroups;
        mCopier.GetMailboxesAndGroups(out mailboxes, out groups, out securityGroups);
        XmlElement mailboxesElement = responseXmlDoc.CreateElement("mailboxes");
        XmlElement mailboxElement = null;
        foreach (UserMailbox mailbox in mailboxes) {
          mailboxElement = CreateXmlElement("mailbox", "");
          mailboxElement.AppendChild(CreateXmlElement("name", mailbox.Name));
          mailboxElement.AppendChild(CreateXmlElement("smtp_address", mailbox.SmtpAddress));
          mailboxElement.AppendChild(CreateXmlElement("recipient_type", mailbox.RecipientType));
          mailboxElement.AppendChild(CreateXmlElement("user_guid", mailbox.UserGuid));
          mailboxesElement.AppendChild(mailboxElement);
        }

        XmlElement groupsElement = responseXmlDoc.CreateElement("groups");
        XmlElement groupElement = null;
        foreach (Group group in groups) {
          groupElement = CreateXmlElement("group", "");
          groupElement.AppendChild(CreateXmlElement("identity", group.Identity));
          groupElement.AppendChild(CreateXmlElement("display_name", group.DisplayName));
          groupElement.AppendChild(CreateXmlElement("recipient_type_details", group.RecipientTypeDetails));
          groupsElement.AppendChild(groupElement);
        }

        XmlElement securityGroupsElement = responseXmlDoc.CreateElement("security_groups");
        XmlElement securityGroupElement = null;
        foreach (Group securityGroup in securityGroups) {
          securityGroupElement = CreateXmlElement("group", "");
          securityGroupElement.AppendChild(CreateXmlElement("identity", securityGroup.Identity));
          securityGroupElement.AppendChild(CreateXmlElement("display_name", securityGroup.DisplayName));
          securityGroupElement.AppendChild(CreateXmlElement("recipient_type_details", securityGroup.RecipientTypeDetails));
          securityGroupsElement.AppendChild(securityGroupElement);
        }

        SendState("Complete", "GetMailboxes", mailboxesElement, groupsElement, securityGroupsElement);
        return true;
      } catch (BrametraStopException) {
        return false;
      } catch (Exception err) {
        SendErrorState("GetMailboxes", err.Message);
        return true;
      }
    }

    private XmlElement CreateXmlElement(string name, string innerText = "") {
      XmlElement element = responseXmlDoc.CreateElement(name);
      // Null or empty text leaves the element empty, so a missing value and "" produce the same
      // XML.
      if (!String.IsNullOrEmpty(innerText))
        element.InnerText = innerText;
      return element;
    }

    private bool DoesUserAcceptCertificate() {
      string message1 = "There is a problem with this server's security certificate. Security certificate problems may indicate an attempt to fool you or intercept any data you send to the server. Do you accept this certificate?";

      XmlElement request_id = CreateXmlElement("request_id", "accepting_certificate");
      XmlElement request_type = CreateXmlElement("request_type", "yesno");
      XmlElement request_message = CreateXmlElement("message", message1);
      SendState("RequestUserInput", "Connect", request_id, request_type, request_message);

      // The host's answer is read by the main loop, which hands it over through returnQueue_.
      string returnString = ReadReturn();
      return ParseReturn(returnString) == "yes";
    }

    private string ReadReturn() {
      string returnString = null;
      while (!mStop && (returnString = returnQueue_.Get()) == null)
        Thread.Sleep(1000);
      return returnString;
    }

    private void SendErrorState(string command, string errorDescription, params XmlElement[] additionalParamsNodes) {
      XmlElement errorDescriptionNode = responseXmlDoc.CreateElement("error_description");
      // CR and LF are removed so the description stays on a single line, for example "a\r\nb"
      // becomes "ab".
      errorDescriptionNode.InnerText = errorDescription.Replace("\r", "").Replace("\n", "");
      var paramsList = new List<XmlElement>(additionalParamsNodes);
      paramsList.Insert(0, errorDescriptionNode);
      SendState("Error", command, paramsList.ToArray());
    }

    private void SendCompleteState(string command, params XmlElement[] additionalParamsNodes) {
      SendState("Complete", command, additionalParamsNodes);
    }

    private void SendState(string state, string command, params XmlElement[] additionalParamsNodes) {
      // Every response has the shape
      // <maillib_response><state/><command/>...extras</maillib_response>. All elements come from
      // one shared XmlDocument, and the two threads can both use it at once.
      XmlElement responseNode = responseXmlDoc.CreateElement("maillib_response");

      XmlElement stateNode = responseXmlDoc.CreateElement("state");
      stateNode.InnerText = state;
      XmlElement commandNode = responseXmlDoc.CreateElement("command");
      commandNode.InnerText = command;

      responseNode.AppendChild(stateNode);
      responseNode.AppendChild(commandNode);
      foreach (XmlElement node in additionalParamsNodes)
        responseNode.AppendChild(node);

      SendResponse(responseNode.OuterXml);
    }


    private void OnConnectProgress(CopyingProgressInformation progressInformation) {
      SendProgressState("Connect", ProgressInformationToXml(progressInformation));
    }

    private void SendProgressState(string command, XmlElement progressInformationNode) {
      SendState("Progress", command, progressInformationNode);
    }

    private BrametraConfig ParseConnectParams(XmlNode node, out string logsDir,
        out BrametraLogger.LoggingLevel level, out bool skipUndocumentedFolders,
        out int taskID, out string taskName, out bool isRunTime,
        out string appId, out string appVersion,
        out string downloadMode, out string supportCompany) {
      BrametraConfig config = null;

      // These defaults apply to any value set before a parse failure. With no log_level match the
      // level stays NONE, and that turns on EnableSessionLog below.
      logsDir = "";
      level = BrametraLogger.LoggingLevel.NONE;
      skipUndocumentedFolders = true;
      // The process id is the fallback task id if task_id is absent or unparsable.
      taskID = Process.GetCurrentProcess().Id;
      taskName = "";
      isRunTime = false;
      appId = "";
      appVersion = "";
      supportCompany = "";
      downloadMode = "download_mailbox_items";
      try {
        // An absolute path, so it is resolved against the request document root rather than
        // against the node passed in.
        XmlNode paramsNode = node.SelectSingleNode("/maillib_request/params");
        appId = paramsNode.SelectSingleNode("app_id").InnerText;
        appVersion = paramsNode.SelectSingleNode("app_version").InnerText;
        supportCompany = paramsNode.SelectSingleNode("support_company").InnerText;
        logsDir = paramsNode.SelectSingleNode("logs_dir").InnerText;
        string loggingLevel = paramsNode.SelectSingleNode("log_level").InnerText;
        skipUndocumentedFolders = Boolean.Parse(paramsNode.SelectSingleNode("skip_undocumented_folders").InnerText);
        taskID = Int32.Parse(paramsNode.SelectSingleNode("task_id").InnerText);
        taskName = paramsNode.SelectSingleNode("task_name").InnerText;
        isRunTime = Boolean.Parse(paramsNode.SelectSingleNode("is_run_time").InnerText);
        // Any unrecognised level text, including "DEBUG" or "", leaves the level at NONE.
        switch (loggingLevel) {
          case "ERROR": level = BrametraLogger.LoggingLevel.ERROR; break;
          case "WARNING": level = BrametraLogger.LoggingLevel.WARNING; break;
          case "INFO": level = BrametraLogger.LoggingLevel.INFO; break;
        }
        XmlNode sourceNode = paramsNode.SelectSingleNode("source_config");
        string type = sourceNode.SelectSingleNode("type").InnerText;
        switch (type) {
          case "EWS":
            config = ParseEwsConnectParams(sourceNode);
            // download_mode is read only for EWS sources. IMAP and PST keep
            // "download_mailbox_items".
            downloadMode = sourceNode.SelectSingleNode("download_mode").InnerText;
            (config as EwsConfig).IsRunTime = isRunTime;
            (config as EwsConfig).AppID = appId;
            break;
          case "IMAP":
            config = ParseImapConnectParams(sourceNode);
            (config as ImapConfig).AppID = appId;
            break;
          case "PST": config = ParsePstConnectParams(sourceNode); break;
          default:
            SendErrorAndThrow("Invalid source type: " + type);
            break;
        }
        // The bare catch also traps the CommunicationException from the inner SendErrorAndThrow,
        // so the host receives two error responses: the specific one, then "Bad params".
        config.SupportCompany = supportCompany;
      } catch {
        SendErrorAndThrow("Bad params");
      }
      if (config != null && level == BrametraLogger.LoggingLevel.NONE) {
        config.EnableSessionLog = true;
      }
      return config;
    }

    private BrametraConfig ParseEwsConnectParams(XmlNode par) {
      return ParseEwsConfig(par);
    }

    private EwsConfig ParseEwsConfig(XmlNode par) {
      EwsConfig config = new EwsConfig();
      try {
        // A missing required child makes SelectSingleNode return null, and the following InnerText
        // throws. Every element listed here must therefore be present, even if empty.
        config.SkipOverReadingErrors = true;
        config.Url = par.SelectSingleNode("url").InnerText;
        config.Version = par.SelectSingleNode("version").InnerText;
        config.EXOModulePath = par.SelectSingleNode("exo_module_path").InnerText;
        config.TrustAnyCertificate = Boolean.Parse(par.SelectSingleNode("trust_any_certificate").InnerText);
        config.DownloadRecoverableItems = Boolean.Parse(par.SelectSingleNode("download_recoverable_items").InnerText);
        config.Username = par.SelectSingleNode("username").InnerText;
        config.Password = par.SelectSingleNode("password").InnerText;
        config.UserGuid = par.SelectSingleNode("user_guid").InnerText;
        config.MultiUser = Boolean.Parse(par.SelectSingleNode("multi_user").InnerText);
        config.ewsOAuth2Credentials.AccessToken = par.SelectSingleNode("oauth2_access_token").InnerText;
        config.ewsOAuth2Credentials.RefreshToken = par.SelectSingleNode("oauth2_refresh_token").InnerText;
        config.ewsOAuth2Credentials.ClientId = par.SelectSingleNode("oauth2_client_id").InnerText;
        config.ewsOAuth2Credentials.ClientSecret = par.SelectSingleNode("oauth2_client_secret").InnerText;
        config.psOAuth2Credentials.AccessToken = par.SelectSingleNode("ps_oauth2_access_token").InnerText;
        config.psOAuth2Credentials.RefreshToken = par.SelectSingleNode("ps_oauth2_refresh_token").InnerText;
        config.graphOAuth2Credentials.AccessToken = par.SelectSingleNode("graph_oauth2_access_token").InnerText;
        config.graphOAuth2Credentials.RefreshToken = par.SelectSingleNode("graph_oauth2_refresh_token").InnerText;

        string endpointKind = par.SelectSingleNode("endpoint_kind").InnerText;
        // Any value other than "destination", including an empty one, is treated as a source.
        if (endpointKind == "destination") {
          config.EndpointKind = BrametraConfig.EndpointKinds.DestinationEndpointKind;
        } else {
          config.EndpointKind = BrametraConfig.EndpointKinds.SourceEndpointKind;
        }

        string domain = par.SelectSingleNode("domain").InnerText;
        // LDAP settings are created only when a domain is given, and they reuse the EWS username
        // and password.
        if (!String.IsNullOrEmpty(domain)) {
          config.LDAPSettings = new BrametraLDAPSettings();
          config.LDAPSettings.Domain = domain;
          config.LDAPSettings.Username = config.Username;
          config.LDAPSettings.Password = config.Password;
        }
        return config;
      } catch {
        SendErrorAndThrow("Invalid params");
        return null;
      }
    }

    private BrametraConfig ParseImapConnectParams(XmlNode par) {
      return ParseImapConfig(par);
    }

    private BrametraConfig ParseImapConfig(XmlNode par) {
      ImapConfig config = new ImapConfig();
      try {
        config.SkipOverReadingErrors = true;
        config.SkipOverSavingErrors = true;
        config.Url = par.SelectSingleNode("url").InnerText;
        config.Security = par.SelectSingleNode("security").InnerText;
        config.Port = Int32.Parse(par.SelectSingleNode("port").InnerText);
        config.Username = par.SelectSingleNode("username").InnerText;
        config.Password = par.SelectSingleNode("password").InnerText;
        string oauth2_access_token = par.SelectSingleNode("oauth2_access_token").InnerText;
        string oauth2_refresh_token = par.SelectSingleNode("oauth2_refresh_token").InnerText;
        // The result is discarded; the call only checks that the access token is valid base64. The
        // token itself is stored still encoded, while the refresh token is stored decoded as
        // ASCII.
        Convert.FromBase64String(oauth2_access_token);
        var rtbytes = Convert.FromBase64String(oauth2_refresh_token);
        config.OAuth2BearerToken = oauth2_access_token;
        config.OAuth2RefreshToken = Encoding.ASCII.GetString(rtbytes);
        // OAuth2 is chosen only when both tokens are non-empty. Otherwise the username and
        // password are used, and the client id and secret are not read.
        if (!String.IsNullOrEmpty(config.OAuth2BearerToken) && !String.IsNullOrEmpty(config.OAuth2RefreshToken)) {
          config.Authentication = "OAUTH2";
          config.ClientId = par.SelectSingleNode("oauth2_client_id").InnerText;
          config.ClientSecret = par.SelectSingleNode("oauth2_client_secret").InnerText;
        } else {
          config.Authentication = "Normal";
        }

        config.ProcessOAuth2UrlMethod = null;

        return config;
      } catch (Exception) {
        SendErrorAndThrow("Invalid params");
        return null;
      }
    }

    private BrametraConfig ParsePstConnectParams(XmlNode par) {
      try {
        // The second constructor argument is false for a source and true for a destination (see
        // ParsePstDestParams).
        return new PstConfig(par.SelectSingleNode("local_path").InnerText, false) {
          SkipOverReadingErrors = true,
          ClearDestination = false,
          ReadOnly = true,
          SkipHistoricalItems = Boolean.Parse(par.SelectSingleNode("skip_historical_items").InnerText),
          NetworkPath = par.SelectSingleNode("network_path").InnerText,
          NetworkUsername = par.SelectSingleNode("network_username").InnerText,
          NetworkPassword = par.SelectSingleNode("network_password").InnerText,
          NetworkDomain = par.SelectSingleNode("network_domain").InnerText,
          TargetMailboxes = ExtractTargetMailboxes(par)
        };
      } catch {
        SendErrorAndThrow("Invalid params");
        return null;
      }
    }

    public string ProcessOAuth2Url(string url) {
      // Blocks until the host replies on the request pipe. The reply arrives through the main loop
      // as in DoesUserAcceptCertificate.
      SendState("RequestAutorizationCode", "Connect", CreateXmlElement("url", url));
      string returnString = ReadReturn();
      return ParseReturn(returnString);
    }

    private string ExtractCommand(XmlNode node) {
      try {
        // A missing command element yields "", which the command thread then reports as a bad
        // command.
        return node.SelectSingleNode("/maillib_request/command").InnerText;
      } catch { }
      return "";
    }

    private void SendErrorAndThrow(string error) {
      StringBuilder builder = new StringBuilder();
      builder.Append("<maillib_response>");
      builder.Append("<error>");
      // The error text is inserted without XML escaping, so a '<' or '&' in it, for example from a
      // source type name, produces malformed XML.
      builder.Append(error);
      builder.Append("</error>");
      builder.Append("</maillib_response>");
      SendResponse(builder.ToString());
      // This always throws, so code after a call to it runs only if the exception is caught
      // locally.
      throw new CommunicationException(error);
    }

    private XmlNode ParseRequest(string request) {
      try {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(request);
        XmlNode node = xmlDoc.DocumentElement;
        // Only a root element named maillib_request is accepted. Anything else, or text that fails
        // to parse, returns null.
        if (node.Name != "maillib_request")
          return null;
        return node;
      } catch { }
      return null;
    }

    /// <summary>
    /// Returns the inner text of a &lt;return&gt; root, or null for any other or unparsable reply.
    /// A null never equals "yes", so it counts as declining.
    /// </summary>
    private string ParseReturn(string return_string) {
      try {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(return_string);
        XmlNode node = xmlDoc.DocumentElement;
        if (node.Name != "return")
          return null;
        return node.InnerText;
      } catch { }
      return null;
    }

    /// <summary>
    /// Mirror of ReadLine: writes the byte length first, then the payload, then flushes so the host
    /// is not left waiting on buffered data. For example "&lt;a/&gt;" goes out as the length 4
    /// followed by 4 bytes. The length counts bytes, not characters, so non-ASCII text still frames
    /// correctly.
    /// </summary>
    private void SendResponse(string response) {
      byte[] bytes = new UTF8Encoding().GetBytes(response);
      mWriter.Write(bytes.Length);
      mWriter.Write(bytes);
      mWriter.Flush();
    }

    private string ReadLine() {
      // Each message on either pipe is framed as a 4-byte little-endian length followed by that
      // many UTF-8 bytes. ReadBytes may return fewer bytes than asked for if the pipe closes, and
      // that short text then fails to parse as XML.
      int len = mReader.ReadInt32();
      byte[] bytes = mReader.ReadBytes(len);
      return new UTF8Encoding().GetString(bytes);
    }

    private void ExecuteDownloadCommand(XmlNode node) {
      BrametraConfig config = ParseDownloadParams(node);
      BrametraSimpleSearchFilter filter = CreateSimpleSearchFilter(node);
      // These two lookups are outside any catch. A missing element throws out of this method and
      // ends the command thread with no response sent.
      mCopier.DownloadPublicFolders = Boolean.Parse(node.SelectSingleNode("/maillib_request/params/download_public_folders").InnerText);
      mCopier.MailboxesSelectionKind = node.SelectSingleNode("/maillib_request/params/mailboxes_selection_kind").InnerText;
      Collection<UserMailbox> mailboxes = ExtractMailboxes(node);
      PstConfig pstConfig = config as PstConfig;
      if (pstConfig != null) {
        // For a PST destination the local path wins, and the network path is used only when the
        // local path is empty. The path then moves from FilePath to FolderPath.
        pstConfig.FolderPath = String.IsNullOrEmpty(pstConfig.FilePath) ? pstConfig.NetworkPath : pstConfig.FilePath;
        pstConfig.FilePath = null;
      }

      // A CSV destination gets headers only, without building a folder tree.
      if (config is CsvConfig) {
        mCopier.BuildSourceFolderTree = false;
        mCopier.DownloadMessageHeadersOnly = true;
      }

      try {
        if (filter != null)
          mCopier.SourceSimpleSearchFilter = filter;
        // Group selection kinds take precedence over the mailbox list. Plain mailbox copying runs
        // when the kind is all_mailboxes, when any mailboxes are listed, or when public folders
        // are requested. Otherwise CopyTo is called without a target list.
        if (mCopier.MailboxesSelectionKind == "all_groups"
            || mCopier.MailboxesSelectionKind == "all_groups_except"
            || mCopier.MailboxesSelectionKind == "selected_groups") {
          List<Group> groups = ExtractGroups(node.SelectNodes("/maillib_request/params/groups/group"));
          mCopier.CopyTo(config, OnDownloadProgress, groups);
        } else if (mCopier.MailboxesSelectionKind == "all_security_groups"
                   || mCopier.MailboxesSelectionKind == "selected_security_groups") {
          List<Group> securityGroups = ExtractGroups(node.SelectNodes("/maillib_request/params/security_groups/group"));
          mCopier.CopyTo(config, OnDownloadProgress, securityGroups);
        } else if (mCopier.MailboxesSelectionKind == "all_mailboxes" || mailboxes.Count > 0 || mCopier.DownloadPublicFolders)
          mCopier.CopyTo(config, OnDownloadProgress, mailboxes);
        else
          mCopier.CopyTo(config, OnDownloadProgress);

        var runResult = BuildRunResult();
        SendCompleteState("Download", runResult);
      } catch (BrametraStopException) {
        SendCompleteState("Download");
      } catch (Exception e) {
        // Partial results are still sent along with the error, so the host can see what finished
        // before the failure.
        var runResult = BuildRunResult();
        SendErrorState("Download", e.Message, runResult);
      }
    }

    private XmlElement BuildRunResult() {
      XmlElement notificationsNode = CreateXmlElement("notifications");
      foreach (Notification notification in mCopier.RunResult.Notifications) {
        notificationsNode.AppendChild(BuildNotificationNode(notification));
      }
      XmlElement mailboxesResultsNode = CreateXmlElement("mailboxes_results");
      foreach (MailboxResult mailboxResult in mCopier.RunResult.MailboxesResults) {
        XmlElement mailboxResultNode = CreateXmlElement("mailbox_result");
        mailboxResultNode.AppendChild(CreateXmlElement("name", mailboxResult.MailboxName));
        mailboxResultNode.AppendChild(CreateXmlElement("user_guid", mailboxResult.UserGuid));
        mailboxResultNode.AppendChild(CreateXmlElement("recipient_type", mailboxResult.RecipientType));
        mailboxResultNode.AppendChild(CreateXmlElement("bytes_downloaded", mailboxResult.BytesDownloaded.ToString()));
        mailboxResultNode.AppendChild(CreateXmlElement("items_downloaded", mailboxResult.ItemsDownloaded.ToString()));
        mailboxResultNode.AppendChild(CreateXmlElement("folders_downloaded", mailboxResult.FoldersDownloaded.ToString()));
        mailboxResultNode.AppendChild(CreateXmlElement("duration", mailboxResult.Duration.ToString()));
        mailboxResultNode.AppendChild(CreateXmlElement("throttled", mailboxResult.Throttled.ToString()));
        XmlElement mailboxNotificationsNode = CreateXmlElement("notifications");
        foreach (Notification notification in mailboxResult.Notifications) {
          mailboxNotificationsNode.AppendChild(BuildNotificationNode(notification));
        }
        mailboxResultNode.AppendChild(mailboxNotificationsNode);

        mailboxesResultsNode.AppendChild(mailboxResultNode);
      }

      XmlElement referenceDataNode = CreateXmlElement("reference_data");
      foreach (string logFile in mCopier.RunResult.LogFiles) {
        referenceDataNode.AppendChild(CreateXmlElement("log_file", logFile));
      }

      XmlElement runResultNode = CreateXmlElement("run_result");
      runResultNode.AppendChild(notificationsNode);
      runResultNode.AppendChild(mailboxesResultsNode);
      runResultNode.AppendChild(referenceDataNode);
      return runResultNode;
    }

    private XmlElement BuildNotificationNode(Notification notification) {
      string status = "";
      // Any status other than the three listed is sent as an empty status element.
      switch (notification.Status) {
        case MailboxResultStatus.Error: status = "error"; break;
        case MailboxResultStatus.Warning: status = "warning"; break;
        case MailboxResultStatus.Info: status = "info"; break;
      }
      XmlElement notificationNode = CreateXmlElement("notification");
      notificationNode.AppendChild(CreateXmlElement("status", status));
      notificationNode.AppendChild(CreateXmlElement("text", notification.Message));
      return notificationNode;
    }

    private void OnDownloadProgress(CopyingProgressInformation progressInformation) {
      SendProgressState("Download", ProgressInformationToXml(progressInformation));
    }

    private bool ExecuteStopCommand(XmlNode node) {
      // mCopier is null until a Connect has run, so a Stop that arrives before Connect throws
      // here. _Main then catches that and returns 1.
      return mCopier.Stop();
    }

    /// <summary>
    /// Sub-commands are single elements whose text is Pause, Resume or Stop. Anything unparsable or
    /// unknown is silently ignored.
    /// </summary>
    private void ReadAndExecuteSubcommand() {
      string subcommand = ReadLine();
      try {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(subcommand);
        string action = xmlDoc.DocumentElement.InnerText;
        switch (action) {
          case "Pause": mCopier.Pause(); break;
          case "Resume": mCopier.Resume(); break;
          case "Stop": mCopier.Stop(); break;
        }
      } catch { }
    }

    private XmlElement ProgressInformationToXml(CopyingProgressInformation pi) {
      XmlElement node = CreateXmlElement("progress_information");
      node.AppendChild(CreateXmlElement("message", pi.Message));
      node.AppendChild(CreateXmlElement("detail_message", pi.DetailMessage));

      // When SendMessageOnly is set, only the two message texts are sent, and the counters and
      // folder tree are left out.
      if (!pi.SendMessageOnly) {

        XmlElement mcNode = CreateXmlElement("mailboxes_counters");
        // The counters dictionaries must contain every key used here; a missing key throws from
        // the progress callback.
        mcNode.AppendChild(CreateXmlElement("total", pi.MailboxesCounters["total"].ToString()));
        mcNode.AppendChild(CreateXmlElement("processed", pi.MailboxesCounters["processed"].ToString()));
        mcNode.AppendChild(CreateXmlElement("failed", pi.MailboxesCounters["failed"].ToString()));

        XmlElement ddNode = CreateXmlElement("data_downloaded");
        // data_downloaded repeats the processed and failed mailbox counts under different names.
        ddNode.AppendChild(CreateXmlElement("mailboxes", pi.MailboxesCounters["processed"].ToString()));
        ddNode.AppendChild(CreateXmlElement("failed_mailboxes", pi.MailboxesCounters["failed"].ToString()));
        ddNode.AppendChild(CreateXmlElement("bytes", pi.DataDownloaded["bytes"].ToString()));
        ddNode.AppendChild(CreateXmlElement("items", pi.DataDownloaded["items"].ToString()));

        node.AppendChild(mcNode);
        node.AppendChild(ddNode);

        if (pi.Root != null)
          node.AppendChild(FolderInformationToXml(pi.Root));
      }

      return node;
    }

    /// <summary>
    /// Recurses through the whole folder tree on every progress update, so the message size grows
    /// with the number of folders.
    /// </summary>
    private XmlElement FolderInformationToXml(FolderCopyingProgressInformation fpi) {
      XmlElement itemsNode = CreateXmlElement("items");
      itemsNode.SetAttribute("total", fpi.TotalItemCount.ToString());
      itemsNode.SetAttribute("matched", fpi.MatchedItemCount.ToString());
      itemsNode.SetAttribute("read", fpi.ReadItemCount.ToString());
      itemsNode.SetAttribute("saved", fpi.SavedItemCount.ToString());
      itemsNode.SetAttribute("skipped", fpi.SkippedItemCount.ToString());

      XmlElement subtreeNode = CreateXmlElement("subtree");
      subtreeNode.SetAttribute("total", fpi.SubtreeTotalItemCount.ToString());
      subtreeNode.SetAttribute("matched", fpi.SubtreeMatchedItemCount.ToString());
      subtreeNode.SetAttribute("read", fpi.SubtreeReadItemCount.ToString());
      subtreeNode.SetAttribute("saved", fpi.SubtreeSavedItemCount.ToString());
      subtreeNode.SetAttribute("skipped", fpi.SubtreeSkippedItemCount.ToString());

      XmlElement subfoldersNode = CreateXmlElement("subfolders");
      foreach (KeyValuePair<string, FolderCopyingProgressInformation> dictItem in fpi.SubFolders) {
        subfoldersNode.AppendChild(FolderInformationToXml(dictItem.Value));
      }

      XmlElement folderNode = CreateXmlElement("folder");
      folderNode.SetAttribute("display_name", fpi.DisplayName);
      folderNode.SetAttribute("state", fpi.State.ToString());
      folderNode.SetAttribute("child_folder_count", fpi.ChildFolderCount.ToString());

      folderNode.AppendChild(itemsNode);
      folderNode.AppendChild(subtreeNode);
      folderNode.AppendChild(subfoldersNode);

      return folderNode;
    }

    private BrametraConfig ParseDownloadParams(XmlNode node) {
      try {
        XmlNode destNode = node.SelectSingleNode("/maillib_request/params")
          .SelectSingleNode("dest_config");
        string type = destNode.SelectSingleNode("type").InnerText;
        switch (type) {
          case "EWS": return ParseEwsDestParams(destNode);
          case "IMAP": return ParseImapDestParams(destNode);
          case "PST": return ParsePstDestParams(destNode);
          case "XML": return ParseXmlDestParams(destNode);
          case "CSV": return ParseCsvDestParams(destNode);
          default: SendErrorAndThrow("Invalid dest type: " + type); break;
        }
      } catch {
        SendErrorAndThrow("Bad params");
      }
      return null;
    }

    /// <summary>
    /// Missing child elements become null. An empty smtp_address is also turned into null, but
    /// other empty values are passed as "".
    /// </summary>
    private Collection<UserMailbox> ExtractMailboxes(XmlNode node) {
      Collection<UserMailbox> mailboxes = new Collection<UserMailbox>();
      XmlNodeList mailboxesNodes = node.SelectNodes("/maillib_request/params/mailboxes/mailbox");
      string name;
      string smtpAddress;
      string password;
      string recipientType;
      string userGuid;
      foreach (XmlNode mn in mailboxesNodes) {
        name = ExtractValue(mn, "name");
        smtpAddress = ExtractValue(mn, "smtp_address");
        password = ExtractValue(mn, "password");
        recipientType = ExtractValue(mn, "recipient_type");
        userGuid = ExtractValue(mn, "user_guid");
        mailboxes.Add(new UserMailbox(name, smtpAddress == "" ? null : smtpAddress, password, recipientType, userGuid));
      }

      return mailboxes;
    }

    private List<Group> ExtractGroups(XmlNodeList groups) {
      var result = new List<Group>();
      string identity;
      string displayName;
      string recipientTypeDetails;
      foreach (XmlNode groupNode in groups) {
        identity = ExtractValue(groupNode, "identity");
        displayName = ExtractValue(groupNode, "display_name");
        recipientTypeDetails = ExtractValue(groupNode, "recipient_type_details");
        result.Add(new Group(identity, displayName, recipientTypeDetails));
      }

      return result;
    }

    private Collection<TargetMailbox> ExtractTargetMailboxes(XmlNode node) {
      XmlNodeList targetMailboxesNodes = node.SelectNodes("target_mailboxes/mailbox");
      Collection<TargetMailbox> targetMailboxes = new Collection<TargetMailbox>();
      string filePath;
      string mailbox;
      foreach (XmlNode mn in targetMailboxesNodes) {
        filePath = ExtractValue(mn, "pst_file_path");
        mailbox = ExtractValue(mn, "mailbox");
        targetMailboxes.Add(new TargetMailbox(filePath, mailbox));
      }
      return targetMailboxes;
    }

    private BrametraSimpleSearchFilter CreateSimpleSearchFilter(XmlNode node) {
      try {
        BrametraSimpleSearchFilter ssf = new BrametraSimpleSearchFilter();
        XmlNodeList filterNodes = node.SelectNodes("/maillib_request/params/filters/filter");
        if (filterNodes == null || filterNodes.Count == 0)
          return null;
        foreach (XmlNode filter in filterNodes) {
          ParseSearchFilter(filter, ssf);
        }
        return ssf;
      } catch {
        SendErrorAndThrow("Bad filters");
      }
      return null;
    }

    private void ParseSearchFilter(XmlNode filter, BrametraSimpleSearchFilter ssf) {
      string filterName = filter.Attributes["name"].InnerText;
      // The name is checked before the "Created" alias is applied, so "Created" must itself be a
      // key in Filters.
      if (!ssf.Filters.ContainsKey(filterName)) {
        SendErrorAndThrow("Bad filter");
      }

      if (filterName == "Created")
        filterName = "SmartDateTime";

      BrametraSimpleSearchFilter.SimpleDateTimeFilter dtFilter = ssf.Filters[filterName] as BrametraSimpleSearchFilter.SimpleDateTimeFilter;
      if (dtFilter != null) {
        string on = ExtractValue(filter, "on");
        string after = ExtractValue(filter, "after");
        string before = ExtractValue(filter, "before");
        // At least one of on/after/before is required, and "on" excludes the other two. after and
        // before may be given together.
        if (String.IsNullOrEmpty(on) && String.IsNullOrEmpty(after) && String.IsNullOrEmpty(before)) {
          SendErrorAndThrow("Bad filter values");
        }
        if (!String.IsNullOrEmpty(on)) {
          if (!String.IsNullOrEmpty(after) || !String.IsNullOrEmpty(before)) {
            SendErrorAndThrow("Bad filter values");
          }
        }

        // Times use the form "yyyyMMdd HH:mm:ss", for example "20240131 23:59:00", and are read as
        // local time.
        if (!String.IsNullOrEmpty(on))
          dtFilter.On = DateTime.ParseExact(on, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        else {
          if (!String.IsNullOrEmpty(after))
            dtFilter.After = DateTime.ParseExact(after, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
          if (!String.IsNullOrEmpty(before))
            dtFilter.Before = DateTime.ParseExact(before, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }
      }
    }

    private string ExtractValue(XmlNode node, string tag) {
      // Unlike the direct SelectSingleNode(...).InnerText calls elsewhere, a missing element here
      // gives null instead of throwing.
      XmlNode n = node.SelectSingleNode(tag);
      return n == null ? null : n.InnerText;
    }

    private BrametraConfig ParseEwsDestParams(XmlNode par) {
      // ParseEwsConfig already reports and throws on bad input. The mapping reads below are not
      // wrapped, so their failures are caught by ParseDownloadParams as "Bad params".
      EwsConfig config = ParseEwsConfig(par);
      config.IsRunTime = true;
      // Taken from the copier created by Connect, so a Download sent without a Connect fails here.
      config.AppID = mCopier.ExternalAppId;
      XmlNode mappingSettings = par.SelectSingleNode("restore_folder_mapping_settings");
      if (mappingSettings != null) {
        config.RestoreFolderMappingOptions = new BrametraRestoreFolderMappingOptions();
        config.RestoreFolderMappingOptions.RestoreInPlaceArchives = Boolean.Parse(mappingSettings.SelectSingleNode("restore_in_place_archives").InnerText);

        // Any value other than "main_mailbox" restores into the mailbox itself. The two targets
        // below follow the same rule.
        if (mappingSettings.SelectSingleNode("in_place_archives_target").InnerText == "main_mailbox")
          config.RestoreFolderMappingOptions.InPlaceArchivesTarget = BrametraRestoreFolderMappingOptions.InPlaceArchivesTargets.INPLACE_ARCHIVES_MAIN_MAILBOX_TARGET;
        else
          config.RestoreFolderMappingOptions.InPlaceArchivesTarget = BrametraRestoreFolderMappingOptions.InPlaceArchivesTargets.INPLACE_ARCHIVES_MAILBOX_ITSELF;

        config.RestoreFolderMappingOptions.RestoreHistoricalItems = Boolean.Parse(mappingSettings.SelectSingleNode("restore_historical_items").InnerText);

        if (mappingSettings.SelectSingleNode("historical_items_target").InnerText == "main_mailbox")
          config.RestoreFolderMappingOptions.HistoricalItemsTarget = BrametraRestoreFolderMappingOptions.HistoricalItemsTargets.HISTORICAL_ITEMS_MAIN_MAILBOX_TARGET;
        else
          config.RestoreFolderMappingOptions.HistoricalItemsTarget = BrametraRestoreFolderMappingOptions.HistoricalItemsTargets.HISTORICAL_ITEMS_MAILBOX_ITSELF;

        config.RestoreFolderMappingOptions.RestoreRecoverableItems = Boolean.Parse(mappingSettings.SelectSingleNode("restore_recoverable_items").InnerText);

        if (mappingSettings.SelectSingleNode("recoverable_items_target").InnerText == "main_mailbox")
          config.RestoreFolderMappingOptions.RecoverableItemsTarget = BrametraRestoreFolderMappingOptions.RecoverableItemsTargets.RECOVERABLE_ITEMS_MAIN_MAILBOX_TARGET;
        else
          config.RestoreFolderMappingOptions.RecoverableItemsTarget = BrametraRestoreFolderMappingOptions.RecoverableItemsTargets.RECOVERABLE_ITEMS_MAILBOX_ITSELF;
      }
      return config;
    }

    private BrametraConfig ParseImapDestParams(XmlNode par) {
      return ParseImapConfig(par);
    }

    private BrametraConfig ParsePstDestParams(XmlNode par) {
      try {
        return new PstConfig(par.SelectSingleNode("local_path").InnerText, true) {
          PstPassword = par.SelectSingleNode("pst_password").InnerText,
          NetworkPath = par.SelectSingleNode("network_path").InnerText,
          NetworkUsername = par.SelectSingleNode("network_username").InnerText,
          NetworkPassword = par.SelectSingleNode("network_password").InnerText,
          NetworkDomain = par.SelectSingleNode("network_domain").InnerText,
          SkipOverReadingErrors = true,
          SkipOverSavingErrors = true,
          ClearDestination = false,
          DeleteItemsMissingOnSource = true,
          CreateReadmeFile = true
        };
      } catch {
        SendErrorAndThrow("Invalid params");
        return null;
      }
    }

    private BrametraConfig ParseXmlDestParams(XmlNode par) {
      try {
        XmlConfig config = new XmlConfig(par.SelectSingleNode("path").InnerText) {
          ReplacePropertyValues = Boolean.Parse(par.SelectSingleNode("replace_property_values").InnerText)
        };
        return config;
      } catch {
        SendErrorAndThrow("Invalid params");
        return null;
      }
    }

    private BrametraConfig ParseCsvDestParams(XmlNode par) {
      try {
        CsvConfig config = new CsvConfig();
        config.FolderPath = par.SelectSingleNode("path").InnerText;
        return config;
      } catch {
        SendErrorAndThrow("Invalid params");
        return null;
      }
    }
  }
}
