#pragma warning disable 1591

namespace Obrorio
{
    using Newtonsoft.Json;

    /// <summary>
    /// Coupon row from getCoupons.php. DAYS is parsed with Utiles.stringadouble.
    /// </summary>
    [JsonObject]
    public class COUPONS
    {
        public string ID { get; set; }

        public string COUPON { get; set; }

        public string APP_ID { get; set; }

        public string DAYS { get; set; }
    }
}

#pragma warning restore 1591
