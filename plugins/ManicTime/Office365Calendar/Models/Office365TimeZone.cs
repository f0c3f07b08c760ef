using Newtonsoft.Json;

namespace ManicTime.Office365Calendar.Models
{
    public class Office365TimeZone
    {
        [JsonProperty("value")]
        public string TimeZone { get; set; }
    }
}
