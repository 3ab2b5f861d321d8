/*
 * Reads Microsoft Graph groups and group members through paged HTTP GET requests, sending the
 * bearer token held in the shared EwsConfig. Each public method wraps a private worker in
 * CatchOAuth2AuthenticationException. On any exception, that method refreshes the Graph access
 * token once and reruns the worker. If the rerun also fails, the public method logs the error and
 * returns an empty collection. The workers call ReadGraphPage in a loop, and each call moves the
 * URL to the next page until none is left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Brametra.DataAccess.Common;
using Newtonsoft.Json.Linq;

namespace Brametra.BusinessLogic
{
    public class GraphClient
    {
        private BrametraLogger _logger;
        private EwsConfig _config;

        public GraphClient(BrametraLogger logger,EwsConfig config)
        {
            _logger = logger;
            _config = config;
        }

        public List<Group> GetSecurityGroups()
        {
            try
            {
                // A failure on the second attempt lands in this catch, so callers get an empty
                // list rather than an exception.
                return CatchOAuth2AuthenticationException(() =>
                {
                    return _GetSecurityGroups();
                });
            }
            catch (Exception e)
            {
                _logger.LogWarning("Cannot get a list of security groups. Edit the task and re-authenticate to Office 365 to update tokens.");
                _logger.LogError(e);
            }

            return new List<Group>();
        }

        /// <summary>
        /// Any exception counts as an auth failure here, not only token errors. The token is
        /// rebuilt from AppID and the EWS client id and secret, and func runs exactly once more.
        /// Exceptions from the refresh or the second run go to the caller.
        /// </summary>
        private T CatchOAuth2AuthenticationException<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception)
            {
                _logger.LogInfo("Updating Graph tokens...");
                _config.graphOAuth2Credentials.UpdateAccessToken(new GraphAuth(_logger,
                    _config.AppID,
                    _config.ewsOAuth2Credentials.ClientId,
                    _config.ewsOAuth2Credentials.ClientSecret));
                _logger.LogInfo("Graph tokens have been updated.");
                // The rerun uses the new token because ReadGraphPage reads AccessToken from
                // _config on every request.
                return func();
            }
        }

        private List<Group> _GetSecurityGroups()
        {
            var groups = new List<Group>();

            // With an empty token this returns an empty list without sending any request or
            // throwing, so no refresh is attempted.
            if (_config.graphOAuth2Credentials.AccessToken == string.Empty)
            {
                _logger.LogWarning("Cannot get a list of security groups: access token is empty. Edit the task and re-authenticate to Office 365 to update tokens.");
                return groups;
            }

            string graphUrl = "https://graph.microsoft.com/v1.0/groups";

            // ReadGraphPage sets graphUrl to null after the last page, which ends this loop.
            while (!string.IsNullOrEmpty(graphUrl))
            {
                try
                {
                    foreach (var item in ReadGraphPage(ref graphUrl).value)
                    {
                        string id = (string) item.id;
                        string displayName = (string) item.displayName;
                        // Items without an id are skipped, and a null display name is stored as an
                        // empty string.
                        if (!string.IsNullOrEmpty(id))
                        {
                            // No email for groups yet:
                            groups.Add(new Group(id, displayName == null ? "" : displayName, ""));
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarning($"Cannot get a list of security groups: {e}");
                    // Rethrowing lets CatchOAuth2AuthenticationException refresh and restart from
                    // the first page. The retry builds a new list, so groups gathered before the
                    // failure are dropped.
                    throw new Exception("Cannot get a list of security groups: " + e.Message);
                }
            }


            return groups;
        }

        internal Collection<UserMailbox> GetGroupMembers(Group group)
        {
            try
            {
                return CatchOAuth2AuthenticationException(() =>
                {
                    return _GetGroupMembers(group);
                });
            }
            catch (Exception e)
            {
                _logger.LogWarning($"Cannot get members of security group {group.DisplayName}.");
                _logger.LogError(e);
            }

            return new Collection<UserMailbox>();
        }

        private Collection<UserMailbox> _GetGroupMembers(Group group)
        {
            var members = new Collection<UserMailbox>();

            // https://graph.microsoft.com/v1.0/groups/<group id>/members
            string graphUrl = "https://graph.microsoft.com/v1.0/groups/" + group.Identity + "/members";
            while (!string.IsNullOrEmpty(graphUrl))
            {
                try
                {
                    foreach (var item in ReadGraphPage(ref graphUrl).value)
                    {
                        string email = (string) item.mail;
                        // Members without a mail value are left out. The display name falls back
                        // to the email address when it is empty.
                        if (!string.IsNullOrEmpty(email))
                        {
                            string id = (string)item.id;
                            string displayName = (string)item.displayName;
                            members.Add(new UserMailbox(
                                string.IsNullOrEmpty(displayName) ? email : displayName,
                                email,"", // Type could be either UserMailbox or SharedMailbox
                                "UserMailbox", // The risk is this mailbox is a shared mailbox and fixed elsewhere.
                                id));
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogWarning($"Cannot get a list of the mailboxes in the group {group.DisplayName}: {e}");
                    throw new Exception("Cannot get a list of the mailboxes in the group " + group.DisplayName + ": " + e.Message);
                }
            }

            return members;
        }

        /// <summary>
        /// Reads one page of a Graph list and sets graphUrl to the page's @odata.nextLink, or to
        /// null after the last page.
        /// </summary>
        private dynamic ReadGraphPage(ref string graphUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(graphUrl);
            // graphUrl is cleared before the request and assigned again only after a response has
            // been parsed.
            graphUrl = null;
            request.Method = "GET";
            request.Headers.Add("Authorization", "Bearer " + _config.graphOAuth2Credentials.AccessToken);
            // GetResponse throws a WebException for an error status such as 401, and that
            // exception drives the token refresh in CatchOAuth2AuthenticationException.
            dynamic jsonObject = JObject.Parse(new System.IO.StreamReader(
                ((HttpWebResponse) request.GetResponse()).GetResponseStream()).ReadToEnd());
            // A missing @odata.nextLink casts to null. For example, if the service returns three
            // pages, the first two set the next URL and the third sets null, so the caller makes
            // exactly three requests.
            graphUrl = (string) jsonObject["@odata.nextLink"];
            return jsonObject;
        }

    }
}
