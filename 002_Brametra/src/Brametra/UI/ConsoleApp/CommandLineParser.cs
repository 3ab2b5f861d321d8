using System;
using System.Collections.Generic;
using System.Text;
using Brametra.DataAccess.Common;

namespace Brametra.UI.ConsoleApp
{
	class CommandLineParser
	{
		#region Properties

		BrametraConfig source_config__;
		public BrametraConfig SourceConfig
		{
			get { return source_config__; }
			set { source_config__ = value; }
		}

		BrametraConfig dest_config__;
		public BrametraConfig DestConfig
		{
			get { return dest_config__; }
			set { dest_config__ = value; }
		}

		int task_number_;
		public int TaskNumber
		{
			get { return task_number_; }
		}

		bool verbose_output_;
		public bool VerboseOutput
		{
			get { return verbose_output_; }
		}

		bool compare_;
		public bool Compare
		{
			get { return compare_; }
		}

		bool download_main_mailbox_;
		public bool DownloadMainMailbox
		{
			get { return download_main_mailbox_; }
		}

		bool download_archive_mailbox_;
		public bool DownloadArchiveMailbox
		{
			get { return download_archive_mailbox_; }
		}

		bool download_public_folders_;
		public bool DownloadPublicFolders
		{
			get { return download_public_folders_; }
		}

		bool get_mailboxes_list_;
		public bool GetMailboxesList
		{
			get { return get_mailboxes_list_; }
		}

		string src_mailboxes_;
		public string SrcMailboxes
		{
			get { return src_mailboxes_; }
		}

		#endregion

		bool enable_debug_log_;

		#region Source

		string src_type_;

		string src_url_;

		string src_user_;

		string src_password_;

		string src_exchange_version_ = "Exchange2013_SP1";

		bool src_trust_any_certificate_;

		string src_authentication_ = "Normal";
		string src_security_ = "SSL/TLS";
		/// <summary>
		/// Default port for IMAP over SSL/TLS, which matches the default security setting.
		/// </summary>
		int src_port_ = 993; // Secure IMAP

		string src_path_;

		bool skip_over_reading_errors_;

		#endregion

		#region Destination

		string dest_type_;

		string dest_url_;

		string dest_user_;

		string dest_password_;

		string dest_exchange_version_ = "Exchange2013_SP1";
		string target_mailbox_ = "";
		bool dest_trust_any_certificate_;

		string dest_authentication_ = "Normal";
		string dest_security_ = "SSL/TLS";
		int dest_port_ = 993; // Secure IMAP

		string dest_path_;

		string dest_public_folders_path_;

		bool import_contact_and_calendar_items_;
		bool clear_destination_;
		bool skip_over_saving_errors_;

		// PST settings.
		bool skip_historical_items_;
		bool replace_property_values_;

		#endregion

		#region Filter

		readonly List<string> filters_ = new List<string>();

		BrametraSimpleSearchFilter simple_search_filter_;

		#endregion

		#region HTTP proxy

		string http_proxy_hostname_;

		int http_proxy_port_ = 3128;

		string http_proxy_username_;

		string http_proxy_password_;

		#endregion

		#region SOCKS proxy

		string socks_proxy_hostname_;

		int socks_proxy_version_ = 5;

		int socks_proxy_port_ = 1080;

		string socks_proxy_username_;

		string socks_proxy_password_;

		#endregion

