/*
 * Chooses how chapters are numbered: taken from the issue, or auto-incremented.
 */
namespace EvraFen.ReportGenerator
{
	public enum ChapterMode
	{
		FromIssue,
		AutoIncrementMultiChapterFromIssue,
		AutoIncrementSingleChapterFromConfig
	}
}
