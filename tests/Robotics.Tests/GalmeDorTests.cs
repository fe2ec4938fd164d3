using System;
using System.IO;
using CALREFEN.GalmeDor;
using Xunit;

namespace Robotics.Tests
{
	public class GalmeDorTests
	{
		/// <summary>
		/// The new menu asks each application's licence manager for the features of its template folders. In a debug
		/// build the manager reads the application's plain licence file from the working directory; one that lists no
		/// feature licenses nothing, so the menu falls back to the default templates.
		/// </summary>
		[Fact]
		public void GalmeDorLicenseManager_RefusesFeatureWithoutLicence()
		{
			var applicationName = "GalmeDorTests" + Guid.NewGuid().ToString("N");
			var licenseFile = Path.Combine(Environment.CurrentDirectory, applicationName + ".license");
			File.WriteAllText(licenseFile, "; no features\r\n");
			try
			{
				var manager = new GalmeDorLicenseManager(applicationName);

				Assert.False(manager.IsLicensed(new[] { "MI_OSS_GalmeDor", "1.0" }));
			}
			finally
			{
				File.Delete(licenseFile);
			}
		}
	}
}
