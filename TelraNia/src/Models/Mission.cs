/*
 * Mission record deserialized by Newtonsoft, with owner, finisher, customer and alarm ids, status,
 * title, description and several timestamps. It also has two properties with no JSON name
 * attached: a Microcharts chart and a countdown stop flag.
 */
using System;
using Newtonsoft.Json;
using Microcharts;

namespace TelraNia.Models
{
    public class Mission
    {
        [JsonProperty("startedBy")]
        public long StartedBy { get; set; }

        [JsonProperty("end")]
        public DateTime End { get; set; }

        [JsonProperty("finishedBy")]
        public long FinishedBy { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("alarmId")]
        public long AlarmId { get; set; }

        /// <summary>
        /// Nullable, so a JSON null is accepted and read as no value. The non-nullable DateTime
        /// properties such as End instead hold DateTime.MinValue when their key is absent.
        /// </summary>
        [JsonProperty("finished")]
        public DateTime? Finished { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("remind")]
        public DateTime Remind { get; set; }

        [JsonProperty("customerId")]
        public long CustomerId { get; set; }

        [JsonProperty("alarmStarted")]
        public DateTime? AlarmStarted { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("alarmFired")]
        public bool AlarmFired { get; set; }

        [JsonProperty("start")]
        public DateTime Start { get; set; }

        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so no lowercase wire name is assigned to it. It holds a
        /// Microcharts Chart object rather than a value from the service.
        /// </summary>
        public Chart OverviewChart { get; set; }

        public bool StopCountDownTimer { get; set; }
    }
}
