/*
 * Holds the display name, category and relative file path of one system configuration template.
 */
namespace CALREFEN.Toolkit
{
	public class SystemConfigurationTemplateInfo
	{
		public string DisplayName { get; set; }
		public string Category { get; set; }
		public string RelativeFile { get; set; }
	}
}
