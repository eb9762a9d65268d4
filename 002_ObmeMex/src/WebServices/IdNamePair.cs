/*
 * Pairs a numeric identifier with a name as two plain settable properties.
 */
namespace ObmeMex.WebServices
{
    public class IdNamePair
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
