/*
 * Node shapes for Graphviz output, named after Graphviz's own shape keywords.
 */
namespace EvraFen.ReportGenerator.Graphviz
{
	public enum ShapeType
	{
		Box,
		Diamond,
		Doublecircle,
		Egg,
		Ellipse,
		Hexagon,
		Invtrapezium,
		Invtriangle,
		Octagon,
		Parallelogram,
		Point,
		Polygon,
		Trapezium,
		Triangle,
		Tripleoctagon
	}
}
