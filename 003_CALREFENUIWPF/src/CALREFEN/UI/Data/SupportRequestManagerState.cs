/*
 * Serializable snapshot of a support-request manager view: chosen binaries as id and version
 * pairs, import and export paths, the selected request and the filter text.
 */
namespace CALREFEN.UI.Data
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class SupportRequestManagerState
    {
        public List<(Guid Id, string Version)> SelectedBinaries { get; set; } = new List<ValueTuple<Guid, string>>();

        public string ImportPath { get; set; }
        public string ExportPath { get; set; }
        public Guid? SelectedRequestId { get; set; }
        public string Filter { get; set; }
    }
}
