namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// One section of a script calculation's source code: generated sections are read-only, custom
    /// sections carry the name of their custom code section.
    /// </summary>
    public class ScriptPart
    {
        public ScriptPart()
        {
        }

        public ScriptPart(string name, bool isReadOnly, string code, int indent)
        {
            Name = name;
            IsReadOnly = isReadOnly;
            Code = code;
            Indent = indent;
        }

        public string Name { get; set; }

        public bool IsReadOnly { get; set; }

        public string Code { get; set; }

        public int Indent { get; set; }

        public ScriptPart Clone()
        {
            return new ScriptPart(Name, IsReadOnly, Code, Indent);
        }
    }
}
