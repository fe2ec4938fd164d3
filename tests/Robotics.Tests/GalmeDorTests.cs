using System;
using System.IO;
using System.Net;
using CALREFEN.GalmeDor;
using CALREFEN.GalmeDor.Validation;
using Xunit;

namespace Robotics.Tests
{
	public class GalmeDorTests
	{
		/// <summary>
		/// The SMC pane's address entry is a required IP validator: text that does not parse is reported and the last
		/// valid address is kept; an empty entry is reported as missing.
		/// </summary>
		[Fact]
		public void IPValidator_RequiredEntry_ReportsBadTextAndKeepsLastAddress()
		{
			var entry = new IPValidator(true) { TextValue = "192.168.0.10" };
			Assert.Equal(string.Empty, entry["TextValue"]);

			entry.TextValue = "192.168.0.300";
			Assert.Equal("This is not a valid ip address", entry["TextValue"]);
			Assert.True(entry.HasError);
			Assert.Equal(IPAddress.Parse("192.168.0.10"), entry.Value);

			entry.TextValue = "";
			Assert.Equal("This _value is required", entry["TextValue"]);
		}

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
