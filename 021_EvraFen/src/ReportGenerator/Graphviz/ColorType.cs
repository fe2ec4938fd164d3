/*
 * Named colors for Graphviz output: black, blue, gray90 and white.
 */
namespace EvraFen.ReportGenerator.Graphviz
{
	public enum ColorType
	{
		Black,
		Blue,
		Gray90,
		White
	}
}
