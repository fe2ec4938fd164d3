/*
 * Fonts for Graphviz output; Arial is the only member.
 */
namespace EvraFen.ReportGenerator.Graphviz
{
	public enum FontType
	{
		Arial
	}
}
