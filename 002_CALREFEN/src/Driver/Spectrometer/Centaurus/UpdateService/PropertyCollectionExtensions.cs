using System;
using System.Globalization;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;

namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
	/// <summary>
	/// Checks and completes the properties of an exported descriptor or device property file
	/// (DescriptorStore): descriptor entries are named "[D:id:entry]", device properties
	/// "[P:service:number]" (see DescriptorConverter and DevicePropertyConverter).
	/// </summary>
	public static class PropertyCollectionExtensions
	{
		public static bool ContainsExportedDescriptor(this PropertyCollection props)
		{
			return props.Any(p => GetNameParts(p, DescriptorDefinitions.Prefix.Descriptor) != null);
		}

		public static bool ContainsExportedDeviceProperty(this PropertyCollection props)
		{
			return props.Any(p => GetNameParts(p, DescriptorDefinitions.Prefix.DeviceProperty) != null);
		}

		/// <summary>
		/// Gives every property without a category the category the converters give it when it is
		/// read from a device: "[0xIIII] type name" for a descriptor entry (the type is entry 3 of the
		/// same descriptor), "Common Data" or "Extended Data" for a device property.
		/// </summary>
		public static void TryToAddMissingCategories(this PropertyCollection props)
		{
			foreach (var property in props.Where(p => string.IsNullOrEmpty(p.Category)))
			{
				var descriptorParts = GetNameParts(property, DescriptorDefinitions.Prefix.Descriptor);
				if (descriptorParts != null && ushort.TryParse(descriptorParts[1], out var descriptorId))
				{
					var typeName = DescriptorConverter.BuildPropertyName(descriptorId, 3);
					var typeEntry = props.FirstOrDefault(p => p.Name == typeName);
					property.Category = typeEntry != null
						&& ushort.TryParse(Convert.ToString(typeEntry.Value, CultureInfo.InvariantCulture), out var descriptorType)
						&& DescriptorDefinitions.DescriptorTypeLookup.TryGetValue(descriptorType, out var descriptorTypeName)
							? String.Format("[0x{0:X4}] {1}", descriptorId, descriptorTypeName)
							: String.Format("[0x{0:X4}]", descriptorId);
					continue;
				}

				var devicePropertyParts = GetNameParts(property, DescriptorDefinitions.Prefix.DeviceProperty);
				if (devicePropertyParts != null && uint.TryParse(devicePropertyParts[2], out var number))
				{
					property.Category = number < DevicePropertyDefinitions.CalibrationDataDefinitions.Preset.CalibrationDataFirstExtendedEntry
						? "Common Data"
						: "Extended Data";
				}
			}
		}

		/// <summary>
		/// Returns {prefix, id, number} of a name "[prefix:id:number]", or null for any other name.
		/// </summary>
		static string[] GetNameParts(Property property, char prefix)
		{
			var name = property?.Name;
			if (name == null || name.Length < 7 || name[0] != '[' || name[1] != prefix || name[name.Length - 1] != ']')
				return null;

			var parts = name.Substring(1, name.Length - 2).Split(':');
			return parts.Length == 3 ? parts : null;
		}
	}
}
