/*
 * A name-to-object map of configuration settings that adds nothing to Dictionary.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver.Data.Positioning
{
    public class ConfigurationParameters : Dictionary<string, Object>
    {
        public ConfigurationParameters() : base() { }
    }
}
