/*
 * String constants naming a card index key and a trace category.
 */
namespace CALREFEN.Driver.Hilscher
{
    public class EntityProperties
    {
        public const string CardIndex = "cardIndex";
        public const string TraceCategory = "CalraLin.Driver.Profibus.Hilscher";
    }
}
