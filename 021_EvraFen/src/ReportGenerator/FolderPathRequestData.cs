/*
 * Carries a proposed and a final folder path for one issue, plus an Abort flag that starts as
 * false.
 */
using Countersoft.Foundation.Commons.Extensions;
using Countersoft.Gemini.Commons.Entity;
using EvraFen.Utilities;

// ReSharper disable once CheckNamespace
namespace EvraFen.ReportGenerator
{
    public class FolderPathRequestData
    {
        public string ProposedFolderPath { get; set; }
        public string FinalFolderPath { get; set; }
        public int IssueId { get; set; }
        public bool Abort { get; set; } = false;
    }
}
