using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Provides methods to reflect base calculation properties
	/// </summary>
	public static class CalculationReflector
	{
		/// <summary>
		/// Returns null when the type carries no CalculationAttribute; inherited attributes are
		/// included.
		/// </summary>
		public static CalculationAttribute GetCalculationAttribute(ICalculation calculation)
		{
			var attributes = calculation.GetType().GetCustomAttributes(typeof(CalculationAttribute), true);

			if (attributes.Length == 0)
			{
				return null;
			}

			return attributes[0] as CalculationAttribute;
		}

		/// <summary>
		/// Returns all available options for a <see cref="ICalculation"/>
		/// </summary>
		/// <param name="calculation"></param>
		/// <returns></returns>
		public static CalculationOptions GetCalculationOptions(ICalculation calculation)
		{
			// The calculation's option collection is cloned first, so overwriting values below
			// does not change calculation.Options.
			var propertyCollection = calculation.Options.Clone();

			var properties = PropertyReflector.GetProperties(calculation);

			foreach (var propertyAttribute in properties)
			{
				// Only options that already exist in the collection are refreshed; reflected
				// properties with no matching option are not added.
				var property = propertyCollection[propertyAttribute.Name];
				if (property != null)
				{
					property.Value = propertyAttribute.GetValue();
				}
			}

			return propertyCollection;
		}

		/// <summary>
		/// Sets the default values of the calculation options on the specified calculation instance
		/// </summary>
		/// <param name="calculation"></param>
		public static void SetDefaultOptions(ICalculation calculation)
		{
			var properties = PropertyReflector.GetProperties(calculation);

			foreach (var propertyAttribute in properties)
			{
				if (propertyAttribute.DefaultValue != null)
				{
					// A null default means no default, so that property keeps its current value.
					propertyAttribute.SetValue(propertyAttribute.DefaultValue);
				}
			}
		}

		/// <summary>
		/// Get all calculation attributes from calculations in an assembly. 
		/// This method is used when the calculation-dll is loaded.
		/// The returned array contains all available calculations from a dll; 
		/// </summary>
		public static CalculationAttribute[] GetCalculationTypes(Assembly assembly)
		{
			var result = new List<CalculationAttribute>();
			// GetTypes throws if any type in the assembly cannot be loaded; the exception is not
			// caught here.
			var types = assembly.GetTypes();

			foreach (var type in types)
			{
				var info = GetCalculationType(type);
				if (info != null)
				{
					// GetCalculationType already sets RuntimeType; this repeats it for the same
					// type.
					info.RuntimeType = type;
					result.Add(info);
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Get calculation info of a calculation type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static CalculationAttribute GetCalculationType(Type type)
		{
			var attributes = type.GetCustomAttributes(typeof(CalculationAttribute), true);

			if (attributes.Length == 0)
			{
				return null;
			}

			// Only the first attribute found is used.
			if (!(attributes[0] is CalculationAttribute attribute))
			{
				return null;
			}

			// The attribute object returned by reflection is modified here, which later lets the
			// factory create the type from the attribute alone.
			attribute.RuntimeType = type;
			return attribute;
		}

		/// <summary>
		/// Creates a default instance of a calculation description based on the information inside the calculation attribute.
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		public static CalculationDescription CreateDefaultCalculationDescription(CalculationAttribute attribute)
		{
			// The name starts empty; only type, category and importance come from the attribute.
			var result = new CalculationDescription {CalculationType = attribute.CalculationType, CalculationName = string.Empty, CalculationCategory = attribute.Category, Importance = attribute.Importance};

			var properties = PropertyReflector.GetProperties(attribute.RuntimeType);

			foreach (var propertyAttribute in properties)
			{
				result.Options.Add(new Property(propertyAttribute.Name, propertyAttribute.PropertyType, propertyAttribute.DefaultValue));
			}

			return result;
		}

		/// <summary>
		/// Get the calculation options
		/// </summary>
		/// <param name="calculation"></param>
		/// <returns></returns>
		public static CalculationOptions GetDefaultOptions(ICalculation calculation)
		{
			CalculationOptions result = new CalculationOptions();


			var properties = PropertyReflector.GetProperties(calculation);
			foreach (var propertyAttribute in properties)
			{
				// Despite the method name, each value is read from the current instance rather
				// than from the declared default.
				result.Add(new Property(propertyAttribute.Name, propertyAttribute.PropertyType, propertyAttribute.GetValue())
				{
					Category = propertyAttribute.Category,
					DisplayName = propertyAttribute.DisplayName,
					Description = propertyAttribute.Description,
					FileExtensions = propertyAttribute.FileExtensions,
					IsReadOnly = propertyAttribute.IsReadonly,
					IsVisible = propertyAttribute.IsVisible,
					SortOrder = propertyAttribute.SortOrder,
					AvailableValues = propertyAttribute.AvailableValues
				});
			}

			return result;
		}

		/// <summary>
		/// Set the options of the <see cref="ICalculation"/> derived instance
		/// </summary>
		/// <param name="target"></param>
		/// <param name="properties"></param>
		public static void SetProperties(ICalculation target, IPropertyCollection properties)
		{
			List<PropertyAttribute> attributes = PropertyReflector.GetProperties(target);

			foreach (var attribute in attributes)
			{
				// The first option with a matching name wins; later duplicates are ignored for
				// reflected properties.
				var property = properties.FirstOrDefault(x => x.Name == attribute.Name);
				if (property != null)
				{
					attribute.SetValue(property.Value);
				}
			}

			// Options that match no reflected property are kept as dynamic options. Each call
			// appends clones, so calling it twice with the same input adds them twice.
			var dynamicProperties = properties.Where(x => attributes.All(y => x.Name != y.Name));

			foreach (var dynamicProperty in dynamicProperties)
			{
				target.Options.Add(dynamicProperty.Clone());
			}
		}

	}
}
