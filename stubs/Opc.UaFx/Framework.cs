// Stand-in for the OPC UA framework (not served): licensing and certificate hooks.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Opc.UaFx
{
	/// <summary>
	/// Takes the framework's licence key. The stand-in cannot validate any key, so every key
	/// leaves it in evaluation mode.
	/// </summary>
	public static class Licenser
	{
		public static string LicenseKey { get; set; }

		public static OpcLicenseInfo LicenseInfo => new OpcLicenseInfo();
	}

	public sealed class OpcLicenseInfo
	{
		public bool IsExpired => false;

		public bool IsEvaluation => true;
	}

	public sealed class OpcCertificateQueryEventArgs : EventArgs
	{
		public X509Certificate2 Certificate { get; set; }

		public X509KeyStorageFlags? KeyStorage { get; set; }

		public byte[] RawData { get; set; }

		public string Password { get; set; }

		public string Path { get; set; }
	}

	/// <summary>
	/// Asks the handlers for a certificate instance before the framework builds one.
	/// </summary>
	public static class OpcCertificateManager
	{
		public static event EventHandler<OpcCertificateQueryEventArgs> QueryInstance;

		internal static X509Certificate2 Query(OpcCertificateQueryEventArgs args)
		{
			QueryInstance?.Invoke(null, args);
			return args.Certificate;
		}
	}
}
