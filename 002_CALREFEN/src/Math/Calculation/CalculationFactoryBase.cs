using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Math.Calculation
{
	/// <summary>
	/// Provides a base implementation of the ICalculationFactory
	/// Derived classes can implement their own routines 
	/// </summary>
	public abstract class CalculationFactoryBase : ICalculationFactory
	{
		/// <summary>
		/// A list of cached calculations
		/// </summary>
		protected readonly List<ICalculation> CalculationCache = new List<ICalculation>();

		/// <summary>
		/// A dictionary of available calculation, related to their type
		/// </summary>
		protected readonly Dictionary<string, Type> AvailableCalculations = new Dictionary<string, Type>();

		/// <summary>
		/// Creates a new instance of teh CalculationFactoryBase class.
		/// Loads the available calculations.
		/// </summary>
		protected CalculationFactoryBase()
		{
			// Each assembly is scanned once here, so calculation types are fixed when the factory
			// is built; calculations added to an assembly later are not picked up.
			var assemblies = GetAssemblies().Select(CalculationReflector.GetCalculationTypes);
			// A duplicate calculation type string throws from inside the constructor, so the whole
			// factory fails to construct rather than skipping one entry.
			assemblies.ForEach(AddAvailableCalculations);
		}

		/// <summary>
		/// Get the assemblies to load the calculations from. 
		/// By default, the calculation base assembly is selected
		/// </summary>
		/// <returns></returns>
		protected virtual IEnumerable<Assembly> GetAssemblies()
		{
			yield return Assembly.GetAssembly(GetType());
		}

		#region Implementation of ICalculationFactory

		/// <summary>
		/// A calculation is registered only if CanUseCalculation allows it and a trial instance can
		/// be created; the trial instance is thrown away.
		/// </summary>
		private void AddAvailableCalculations(CalculationAttribute[] attributes)
		{

			foreach (var attribute in attributes)
			{
				if (CanUseCalculation(attribute))
				{
					// test if we can instantiate the calc, else: skip it
					if (CreateCalculation(attribute.RuntimeType) != null)
					{
						// Two attributes that share one CalculationType string are treated as a
						// configuration error, even when they come from different assemblies.
						if (AvailableCalculations.ContainsKey(attribute.CalculationType))
							throw new CalculationException("Duplicate specification for calculation with type '{0}'. Change the calculation type of one of the affected calculations.", attribute.CalculationType);

						AvailableCalculations.Add(attribute.CalculationType, attribute.RuntimeType);
					}
				}
			}
		}

		/// <summary>
		/// Basic assessment function for calculation type
		/// Override this method in derived class to add more conditions
		/// This method indicates if we are allowed to use a specified calculation
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		protected virtual bool CanUseCalculation(CalculationAttribute attribute)
		{
			// By default every attributed calculation is accepted.
			return true;
		}

		private void CreateCalculationCache()
		{
			// Clearing first keeps the cache at exactly one instance per available calculation
			// when it is rebuilt.
			CalculationCache.Clear();

			foreach (var calculation in AvailableCalculations)
			{
				// These cached instances are shared by every call to GetAvailableCalculations;
				// CreateCalculation(string) still returns a fresh instance each time.
				CalculationCache.Add(CreateCalculation(calculation.Value));
			}
		}

		/// <summary>
		/// Force a Type to a calculation
		/// </summary>
		/// <param name="calculationType"></param>
		/// <returns></returns>
		protected virtual ICalculation CreateCalculation(Type calculationType)
		{
			try
			{
				// A type that does not implement ICalculation yields null here without an
				// exception, just like a type whose constructor fails.
				return Activator.CreateInstance(calculationType) as ICalculation;
			}
			catch (Exception)
			{
				// The failure is only logged, and the caller sees null; the registration step
				// relies on that null to skip the type.
				Logger.Information(string.Format("Can not create calculation of type '{0}'", calculationType), false);
				return null;
			}
		}


		/// <summary>
		/// Return all available calculations
		/// </summary>
		/// <returns></returns>
		public virtual CalculationDescriptionCollection GetAvailableCalculations()
		{
			// The cache is built lazily on first use; with no available calculations it stays
			// empty and is rebuilt on every call.
			if (CalculationCache.Count == 0)
			{
				CreateCalculationCache();
			}
			var result = new CalculationDescriptionCollection();
			foreach (var calculation in CalculationCache)
			{
				result.Add(calculation.GetDescription());
			}
			return result;
		}

		/// <summary>
		/// This interface implementation is not Thread-safe!
		/// Create an instance of a defined calculation. Example: "BSRResult"
		/// </summary>
		/// <param name="calculationType"></param>
		/// <returns></returns>
		public virtual ICalculation CreateCalculation(string calculationType)
		{
			// Whitespace-only names are rejected the same way as null, with an
			// ArgumentNullException.
			if (string.IsNullOrWhiteSpace(calculationType))
			{
				throw new ArgumentNullException(nameof(calculationType));
			}
			if (!AvailableCalculations.ContainsKey(calculationType))
			{
				throw new CalculationException("Calculation of type '{0}' not available", calculationType);
			}
			// Each call creates a new instance, which can still be null if construction now fails.
			return CreateCalculation(AvailableCalculations[calculationType]);
		}

		/// <summary>
		/// Create a calculation with description
		/// </summary>
		/// <param name="calculationInfo"></param>
		/// <returns></returns>
		public virtual ICalculation CreateCalculation(CalculationDescription calculationInfo)
		{
			if (calculationInfo == null) throw new ArgumentNullException(nameof(calculationInfo));
			return CreateCalculation(calculationInfo.CalculationType);
		}
		#endregion
	}
}
