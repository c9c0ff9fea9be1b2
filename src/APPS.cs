/*
 * Plain record for one entry of the server's application list, filled from JSON; every field stays
 * a string, and callers parse VERSION themselves before comparing it.
 */
#pragma warning disable 1591

namespace Obrorio
{
    using Newtonsoft.Json;

    [JsonObject]
    public class APPS
    {
        public string APP_NAME { get; set; }

        public string FECHA { get; set; }

        public string VERSION { get; set; }

        public string REVITVERSION { get; set; }

        public string ID { get; set; }

        public string DOWNLOAD { get; set; }
    }
}

#pragma warning restore 1591
