/*
 * Attribute with a test run name and index, usable on any target.
 */
using System;

namespace Tool.TestCenter.Core.ConfigData.Attributes
{
    public class DeveloperTask : Attribute
    {
        public DeveloperTask() { }

        public string TestRun { get; set; }
        public int Index { get; set; }
    }
}
