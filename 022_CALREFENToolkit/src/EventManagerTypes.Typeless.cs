using System;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Not marked for serialization, so this event is only delivered in process.
	/// </summary>
	public class ApplicationConfigurationChangedEventArgs : EventArgs
	{
		public ApplicationConfigurationChangedEventArgs(ConfigurationSection configuration)
		{
			Configuration = configuration;
		}

		/// <summary>
		/// Gets the configuration that has been modified.
		/// </summary>
		/// 
		/// <value>The configuration.</value>
		public ConfigurationSection Configuration { get; private set; }
	}
}
