/*
 * Holds one entry of the auction-service JSON array, as deserialized by JsonToObject. All values
 * are strings; type tells lots from other entries, and id is matched against the lot URL fragment.
 */
using System;

namespace CalleNix.Sites.ArtAndObject.DO
{
    public class LotDO
    {
        public String type { get; set; }
        public String order { get; set; }
        public String id { get; set; }
        public String artist { get; set; }
        public String title { get; set; }
        public String imageLarge { get; set; }
        public String longdescription { get; set; }
        public String signed { get; set; }
        public String size { get; set; }
        public String description { get; set; }
        public String price { get; set; }
        public String technique { get; set; }
    }
}