		// https://code.google.com/p/ndesk-options/
		internal bool Parse(string[] args)
		{
			SourceConfig = null;
			DestConfig = null;
			download_main_mailbox_ = false;
			download_archive_mailbox_ = false;
			download_public_folders_ = false;

			bool show_help = false;
			Mono.Options.OptionSet p = new Mono.Options.OptionSet()
				.Add<int>("task_number=", "the task number. This must be integer.",
					 v => task_number_ = v)

				.Add("download_main_mailbox", "download main mailbox. This may be set for EWS, must be set for IMAP, PST.",
					v => download_main_mailbox_ = v != null)
				.Add("download_archive_mailbox", "download archive mailbox. This may be set for EWS sources only.",
					v => download_archive_mailbox_ = v != null)
				.Add("download_public_folders", "download public folders. This may be set for EWS sources only. This option must not be set if --src_mailboxes is set.",
					v => download_public_folders_ = v != null)
				 .Add("get_mailboxes_list", "This may be set for EWS sources only.",
					v => get_mailboxes_list_ = v != null)

				.Add("src_type=", "the type of source. This must be one of EWS, IMAP, PST.",
					 v => src_type_ = v)
				.Add("src_url=", "the URL of the source. This must be set for EWS and IMAP sources.",
					 v => src_url_ = v)
				.Add("src_user=", "the user to connect to the source. This must be set for EWS and IMAP sources.",
					 v => src_user_ = v)
				.Add("src_password=", "the password of the user to connect to the source. This must be set for EWS and IMAP sources.",
					 v => src_password_ = v)
				.Add("src_exchange_version=", "the Exchange release version. This must be one of: Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1, Exchange2016. This may be set for EWS sources only. Default is Exchange2013_SP1. ",
					v => src_exchange_version_ = v)
				.Add("src_trust_any", "indicating whether the data serice should trust any sertificate.\nThis may be set for EWS sources only.",
					 v => src_trust_any_certificate_ = v != null)
				.Add("src_mailboxes=", "the mailboxes to download separated by comma. This may be set for EWS sources only.\nUse --get_mailboxes_list option to retrive a list of available mailboxes.\nUse 'all' to download email from all available mailboxes.",
					 v => src_mailboxes_ = v)
				.Add("src_security=", "the connection security. This must be of: None, STARTTLS, SSL/TLS. Default is SSL/TLS.\nThis may be set for IMAP sources only.",
					 v => src_security_ = v)
				.Add<int>("src_port=", "the port number. This must be integer. Default is 993.\nThis may be set for IMAP sources only.",
					 v => src_port_ = v)

				.Add("src_path=", "the path of the file. This must be set for PST sources only.",
					 v => src_path_ = v)

				.Add("skip_reading_errors", "indicating whether the reading errors should be ignored.",
					 v => skip_over_reading_errors_ = v != null)

				.Add("enable_debug_log", "indicating whether the debug log should be created.",
					 v => enable_debug_log_ = v != null)
				.Add("verbose_output", "indicating whether the entire folder tree should be drawn.",
					 v => verbose_output_ = v != null)
				.Add("compare", "compare the source with the destination instead of copying.",
					 v => compare_ = v != null)

				.Add("filter=", "the filter. Please see REMARKS below.",
					 v => filters_.Add(v))

				.Add("dest_type=", "the type of destination. This must be one of EWS, IMAP, PST, XML, CSV.",
					 v => dest_type_ = v)
				.Add("dest_url=", "the URL of the destination. This must be set for EWS and IMAP destinations.",
					 v => dest_url_ = v)
				.Add("dest_user=", "the user to connect to the source. This must be set for EWS and IMAP destinations.",
					 v => dest_user_ = v)
				.Add("dest_password=", "the password of the user to connect to the source. This must be set for EWS and IMAP destinations.",
					 v => dest_password_ = v)
				.Add("dest_exchange_version=", "the Exchange release version. This must be one of: Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1, Exchange2016. This may be set for EWS destinations only. Default is Exchange2013_SP1. ",
					v => dest_exchange_version_ = v)
				.Add("dest_trust_any", "indicating whether the data serice should trust any sertificate.\nThis may be set for EWS destinations only.",
					 v => dest_trust_any_certificate_ = v != null)
				.Add("target_mailbox=", "the target mailbox. This may be set for EWS destinations only.",
					 v => target_mailbox_ = v)
				.Add("dest_security=", "the connection security. This must be of: None, STARTTLS, SSL/TLS. Default is SSL/TLS.\nThis may be set for IMAP destinations only.",
					 v => dest_security_ = v)
				.Add<int>("dest_port=", "the port number. This must be integer. Default is 993.\nThis may be set for IMAP destinations only.",
					 v => dest_port_ = v)
				.Add("import_contacts_and_appointments", "indicating whether the contact and calendar items should be imported. This may be set for IMAP destinations only.",
					 v => import_contact_and_calendar_items_ = v != null)

				.Add("dest_path=", "the path to a folder.",
					 v => dest_path_ = v)
				.Add("dest_public_folders_path=", "the path to a folder for public folders. This must be set for PST destinations when --download_public_folders is set.",
					 v => dest_public_folders_path_ = v)
				.Add("clear_destination", "indicating whether the destination data service should be cleared.",
					 v => clear_destination_ = v != null)
				.Add("skip_saving_errors", "indicating whether the saving errors should be ignored.",
					 v => skip_over_saving_errors_ = v != null)

				.Add("skip_historical_items", "indicating whether the saving errors should be ignored.",
					 v => skip_historical_items_ = v != null)
				.Add("replace_property_values", "indicating whether the values of some properties should be replaced with 'XXXXXXXX'.",
					 v => replace_property_values_ = v != null)

				.Add("http_proxy_hostname=", "hostname of HTTP proxy.",
					 v => http_proxy_hostname_ = v)
				.Add<int>("http_proxy_port=", "the port number of HTTP proxy.",
					 v => http_proxy_port_ = v)
				.Add("http_proxy_username=", "username for HTTP proxy.",
					 v => http_proxy_username_ = v)
				.Add("http_proxy_password=", "password for HTTP proxy.",
					 v => http_proxy_password_ = v)

				.Add<int>("socks_proxy_version=", "the version of SOCKS protocol. Must be 4 or 5.",
					 v => socks_proxy_version_ = v)
				.Add("socks_proxy_hostname=", "hostname of SOCKS proxy.",
					 v => socks_proxy_hostname_ = v)
				.Add<int>("socks_proxy_port=", "the port number of SOCKS proxy.",
					 v => socks_proxy_port_ = v)
				.Add("socks_proxy_username=", "username for SOCKS proxy.",
					 v => socks_proxy_username_ = v)
				.Add("socks_proxy_password=", "password for SOCKS proxy.",
					 v => socks_proxy_password_ = v)

				.Add("log_dir=", "the path to log dir. Default is: C:\\Users\\%USERNAME%\\AppData\\Local\\ScramGet\\Log",
					v => LogDir = v)
				.Add("h|help", "show this message and exit",
					v => show_help = v != null);

			List<string> rest;
			try
			{
				rest = p.Parse(args);
			}
			catch (Mono.Options.OptionException e)
			{
				Console.Write("ConsoleApp: ");
				Console.WriteLine(e.Message);
				Console.WriteLine("Try `ConsoleApp --help' for more information.");
				return false;
			}

			if (show_help)
			{
				ShowHelp(p);
				return false;
			}

			// Order matters: parameters are checked before filters are built, and both before
			// configs are created, because the Create methods rely on the types and paths already
			// being validated.
			if (!CheckParameters())
			{
				Console.Write("ConsoleApp: ");
				Console.WriteLine("Cannot parse parameter(s).");
				Console.WriteLine("Try `ConsoleApp --help' for more information.");
				return false;
			}

			if (!BuildSimpleSearchFilter())
			{
				Console.Write("ConsoleApp: ");
				Console.WriteLine("Cannot parse the filter(s).");
				Console.WriteLine("Try `ConsoleApp --help' for more information.");
				return false;
			}

			CreateSourceConfig();
			// Skipped when only listing mailboxes, so DestConfig stays null in that mode.
			if(!get_mailboxes_list_)
			{
				CreateDestConfig();
			}

			return true;
		}

