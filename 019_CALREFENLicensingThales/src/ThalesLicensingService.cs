/*
 * Provides one shared service that reports whether license features are available, caching each
 * answer. The constructor connects to the licensing library and loads the available feature list
 * once. If that fails, it falls back to an empty list, so every check returns false. IsLicensed
 * first consults the cache. Otherwise it matches the feature by name and version and probes it by
 * consuming and releasing it. The same _mutex guards both instance creation and cache access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zeiss.Licensing.EnforcementNet;
using Zeiss.Licensing.EnforcementNet.NativeLibrary;

namespace CALREFEN.Licensing.Thales
{
	public sealed class ThalesLicensingService : IDisposable, ILicensingService
	{
		private static ThalesLicensingService _instance = null;
		private static readonly object _mutex = new();

		/// <summary>
		/// The outer null test skips the lock once the instance exists, and the inner test stops
		/// racing threads from each creating one; only the first caller's logger is kept.
		/// </summary>
		public static ThalesLicensingService GetInstance(ILicensingServiceLogger logger = null)
		{
			if (_instance == null)
			{
				lock (_mutex)
				{
					if (_instance == null)
					{
						_instance = new ThalesLicensingService(logger);
					}
				}
			}

			return _instance;
		}

		#region Implementation

		private readonly ILicensingServiceLogger _logger;
		private readonly SwlConnector _api = null;

		/// <summary>
		/// Dictionary stores already requested license features to make necessary license calls only once.
		/// Prevents from repeatedly checking whether a license exists is released, etc.
		/// </summary>
		private readonly Dictionary<LicenseFeature, bool> _featureCache = new();

		private ThalesLicensingService(ILicensingServiceLogger logger)
		{
			_logger = logger;

			try
			{
				if (_logger != null)
				{
					_logger.LogDebug("Creating ThalesLicensingService.");
				}

				_api = new SwlConnector(LogInformation, LogError, LogDebug, SwlEnvironment.Release, "no-net", null, false);

				_availableFeatures = _api.GetAvailableFeatureList().ToList();
			}
			catch (Exception ex)
			{
				if (_logger != null)
				{
					_logger.LogWarning("Error creating ThalesLicensingService: " + ex.Message + ".");
				}

				_availableFeatures = new List<IFeature>();
			}
		}

		private readonly List<IFeature> _availableFeatures;

		public void Dispose()
		{
			_api?.Dispose();
		}

		public bool IsLicensed(LicenseFeature feature)
		{
			// Lookup and insert happen under one lock, so two threads cannot both miss the cache
			// and then Add the same key.
			lock (_mutex)
			{
				if (_featureCache.TryGetValue(feature, out var v))
				{
					return v;
				}

				// Name and Version must both match; a feature with the right name but another
				// version counts as unavailable.
				var licFeature = _availableFeatures.FirstOrDefault(x => x.Name == feature.Name && x.Version == feature.Version);

				if (licFeature == null)
				{
					_featureCache.Add(feature, false);

					_logger?.LogDebug($"License feature \"{feature}\" not available.");

					return false;
				}

				try
				{
					// Taking and immediately returning the feature proves it can be obtained
					// without holding it; an exception from either call caches false, and every
					// cached answer is reused afterward.
					licFeature.Consume();
					licFeature.Release();

					_featureCache.Add(feature, true);

					return true;
				}
				catch
				{
					_featureCache.Add(feature, false);
					_logger?.LogDebug($"License feature \"{feature}\" not available.");

					return false;
				}
			}
		}

		private void LogError(string message)
		{
			_logger?.LogError(message);
		}

		private void LogInformation(string message)
		{
			_logger?.LogInformation(message);
		}

		private void LogDebug(string message)
		{
			_logger?.LogDebug(message);
		}

		#endregion
	}
}
