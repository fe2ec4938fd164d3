using CALREFEN.Composables;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Toolkit.Composables
{
	[ComposableType (ComposableKind.ManagedProcessLinker, displayName: "ManagedProcessLinker")]
	public class ManagedProcessLinker : ManagedApplicationBase
	{
		/// <summary>
		/// Launches the ProcessLinker executable with only default or hidden window states and no
		/// start delay. When no path is configured it searches upward from the running assembly for
		/// a ProcessLinker folder. When no parameters are set, it builds a "-p" argument pointing
		/// at a sibling ProcessLinker settings folder of the application repository.
		/// </summary>
		protected override ManagedApplicationStartupWindowState[] GetAvailableStartupWindowStates() => new[] {
			ManagedApplicationStartupWindowState.Default,
			ManagedApplicationStartupWindowState.Hidden
		};

		protected override string GetDefaultExecutablePath ()
		{
			var item = Assembly.GetExecutingAssembly ().Location;
			// Checks the assembly's folder and then each ancestor up to the root, taking the first
			// subfolder named ending in ProcessLinker that holds the executable.
			for (var dir = Path.GetDirectoryName (item); dir != null; dir = Path.GetDirectoryName (dir)) {
				var processLinkerDir = Directory.GetDirectories (dir).FirstOrDefault (x => x.EndsWith ("ProcessLinker", StringComparison.Ordinal) && Directory.GetFiles (x).Any (y => y.EndsWith ("ProcessLinker.exe", StringComparison.Ordinal)));
				if (processLinkerDir != null) {
					return Path.Combine (processLinkerDir, "ProcessLinker.exe");
				}
			}

			// Null here makes PreSubcomponentsInit throw because the path does not exist.
			return null;
		}

		protected override string GetEffectiveParameters ()
		{
			if (!String.IsNullOrWhiteSpace (Parameters)) {
				return Parameters;
			}

			// Uses the nearest ancestor application controller; without one, or without the
			// sibling folder or its Settings.plcx, no parameters are passed.
			var applicationRepository = this.FindParentComponentsOfTypeRecursive<IApplicationController> ().FirstOrDefault ()?.ApplicationRepository;
			if (applicationRepository == null) {
				return null;
			}

			if (!applicationRepository.ExistsDirectory ("..\\ProcessLinker")) {
				return null;
			}

			var processLinkerRepository = applicationRepository.CreateRepository ("..\\ProcessLinker");
			if (!processLinkerRepository.ExistsFile ("Settings.plcx")) {
				return null;
			}

			return $"-p \"{applicationRepository.GetPath ("..\\ProcessLinker")}\"";
		}

		protected override bool SupportsDelay () => false;
	}
}
