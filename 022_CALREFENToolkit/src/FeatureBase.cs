/*
 * Gives features a configuration round trip. OnGetConfigurationProperties packs identity, the
 * enabled flag and the property list into a FeatureConfiguration. OnSetConfigurationProperties
 * copies the enabled flag and matching writable property values back. The initialization hooks do
 * nothing, and PostSubcomponentsInit reports success. FeatureConfiguration is the data-contract
 * carrier, and its section name is the owning process controller's name.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Process;
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace CALREFEN.Toolkit
{
	public abstract class FeatureBase : ConfigurableBase, IFeature
	{
		#region ConfigurableBase.OnGetConfigurationProperties

		protected override ConfigurationSection OnGetConfigurationProperties()
		{
			// Takes the Name of the first parent component that is an IProcessController; with no
			// such parent the result is null, and that becomes the configuration's section name.
			var parentProcessController = ParentComponents.Select(x =>x.Value).OfType<IProcessController>().FirstOrDefault()?.Name;
			return new FeatureConfiguration(
				UniqueID,
				parentProcessController, 
				Name, 
				CALREFEN.Composables.ComposableReflector
					.GetComposableType(GetType()).Name,
				Description
				)
			{
				IsEnabled = IsEnabled,
				Properties = ConfigurationProperties
			};
		}
		#endregion

		#region ConfigurableBase.OnSetConfigurationProperties

		protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
		{
			// Sections of any other type, and null, are ignored without error.
			var featureConfiguration = configurationSection as FeatureConfiguration;
			if (featureConfiguration != null)
			{
				IsEnabled = featureConfiguration.IsEnabled;
				if (featureConfiguration.Properties != null)
				{
					foreach (Property newProp in featureConfiguration.Properties)
					{
						// Incoming properties are matched by name to existing writable ones, and
						// unknown or read-only names are skipped. Example: an incoming Gain=2
						// updates a writable Gain but leaves a read-only Gain unchanged. If names
						// repeat, only the first match is updated.
						Property prop = ConfigurationProperties.FirstOrDefault(x => x.Name == newProp.Name && !x.IsReadOnly);
						if (prop != null)
						{
							prop.Value = newProp.Value;
						}
					}
				}
			}
		}
		#endregion
		public override void PreSubcomponentsInit()
		{
		}
		public override bool PostSubcomponentsInit()
		{
			return true;
		}
		public override void PreSubcomponentsDeInit()
		{

		}
	}

	[DataContract]
	[CALREFEN.Common.Reflection.ReflectionKnownType]
	public class FeatureConfiguration : ConfigurationSection
	{
		/// <summary>
		/// Kept as a serialized field because SectionName exposes it through a getter-only
		/// override.
		/// </summary>
		[DataMember] private readonly string _sectionName;

		public FeatureConfiguration(
			System.Guid sourceID,
			string sectionName,
			string name,
			string type,
			string description
			)
			: base(sourceID)
		{
			_sectionName = sectionName;
			Name = name;
			Type = type;
			Description = description;
		}


		public override string SectionName
		{
			get { return _sectionName; }
		}

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public string Type { get; private set; }

		[DataMember]
		public string Description { get; private set; }

		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public PropertyCollection Properties { get; set; }
	}
}
