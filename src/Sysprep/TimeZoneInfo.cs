/*
 * Holds three settable properties for one time zone entry: Display, Std and Index.
 */
namespace UIHelpers.Sysprep
{
    public class TimeZoneInfo
    {
        public string Display { get; set; }
        public string Std { get; set; }
        public int Index { get; set; }
    }
}
