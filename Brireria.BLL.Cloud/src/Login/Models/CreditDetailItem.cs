using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// One line of the points ledger.
    /// </summary>
    public class CreditDetailItem
    {
        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Points gained (positive) or spent (negative).
        /// </summary>
        [JsonProperty("points")]
        public int Points { get; set; }

        [JsonProperty("createAt")]
        public DateTime CreateAt { get; set; }
    }

    /// <summary>
    /// One page of the points ledger and the count of all its lines.
    /// </summary>
    public class CreditDetailPage
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("items")]
        public List<CreditDetailItem> Items { get; set; } = new();
    }
}
