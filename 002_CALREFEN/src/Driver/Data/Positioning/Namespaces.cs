/*
 * Holds the XML namespace constant that Path.Load and Path.Save pass to ObjectSerializer.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    public class Namespaces
    {
        public const string PositioningPathXmlNamespace = "http://www.instrumentvendor.example/Framework/V2.0/Positioning/V1.0";

        public Namespaces() { }
    }
}