		private void CreateSourceConfig()
		{
			switch (src_type_)
			{
				case "EWS":
					{
						SourceConfig = new EwsConfig
							{
								Url = src_url_,
								Username = src_user_,
								Password = src_password_,
								Version = src_exchange_version_,
								TrustAnyCertificate = src_trust_any_certificate_,
								HTTPProxy = CreateHTTPProxySettings(),
							};
						break;
					}

				case "IMAP":
					{
						SourceConfig = new ImapConfig
							{
								Url = src_url_,
								Authentication = src_authentication_,
								Username = src_user_,
								Password = src_password_,
								Security = src_security_,
								Port = src_port_,
								HTTPProxy = CreateHTTPProxySettings(),
								SOCKSProxy = CreateSOCKSProxySettings(),
							};
						break;
					}

				case "PST":
					{
						SourceConfig = new PstConfig(src_path_, false)
							{
								ReadOnly = true,
								SkipHistoricalItems = skip_historical_items_,
								TargetMailboxes = new System.Collections.ObjectModel.Collection<TargetMailbox>(),
							};
						break;
					}
			}

			// Assumes the switch above set SourceConfig. CheckSourceParameters has already limited
			// src_type_ to EWS, IMAP or PST, so this runs only after a successful check.
			SourceConfig.SimpleSearchFilter = simple_search_filter_;
			SourceConfig.SkipOverReadingErrors = skip_over_reading_errors_;
			SourceConfig.EnableSessionLog = enable_debug_log_;
		}

