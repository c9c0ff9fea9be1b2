/*
 * Plain record linking one machine row to one application row on the server; DATE is a
 * dash-separated date string and ACTIVE is compared against the text "1".
 */
#pragma warning disable 1591

namespace Obrorio
{
    using Newtonsoft.Json;

    [JsonObject]
    public class ASSIGN
    {
        public string ID { get; set; }

        public string APPS_ID { get; set; }

        public string CPU_ID { get; set; }

        public string DATE { get; set; }

        public string ACTIVE { get; set; }

        public string ACT_CODE { get; set; }
    }
}

#pragma warning restore 1591
