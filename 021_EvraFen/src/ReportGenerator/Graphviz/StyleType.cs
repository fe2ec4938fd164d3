/*
 * Graphviz drawing styles: bold, dotted or filled.
 */
namespace EvraFen.ReportGenerator.Graphviz
{
	public enum StyleType
	{
		Bold,
		Dotted,
		Filled
	}
}