		public string LogDir { get; private set; }

		private BrametraHTTPProxySettings CreateHTTPProxySettings()
		{
			return new BrametraHTTPProxySettings
			{
				UseProxy = !string.IsNullOrEmpty(http_proxy_hostname_),
				Host = http_proxy_hostname_,
				Port = http_proxy_port_,
				Username = http_proxy_username_,
				Password = http_proxy_password_,
			};
		}

		private BrametraSOCKSProxySettings CreateSOCKSProxySettings()
		{
			return new BrametraSOCKSProxySettings
			{
				UseProxy = !string.IsNullOrEmpty(socks_proxy_hostname_),
				Host = socks_proxy_hostname_,
				Port = socks_proxy_port_,
				Username = socks_proxy_username_,
				Password = socks_proxy_password_,
				Version = socks_proxy_version_,
			};
		}

		private void CreateDestConfig()
		{
			switch (dest_type_)
			{
				case "EWS":
					{
						DestConfig = new EwsConfig
						{
							Url = dest_url_,
							Username = dest_user_,
							Password = dest_password_,
							Version = dest_exchange_version_,
							TargetMailbox = target_mailbox_,
							TrustAnyCertificate = dest_trust_any_certificate_,
							HTTPProxy = CreateHTTPProxySettings(),
						};
						break;
					}

				case "IMAP":
					{
						DestConfig = new ImapConfig
							{
								Url = dest_url_,
								Authentication = dest_authentication_,
								Username = dest_user_,
								Password = dest_password_,
								Security = dest_security_,
								Port = dest_port_,
								ImportContactAndCalendarItems = import_contact_and_calendar_items_,
								HTTPProxy = CreateHTTPProxySettings(),
								SOCKSProxy = CreateSOCKSProxySettings(),
							};
						break;
					}

				case "PST":
					{
						// A path ending in ".pst" is taken as the PST file itself and FolderPath
						// is left empty; any other value is treated as a folder and the file path
						// passed on is null. The check is case-sensitive, so "x.PST" counts as a
						// folder. dest_path_ is already known to be non-empty here because
						// CheckDestParameters accepted it.
						string path = dest_path_.EndsWith(".pst") ? dest_path_ : null;
						DestConfig = new PstConfig(path, !compare_)
							{
								PublicFoldersPath = dest_public_folders_path_,
								FolderPath = dest_path_.EndsWith(".pst") ? "" : dest_path_,
								DeleteItemsMissingOnSource = true,
							};
						break;
					}

				case "XML":
					{
						DestConfig = new XmlConfig(dest_path_)
							{
								ReplacePropertyValues = replace_property_values_,
							};
						break;
					}

				case "CSV":
					{
						DestConfig = new CsvConfig
							{
								FolderPath = dest_path_,
							};
						break;
					}
			}

			// These two settings are copied only when not comparing. EnableSessionLog below is
			// copied in both cases.
			if (!compare_)
			{
				DestConfig.ClearDestination = clear_destination_;
				DestConfig.SkipOverSavingErrors = skip_over_saving_errors_;
			}
			DestConfig.EnableSessionLog = enable_debug_log_;
		}

