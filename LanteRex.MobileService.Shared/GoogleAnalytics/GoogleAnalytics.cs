/*
 * Sends usage events and errors as hits to Google Analytics. TrackEvent picks a tracking code from
 * the service URL and turns a UserEvent into Measurement Protocol fields through GetEventsData. It
 * then appends optional custom dimensions and a metric, and hands the list to a
 * GoogleAnalyticsHelper built over the one shared HttpClient. When any step throws, TrackEvent
 * passes the message to TrackException, which sends an exception hit only if the user allows
 * analytics and the URL yields a code. Both track methods are async void, so callers cannot await
 * them, and their failures surface only on the console.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics
{
    using System;
    using System.Collections.Generic;
    using Classes;

    public static class GoogleAnalytics
    {
        /// <summary>
        /// One client serves every hit, so no call leaves a client and its connections behind.
        /// </summary>
        private static readonly System.Net.Http.HttpClient HttpClient = new System.Net.Http.HttpClient();

        /// <summary>
        /// The caller regains control at the first await. An empty code from an unknown URL is
        /// still passed to the helper here, because this method makes no opt-in or code check.
        /// </summary>
        public static async void TrackEvent(
            string url, AppUser appUser, UserEvent userEvent, CustomDefinitions def = null)
        {
            try
            {
                // Get the tracking code
                var trackingCode = GetTrackingCodeFromUrl(url);

               // Changes the caller's AppUser: a null, empty or whitespace site id becomes "0" and
               // stays that way after the call.
               if (string.IsNullOrWhiteSpace(appUser.SiteId))
                    appUser.SiteId = "0";

                var helper = new GoogleAnalyticsHelper(trackingCode, appUser, HttpClient);
                var data = userEvent.GetEventsData();

                // Add more dimensions and metrics if needed
                if (def != null)
                {
                    if (!string.IsNullOrWhiteSpace(def.SourceDimension))
                    {
                        // For example, SourceRepo.MyIntray adds the pair (cd2, "MyIntray").
                        data.Add(new KeyValuePair<string, string>("cd2", def.SourceDimension));
                    }

                    // Only positive times are sent. The default 0 means no time, so 0 or a
                    // negative value adds no cm1.
                    if (def.TimeToCompleteMetric > 0)
                    {
                        data.Add(new KeyValuePair<string, string>("cm1", def.TimeToCompleteMetric.ToString()));
                    }

                    if (!string.IsNullOrWhiteSpace(def.ViewTypeDimension))
                    {
                        data.Add(new KeyValuePair<string, string>("cd3", def.ViewTypeDimension));
                    }
                }
                // Track the data
                var response = await helper.Track(data);

                // A failed status is neither thrown nor logged; only success is written out.
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine(@"[GoogleAnalytics]: Data tracked successfully");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is passed on, to the same URL's code. TrackException
                // is not awaited, so the line below may print before that hit is sent.
                TrackException(new ExceptionArgs { Description = ex.Message }, url, appUser);
                Console.WriteLine(@"[GoogleAnalytics]: Error " + ex);
            }
        }

        /// <summary>
        /// Unlike TrackEvent, this checks the user's opt-in and the tracking code before sending.
        /// The helper is built first, so its constructor runs even when nothing is sent.
        /// </summary>
        public static async void TrackException(ExceptionArgs args, string url, AppUser appUser)
        {
            try
            {
                var trackingCode = GetTrackingCodeFromUrl(url);
                var helper = new GoogleAnalyticsHelper(trackingCode, appUser, HttpClient);

                // For example, an unknown URL gives an empty code and the method returns here, as
                // does a user with SupportAnalytics false.
                if (!(appUser.SupportAnalytics && !string.IsNullOrWhiteSpace(trackingCode)))
                {
                    Console.WriteLine("GoogleAnalytics | GoogleAnalytics is not supported.");
                    return;
                }
                // Sends hit type "exception" with the description as exd and exf set to "1" when
                // fatal or "0" otherwise.
                var response = await helper.Track(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string> ( "t", "exception"),
                    new KeyValuePair<string, string>( "exd", args.Description),
                    new KeyValuePair<string, string>( "exf", args.IsFatal ? "1" : "0" ) // 1 Or 0
                });

                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine(@"[GoogleAnalytics]: Data tracked successfully");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"[GoogleAnalytics]: Error " + ex);
            }
        }

        /// <summary>
        /// Matched in order, case-insensitively on the whole URL, so ".dev." wins over ".lanterex."
        /// in the same host. Null, empty or unknown URLs give an empty string.
        /// </summary>
        public static string GetTrackingCodeFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;

            // The test needs dots on both sides. So a host such as devapi.lanterex.com fails this
            // check and falls through to the .lanterex. code.
            if (url.ToLower().Contains(".dev."))
                return "UA-00000000-2";

            if (url.ToLower().Contains(".stg."))
                return "UA-00000000-3";

            if (url.ToLower().Contains(".lanterex."))
                return "UA-00000000-4";

            return string.Empty;
        }

        /// <summary>
        /// An extension on UserEvent that builds a new list on every call, so TrackEvent can append
        /// to it freely. Category and action are always added, even when null; label and value are
        /// added only when set.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetEventsData(this UserEvent args)
        {
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>( "t", "event"),
                new KeyValuePair<string, string>( "ec", args.Category),
                new KeyValuePair<string, string>( "ea", args.Action),
            };

            if (args.Label != null)
                values.Add(new KeyValuePair<string, string>("el", args.Label));

            // Value is a nullable struct, so .Value unwraps it; for example, 5 is sent as ev "5".
            if (args.Value != null)
                values.Add(new KeyValuePair<string, string>("ev", args.Value.Value.ToString()));

            return values;
        }
    }
}
