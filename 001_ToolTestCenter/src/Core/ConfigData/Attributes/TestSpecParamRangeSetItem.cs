/*
 * Property attribute naming the table for one item of a parameter range set.
 */
using System;

namespace Tool.TestCenter.Core.ConfigData.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class TestSpecParamRangeSetItem : Attribute
    {
        public string Table { get; set; }

        public TestSpecParamRangeSetItem() { }
    }
}
