/*
 * Holds one named production value that has no dedicated ProdDataStore property.
 */
namespace EvraFen.QualityData.MmsMcsProdData
{
    public class ProdValue
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public ProdValue() { }
        public ProdValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Prints, for example, "[Temp] 21.5"; a null Value prints as "[Temp] ".
        /// </summary>
        public override string ToString() { return "[" + Name + "] " + Value; }
    }
}
