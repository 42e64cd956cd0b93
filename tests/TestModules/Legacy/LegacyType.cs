/*
 * A plain class holding one Uri, with no module or location attributes.
 */
namespace TestModules.Legacy
{
    public class LegacyType
    {
        public System.Uri Address { get; set; }
    }
}
