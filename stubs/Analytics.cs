// Stand-in for Google.Apis.Analytics.v3 (+ .Data), not served: only what GA_UserOnlines names.
// Google Analytics cannot be reached here; the real-time request answers that it is unavailable,
// which GA_UserOnlines already handles (it counts 0 online users).
using System;
using System.Collections.Generic;
using Google.Apis.Services;

namespace Google.Apis.Analytics.v3
{
    public class AnalyticsService
    {
        public static class Scope
        {
            public const string Analytics = "https://www.googleapis.com/auth/analytics";
        }

        public AnalyticsService(BaseClientService.Initializer initializer) { }

        public DataResource Data { get; } = new DataResource();

        public class DataResource
        {
            public RealtimeResource Realtime { get; } = new RealtimeResource();
        }

        public class RealtimeResource
        {
            public GetRequest Get(string ids, string metrics) => new GetRequest();
        }

        public class GetRequest
        {
            public Google.Apis.Analytics.v3.Data.RealtimeData Execute()
            {
                throw new InvalidOperationException("Google Analytics is not reachable from this site.");
            }
        }
    }
}

namespace Google.Apis.Analytics.v3.Data
{
    public class RealtimeData
    {
        public IDictionary<string, string> TotalsForAllResults { get; set; }
    }
}
