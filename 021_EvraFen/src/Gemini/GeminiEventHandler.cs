/*
 * Signature of a callback that receives a single issue.
 */
namespace EvraFen.Gemini
{
	public delegate void GeminiIssueEventHandler(EvraFen.Data.Issue issue);
}
