/*
 * Sends analytics hits by posting form-encoded key/value pairs to the Google Analytics collect
 * endpoint. The constructor builds the per-user pairs once: protocol version, tracking id, client
 * id, the optional app fields and the site id. Each Track call copies those pairs, appends the
 * caller's pairs and posts the result. After construction the shared list is only read, never
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public class GoogleAnalyticsHelper
    {
        private readonly string _trackingId;
        private readonly string _clientId;
        private readonly string _siteId;
        private readonly HttpClient _httpClient;
        private readonly List<KeyValuePair<string, string>> _primaryData;

        private readonly string endpoint = "https://www.google-analytics.com/collect";
        private readonly string protocolVersion = "1";

        /// <summary>
        /// Google Analytics Helper
        /// </summary>
        /// <param name="trackingId">Google trackingId</param>
        /// <param name="user">application user</param>
        /// <param name="httpClient">optional http client</param>
        public GoogleAnalyticsHelper(string trackingId, IAppUser user, HttpClient httpClient = null)
        {
            _trackingId = trackingId;
            // The user's CognitoUserId becomes the client id (cid) sent with every hit.
            _clientId = user.CognitoUserId;
            _siteId = user.SiteId;
            // If no client is passed, the helper creates one and keeps it for its whole lifetime.
            _httpClient = httpClient ?? new HttpClient();

            _primaryData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("v", protocolVersion),
                new KeyValuePair<string, string>("tid", _trackingId),
                new KeyValuePair<string, string>("cid", _clientId),
            };

            // The five app fields are added only when Application is set, and each property goes
            // in as given.
            if (user.Application != null)
            {
                _primaryData.Add(new KeyValuePair<string, string>("an", user.Application.Name));
                _primaryData.Add(new KeyValuePair<string, string>("av", user.Application.Version));
                _primaryData.Add(new KeyValuePair<string, string>("aid", user.Application.Id));
                _primaryData.Add(new KeyValuePair<string, string>("aiid", user.Application.InstallerId));
                _primaryData.Add(new KeyValuePair<string, string>("ds", user.Application.DataSource));
            }

            if (_siteId != null)
            {
                // The site id is sent as custom dimension 1 only when it is not null.
                _primaryData.Add(new KeyValuePair<string, string>("cd1", _siteId));
            }
        }

        /// <summary>
        ///     Track event
        /// </summary>
        /// <param name="data">KeyValuePairs describing user event</param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> Track(List<KeyValuePair<string, string>> data)
        {
            //build analytics data with user specific data
            var buildData = new List<KeyValuePair<string, string>>(_primaryData);
            // The caller's pairs come after the primary ones, so a key the caller repeats is sent
            // twice rather than replaced.
            buildData.AddRange(data);

            // The response is returned unread, and ConfigureAwait(false) skips resuming on the
            // caller's context.
            return await _httpClient.PostAsync(endpoint, new FormUrlEncodedContent(buildData)).ConfigureAwait(false);
        }
    }
}