		private bool CheckParameters()
		{
			if (!CheckSourceParameters())
			{
				return false;
			}

			return CheckDestParameters();
		}

		private bool BuildSimpleSearchFilter()
		{
			if (filters_.Count == 0)
			{
				return true;
			}

			// A fresh filter is created only when at least one --filter was given. Otherwise
			// simple_search_filter_ stays null and the source gets no filter. On any failure the
			// filter is reset to null so a half-built filter is never kept.
			simple_search_filter_ = new BrametraSimpleSearchFilter();

			foreach (string filter in filters_)
			{
				if (!BuildFilter(filter))
				{
					simple_search_filter_ = null;
					return false;
				}
			}

			return true;
		}

		private bool BuildFilter(string filter)
		{
			// A filter is "FIELD REST", where FIELD runs up to the first space and must be a key
			// in Filters. The type of the stored value then chooses the parser for REST.
			int first_space = filter.IndexOf(' ');
			if (first_space == -1)
			{
				return false;
			}

			string name = filter.Substring(0, first_space);
			object value = null;
			if (!simple_search_filter_.Filters.TryGetValue(name, out value))
			{
				return false;
			}

			if (first_space + 1 >= filter.Length)
			{
				return false;
			}

			string filter_part = filter.Substring(first_space + 1, filter.Length - first_space - 1);

			if (value is BrametraSimpleSearchFilter.SimpleStringFilter)
			{
				if (!BuildSimpleStringFilter(name, filter_part))
				{
					return false;
				}

				return true;
			}

			if (value is BrametraSimpleSearchFilter.SimpleDateTimeFilter)
			{
				if (!BuildSimpleDateTimeFilter(name, filter_part))
				{
					return false;
				}

				return true;
			}

			if (value is BrametraSimpleSearchFilter.SimpleKindFilter)
			{
				if (!BuildSimpleKindFilter(name, filter_part))
				{
					return false;
				}

				return true;
			}

			if (value is BrametraSimpleSearchFilter.SimpleIntFilter)
			{
				if (!BuildSimpleIntFilter(name, filter_part))
				{
					return false;
				}

				return true;
			}

			if (value is BrametraSimpleSearchFilter.SimpleBooleanFilter)
			{
				if (!BuildSimpleBooleanFilter(name, filter_part))
				{
					return false;
				}

				return true;
			}

			// Reached only when Filters holds a value of a type that has no parser below.
			throw new NotSupportedException();
		}

		private bool BuildSimpleStringFilter(string name, string filter_body)
		{
			int index = 0;

			// Conditions are tried in SupportedConditions order and the first prefix match wins.
			// If one name is a prefix of another, the longer one must come first in that list,
			// because there is no sort here as there is in the date filter.
			foreach (BrametraSimpleSearchFilter.FilterCondition fc in BrametraSimpleSearchFilter.SimpleStringFilter.SupportedConditions)
			{
				index = filter_body.IndexOf(fc.Name, StringComparison.InvariantCultureIgnoreCase);

				if (index == 0)
				{
					index += fc.Name.Length;

					if (index + 1 >= filter_body.Length)
					{
						return false;
					}

					// The value must be wrapped in single quotes and hold at least one character
					// between them. For example, "contains 'abc'" yields abc, while "''" is
					// rejected by the length check.
					string value = filter_body.Substring(index + 1, filter_body.Length - index - 1);
					if (value.Length < 3)
					{
						return false;
					}

					if (value[0] != '\'')
					{
						return false;
					}

					if (value[value.Length - 1] != '\'')
					{
						return false;
					}

					value = value.Substring(1, value.Length - 2);

					simple_search_filter_.AddCriteria(name, fc, value, null);
					return true;
				}
			}

			return false;
		}

