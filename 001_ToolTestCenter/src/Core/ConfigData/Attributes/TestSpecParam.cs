/*
 * Property attribute naming a test spec parameter and its table, with an index range and a value
 * for developer testing. Both constructors first call ResetValues, so IndexFrom and IndexTo start
 * at -1 and the other members start at null unless set.
 */
using System;

namespace Tool.TestCenter.Core.ConfigData.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class TestSpecParam : Attribute
    {
        public string Name { get; set; }
        public string Table { get; set; }
        public int IndexFrom { get; set; }
        public int IndexTo { get; set; }
        public object DeveloperTestValue { get; set; }

        private void ResetValues()
        {
            IndexFrom = -1;
            IndexTo = -1;
            Name = null;
            Table = null;
            DeveloperTestValue = null;
        }
        public TestSpecParam()
        {
            ResetValues();
        }

        public TestSpecParam(string name, string table, object defaultValue = null)
        {
            ResetValues();
            Name = name;
            Table = table;
            DeveloperTestValue = defaultValue;
        }
    }
}
