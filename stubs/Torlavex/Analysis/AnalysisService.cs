// Stand-in for the vendor framework's analytics. Analytics are not rebuilt: events are dropped.
using System;
using System.Collections.Generic;
using Torlavex.Analysis.Models;

namespace Torlavex.Analysis
{
    public class AnalysisService
    {
        public void SendEvent(CustomEventData data)
        {
        }

        public void SendExceptionEvent(Exception exception)
        {
        }
    }
}

namespace Torlavex.Analysis.Models
{
    public class CustomEventParams : List<KeyValuePair<string, object>>
    {
    }

    public class CustomEventData
    {
        public string EventName { get; set; }
        public CustomEventParams Params { get; set; }
    }
}