		private bool BuildSimpleDateTimeFilter(string name, string filter_body)
		{
			// We have to start from end of conditions list because the conditions "on" and "on or after" have the common part: "on".
			List<BrametraSimpleSearchFilter.FilterCondition> sorted_conditions = new List<BrametraSimpleSearchFilter.FilterCondition>(BrametraSimpleSearchFilter.SimpleDateTimeFilter.SupportedConditions);
			// Sorts by name length, longest first, so that "on or after" and "on or before" are
			// tried before "on". Without this, the prefix test below would match "on" first and
			// then fail to parse "or after 2016-07-31" as a date.
			sorted_conditions.Sort(
				delegate (BrametraSimpleSearchFilter.FilterCondition x, BrametraSimpleSearchFilter.FilterCondition y)
				{
					if (x.Name.Length == y.Name.Length)
					{
						return 0;
					}
					else if (x.Name.Length < y.Name.Length)
					{
						return 1;
					}
					else
					{
						return -1;
					}
				});

			int index = 0;

			foreach (BrametraSimpleSearchFilter.FilterCondition fc in sorted_conditions)
			{
				// IndexOf == 0 is a case-insensitive prefix test. The value is expected after
				// exactly one separator character, which is why the code skips index + 1.
				index = filter_body.IndexOf(fc.Name, StringComparison.InvariantCultureIgnoreCase);

				if (index == 0)
				{
					if (fc.IsNeedValue)
					{
						index += fc.Name.Length;

						if (index + 1 >= filter_body.Length)
						{
							return false;
						}

						string value = filter_body.Substring(index + 1, filter_body.Length - index - 1);

						if (fc.IsNeedTwoValues)
						{
							// For two-value conditions the body reads "DATE and DATE", e.g.
							// "2016-07-31 and 2016-08-04". The " and " search is case-sensitive
							// even though the condition name match is not.
							string between = " and ";
							int and_index = value.IndexOf(between);

							if (and_index == -1)
							{
								return false;
							}

							string value1 = value.Substring(0, and_index);

							if (and_index + between.Length >= value.Length)
							{
								return false;
							}

							string value2 = value.Substring(and_index + between.Length, value.Length - and_index - between.Length);

							simple_search_filter_.AddCriteria(name, fc, ConvertStringToDateTime(value1), ConvertStringToDateTime(value2));
						}
						else
						{
							simple_search_filter_.AddCriteria(name, fc, ConvertStringToDateTime(value), null);
						}
					}
					else
					{
						simple_search_filter_.AddCriteria(name, fc, null, null);
					}

					return true;
				}
			}

			return false;
		}

		private DateTime ConvertStringToDateTime(string dt)
		{
			try
			{
				// Only exact "yyyy-MM-dd" is accepted, read as local time. A bad date throws
				// BrametraFormatException instead of returning false, so it escapes Parse and is
				// not reported through the "Cannot parse the filter(s)" path.
				return DateTime.ParseExact(dt, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal);
			}
			catch (FormatException e)
			{
				throw new BrametraFormatException(string.Format("String '{0}' was not recognized as a valid date. Please use the following format: {1}", dt, "yyyy-MM-dd"), e);
			}
		}

