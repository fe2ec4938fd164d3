/*
 * Registers a fixed license contract with SciChart by passing its XML text to the static
 * SciChartSurface.SetRuntimeLicenseKey, which the using static directive makes callable without a
 * type name.
 */
using static Abt.Controls.SciChart.Visuals.SciChartSurface;

namespace CALREFEN.UI.WPF
{
	public static class SciChartUtils
	{
		public static void RegisterLicense()
		{
			SetRuntimeLicenseKey(@"
<LicenseContract>
  <Customer>Example Customer Ltd</Customer>
  <OrderId>ORDER-ID-PLACEHOLDER</OrderId>
  <LicenseCount>1</LicenseCount>
  <IsTrialLicense>false</IsTrialLicense>
  <SupportExpires>07/22/2015 00:00:00</SupportExpires>
  <ProductCode>SC-SRC</ProductCode>
  <KeyCode>LICENSE-KEY-PLACEHOLDER</KeyCode>
</LicenseContract>
");
		}
	}
}
