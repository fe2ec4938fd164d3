/*
 * Bit flags for where an input request applies, so Global | Group equals 3.
 */
using System;

namespace CALREFEN.Common
{
	[Flags]
	public enum InputRequestScope
	{
		Global = 1,
		Group = 2
	}
}
