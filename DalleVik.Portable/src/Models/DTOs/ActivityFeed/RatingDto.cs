/*
 * Maps a Rating to and from JSON with short keys: the constructor copies all eight values from a
 * Rating, and ToRating builds a new Rating from them, so a round trip keeps every field.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ActivityFeed
{
    public class RatingDto
    {
        public RatingDto()
        {
        }

        /// <summary>
        /// The rating argument is dereferenced right away, so it must not be null.
        /// </summary>
        public RatingDto(Rating rating)
        {
            Total = rating.Total;
            Average = rating.Average;
            Count1 = rating.Count1;
            Count2 = rating.Count2;
            Count3 = rating.Count3;
            Count4 = rating.Count4;
            Count5 = rating.Count5;
            MyRating = rating.MyRating;
        }

        /// <summary>
        /// On reading, NullValueHandling.Ignore skips a JSON null for these value-type members,
        /// leaving 0. On writing they are never null, so every key is written.
        /// </summary>
        [JsonProperty("tot", NullValueHandling = NullValueHandling.Ignore)]
        public int Total { get; set; }

        [JsonProperty("avg", NullValueHandling = NullValueHandling.Ignore)]
        public double Average { get; set; }

        [JsonProperty("ct1", NullValueHandling = NullValueHandling.Ignore)]
        public int Count1 { get; set; }

        [JsonProperty("ct2", NullValueHandling = NullValueHandling.Ignore)]
        public int Count2 { get; set; }

        [JsonProperty("ct3", NullValueHandling = NullValueHandling.Ignore)]
        public int Count3 { get; set; }

        [JsonProperty("ct4", NullValueHandling = NullValueHandling.Ignore)]
        public int Count4 { get; set; }

        [JsonProperty("ct5", NullValueHandling = NullValueHandling.Ignore)]
        public int Count5 { get; set; }

        [JsonProperty("myRating", NullValueHandling = NullValueHandling.Ignore)]
        public int MyRating { get; set; }

        public Rating ToRating()
        {
            return new Rating()
            {
                Total = Total,
                Average = Average,
                Count1 = Count1,
                Count2 = Count2,
                Count3 = Count3,
                Count4 = Count4,
                Count5 = Count5,
                MyRating = MyRating
            };
        }
    }
}
