/*
 * Holds a parsed certificate bundle: declared file count, the date used for version comparison,
 * version text and the contained files.
 */
using System;

using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Process.Referencing.Certificates.Model
{
    public class CertificateBundle
	{
		public int Count
		{
			get; set;
		}

		public DateTime Date
		{
			get; set;
		}

		public string Version
		{
			get; set;
		}

		public NamedByteDataCollection CertificateFiles
		{
			get; set;
		}
	}
}
