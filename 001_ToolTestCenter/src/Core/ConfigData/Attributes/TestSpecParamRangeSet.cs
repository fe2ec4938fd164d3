/*
 * Property attribute giving the name of a test spec parameter range set; the parameterless
 * constructor leaves Name null.
 */
using System;

namespace Tool.TestCenter.Core.ConfigData.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class TestSpecParamRangeSet : Attribute
    {
        public string Name { get; set; }

        public TestSpecParamRangeSet() { }

        public TestSpecParamRangeSet(string name)
        {
            Name = name;
        }
    }
}
