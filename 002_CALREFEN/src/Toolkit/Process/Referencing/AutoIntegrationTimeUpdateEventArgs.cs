/*
 * Carries one spectrum produced during an automatic integration time run, with the name of the
 * process controller that sent it, as a serializable data contract; the parameterless constructor
 * leaves both properties null.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Process.Referencing
{
    [DataContract(Name = "AutoIntegrationTimeUpdateEventArgs")]
    [ReflectionKnownType]
    public class AutoIntegrationTimeUpdateEventArgs : EventArgs
    {
        [DataMember(Name = "Spectrum")]
        public Spectrum Spectrum { get; set; }

        [DataMember(Name = "ProcessControllerName")]
        public string ProcessControllerName { get; set; }

        public AutoIntegrationTimeUpdateEventArgs(Spectrum spectrum, string processControllerName)
        {
            Spectrum = spectrum;
            ProcessControllerName = processControllerName;
        }

        public AutoIntegrationTimeUpdateEventArgs() { }
    }
}
