// Stand-in for the licence connector of the licensing enforcement library (not served). It
// reaches no licence server and finds no licence: the feature list is always empty, so every
// licence check refuses.
using System;
using System.Collections.Generic;
using Zeiss.Licensing.EnforcementNet.NativeLibrary;

namespace Zeiss.Licensing.EnforcementNet
{
	/// <summary>
	/// A licensed feature that can be taken and given back.
	/// </summary>
	public interface IFeature
	{
		string Name { get; }

		string Version { get; }

		void Consume();

		void Release();
	}

	/// <summary>
	/// Connection to the licence store; the stand-in holds no licence.
	/// </summary>
	public sealed class SwlConnector : IDisposable
	{
		private readonly Action<string> _logInformation;

		public SwlConnector(Action<string> logInformation, Action<string> logError, Action<string> logDebug,
			SwlEnvironment environment, string networkMode, string configuration, bool useNetwork)
		{
			_logInformation = logInformation;
			_logInformation?.Invoke($"Licence connector ({environment}, {networkMode}) found no licence store.");
		}

		public IEnumerable<IFeature> GetAvailableFeatureList()
		{
			return Array.Empty<IFeature>();
		}

		public void Dispose()
		{
		}
	}
}
