namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Contains information about a configuration template/package..
    /// </summary>
    public class SystemConfigurationTemplateInfo
    {
        /// <summary>
        /// Gets or sets the name of the displayed.
        /// </summary>
        /// <value>The name of the displayed.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the relative file that contains the configuration package.
        /// </summary>
        /// <value>The relative file.</value>
        public string RelativeFile { get; set; }
    }
}
