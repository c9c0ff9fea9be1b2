#pragma warning disable 1591

namespace Obrorio
{
    using Newtonsoft.Json;

    /// <summary>
    /// Machine row from getCpus.php. ID is sent as cpuid to getAssign.php.
    /// </summary>
    [JsonObject]
    public class CPUS
    {
        public string CPU_CODE { get; set; }

        public string CLIENTS_ID { get; set; }

        public string ID { get; set; }
    }
}

#pragma warning restore 1591
