/*
 * Label built from a ZPL template plus a string map of its properties.
 */
using System;
using System.Collections.Generic;

namespace EvraFen.ZplLabelPrint
{
	public interface IZplLabel
	{
		ZplTemplate ZplTemplate { get; }

		Dictionary<String, String> GetZplProperties();
	}
}