		private bool BuildSimpleKindFilter(string name, string filter_body)
		{
			foreach (BrametraSimpleSearchFilter.FilterCondition fc in BrametraSimpleSearchFilter.SimpleKindFilter.SupportedConditions)
			{
				if (filter_body.IndexOf(fc.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					simple_search_filter_.AddCriteria(name, fc, null, null);
					return true;
				}
			}

			return false;
		}

		private bool BuildSimpleIntFilter(string name, string filter_body)
		{
			int index = 0;

			foreach (BrametraSimpleSearchFilter.FilterCondition fc in BrametraSimpleSearchFilter.SimpleIntFilter.SupportedConditions)
			{
				index = filter_body.IndexOf(fc.Name, StringComparison.InvariantCultureIgnoreCase);

				if (index == 0)
				{
					index += fc.Name.Length;

					if (index + 1 >= filter_body.Length)
					{
						return false;
					}

					string value = filter_body.Substring(index + 1, filter_body.Length - index - 1);

					if (fc.IsNeedTwoValues)
					{
						string between = " and ";
						int and_index = value.IndexOf(between);

						if (and_index == -1)
						{
							return false;
						}

						string value1 = value.Substring(0, and_index);

						if (and_index + between.Length >= value.Length)
						{
							return false;
						}

						string value2 = value.Substring(and_index + between.Length, value.Length - and_index - between.Length);

						// int.Parse throws on non-numeric text instead of returning false, so bad
						// numbers escape Parse as exceptions.
						simple_search_filter_.AddCriteria(name, fc, int.Parse(value1), int.Parse(value2));
					}
					else
					{
						simple_search_filter_.AddCriteria(name, fc, int.Parse(value), null);
					}

					return true;
				}
			}

			return false;
		}

		private bool BuildSimpleBooleanFilter(string name, string filter_body)
		{
			foreach (BrametraSimpleSearchFilter.FilterCondition fc in BrametraSimpleSearchFilter.SimpleBooleanFilter.SupportedConditions)
			{
				if (filter_body.IndexOf(fc.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					simple_search_filter_.AddCriteria(name, fc, null, null);
					return true;
				}
			}

			return false;
		}

		private bool CheckSourceParameters()
		{
			switch (src_type_)
			{
				case "EWS":
					{
						// An EWS source needs at least one thing to do: main, archive, public
						// folders, or listing mailboxes.
						if (!download_main_mailbox_ && !download_archive_mailbox_ && !download_public_folders_ && !get_mailboxes_list_)
						{
							return false;
						}

						if (download_public_folders_ && !string.IsNullOrEmpty(SrcMailboxes))
						{
							return false;
						}

						return CheckEwsParameters(src_url_, src_user_, src_password_, src_exchange_version_);
					}

				case "IMAP":
					{
						// An IMAP source has only a main mailbox, so that flag is required and the
						// others are rejected.
						if (!download_main_mailbox_ || download_archive_mailbox_ || download_public_folders_)
						{
							return false;
						}

						return CheckImapParameters(src_url_, src_user_, src_password_, src_security_, src_port_);
					}

				case "PST":
					{
						if (download_archive_mailbox_ || download_public_folders_)
						{
							Console.WriteLine("download_archive_mailbox or download_public_folders must not be set for PST source.");
							return false;
						}

						// A PST source always reads its main mailbox, whether or not
						// --download_main_mailbox was given. This is set before
						// CheckDestParameters runs, which relies on it to require dest_path_.
						download_main_mailbox_ = true;

						return CheckPstParameters(src_path_);
					}
			}

			return false;
		}

		private bool CheckDestParameters()
		{
			// Listing mailboxes needs no destination, which matches Parse skipping
			// CreateDestConfig in that case.
			if(get_mailboxes_list_)
			{
				return true;
			}

			switch (dest_type_)
			{
				case "EWS":
					{
						return CheckEwsParameters(dest_url_, dest_user_, dest_password_, dest_exchange_version_);
					}

				case "IMAP":
					{
						return CheckImapParameters(dest_url_, dest_user_, dest_password_, dest_security_, dest_port_);
					}

				case "PST":
					{
						// The path checks apply only when no explicit mailbox list is given. With
						// --src_mailboxes set, only CheckPstParameters below guards dest_path_.
						if (string.IsNullOrEmpty(SrcMailboxes))
						{
							// We exactly download mailbox
							if (download_main_mailbox_ && string.IsNullOrEmpty(dest_path_))
							{
								return false;
							}

							if (download_archive_mailbox_ && string.IsNullOrEmpty(dest_path_))
							{
								return false;
							}

							if (download_public_folders_ && string.IsNullOrEmpty(dest_public_folders_path_))
							{
								return false;
							}
						}

						return CheckPstParameters(dest_path_);
					}

				case "XML":
					{
						return !string.IsNullOrEmpty(dest_path_);
					}

				case "CSV":
					{
						return !string.IsNullOrEmpty(dest_path_);
					}
			}

			return false;
		}

		private bool CheckEwsParameters(string url, string user, string password, string exchangeVersion)
		{
			// The version string is matched case-sensitively against the fixed list below.
			if (string.IsNullOrEmpty(url) ||
				string.IsNullOrEmpty(user) ||
				string.IsNullOrEmpty(password) ||
				string.IsNullOrEmpty(exchangeVersion))
			{
				return false;
			}

			switch (exchangeVersion)
			{
				case "Exchange2007_SP1":
				case "Exchange2010":
				case "Exchange2010_SP1":
				case "Exchange2010_SP2":
				case "Exchange2013":
				case "Exchange2013_SP1":
				case "Exchange2016":
					return true;

				default:
					return false;
			}
		}

		private bool CheckImapParameters(string url, string user, string password, string security, int port)
		{
			if (string.IsNullOrEmpty(url) ||
				string.IsNullOrEmpty(user) ||
				string.IsNullOrEmpty(password) ||
				string.IsNullOrEmpty(security) ||
				port <= 0 || port > 65535)
			{
				return false;
			}

			if (security != "None" && security != "STARTTLS" && security != "SSL/TLS")
			{
				return false;
			}

			return true;
		}

		private bool CheckPstParameters(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			return true;
		}

		static void ShowHelp(Mono.Options.OptionSet p)
		{
			Console.WriteLine("Usage: ConsoleApp SOURCE_OPTIONS DESTINATION_OPTIONS");
			Console.WriteLine();
			Console.WriteLine("Options:");
			p.WriteOptionDescriptions(Console.Out);

			Console.WriteLine();

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("REMARKS");

			sb.AppendLine("Most filters look like:");
			sb.AppendLine("FIELD CONDITION VALUE");
			sb.AppendLine("Most conditions require a single value.");
			sb.AppendLine("Please note that some conditions require two values, some ones require no value.");

			sb.AppendLine("\nFields: Sent, Received, Created");

			sb.AppendLine("Conditions: Yesterday, Today, Tomorrow, in the last 7 days, in the next 7 days, Last Week, This Week, Next Week, Last Month, This Month, Next Month.");
			sb.AppendLine("No value is required.");
			sb.AppendLine("Examples:");
			sb.AppendLine("\t--filter=\"Sent in the last 7 days\"");
			sb.AppendLine("\t--filter=\"Received yesterday\"");

			sb.AppendLine("Conditions: on or before, on, on or after.");
			sb.AppendLine("A single value is required.");
			sb.AppendLine("Value type: date.");
			sb.AppendLine("Examples:");
			// These fixed dates exist only to print example filter text in the help output.
			DateTime fromDate = new DateTime(2016, 7, 31);
			DateTime toDate = new DateTime(2016, 8, 4);
			sb.AppendLine(string.Format("\t--filter=\"Sent on or before {0}\"", toDate.ToString("yyyy-MM-dd")));
			sb.AppendLine(string.Format("\t--filter=\"Received on or after {0}\"", fromDate.ToString("yyyy-MM-dd")));

			sb.AppendLine("Conditions: between.");
			sb.AppendLine("Two values are required.");
			sb.AppendLine("Value types: date.");
			sb.AppendLine("Examples:");
			sb.AppendLine(string.Format("\t--filter=\"Sent between {0} and {1}\"", fromDate.ToString("yyyy-MM-dd"), toDate.ToString("yyyy-MM-dd")));

			Console.Write(sb.ToString());
		}
	}
}
