/*
 * Pairs a numeric identifier with a count, both plain settable integers.
 */
namespace ObmeMex.WebServices
{
    public class ProgressiveFilterInfo
    {
        public int Id { get; set; }
        public int Count { get; set; }
    }
}
