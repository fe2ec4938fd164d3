/*
 * Supported ZPL label kinds, named by their size or stock.
 */
namespace EvraFen.ZplLabelPrint
{
	public enum ZplLabelType
	{
		Type29x90,
		Type54x17,
		Type54NotAdhesive,
		Type62Yellow,
		Type62x29,
		Type102x51,
		Type100x157
	}
}
