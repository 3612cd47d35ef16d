/*
 * SQLite table row holding one analytics event key; the Unique attribute rejects duplicate keys.
 */
using SQLite;

namespace ValdaRen.Model
{
    public class AnalyticsEventKeyTracker
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int _id { get; set; }
        [Unique]
        public string AnalyticsEventKey { get; set; }
    }
}
