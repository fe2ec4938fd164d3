using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Application;
using CALREFEN.Toolkit.Interfaces;
using System.IO;

namespace CALREFEN.Toolkit.Composables
{
	public abstract class ManagedApplicationBase: InitializableComposableBase, IManagedApplication
	{
		/// <summary>
		/// Resolved in PreSubcomponentsInit and read by GetLaunchItem, so launch items built before
		/// initialisation carry null here.
		/// </summary>
		private string _effectiveExecutablePath;
		private string _effectiveParameters;

		/// <summary>
		/// Base for composables that describe an external program to launch. Configured properties
		/// are resolved into an effective executable path and parameter string during
		/// PreSubcomponentsInit. GetLaunchItem then turns them into a LaunchItem with text window
		/// and restart modes and a millisecond delay. Subclasses supply the default path and
		/// parameters and may narrow the offered window states or drop the delay.
		/// UpdateComposableProperties hides the matching editor properties to fit.
		/// </summary>
		protected ManagedApplicationBase ()
		{
			var composableType = ComposableReflector.GetComposableType (GetType ());
			// The display name comes from the type's ComposableType attribute, localised.
			Name = composableType.DisplayName.Localize ();
		}

		[Property ("ExecutablePath",
			displayName: "ManagedApplicationBase_ExecutablePath_Name",
			category: "General",
			description: "ManagedApplicationBase_ExecutablePath_Description",
			SortOrder = 2)]
		public string ExecutablePath { get; set; }

		[Property ("WorkingDirectory",
			displayName: "ManagedApplicationBase_WorkingDirectory_Name",
			category: "General",
			description: "ManagedApplicationBase_WorkingDirectory_Description",
			SortOrder = 3)]
		public string WorkingDirectory { get; set; }

		[Property ("Parameters",
			displayName: "ManagedApplicationBase_Parameters_Name",
			category: "General",
			description: "ManagedApplicationBase_Parameters_Description",
			SortOrder = 4)]
		public string Parameters { get; set; }

		[Property ("StartupWindowState",
			displayName: "ManagedApplicationBase_StartupWindowState_Name",
			category: "General",
			description: "ManagedApplicationBase_StartupWindowState_Description",
			SortOrder = 5,
			EditorType = Common.Constants.EditorType.Enumeration)]
		public ManagedApplicationStartupWindowState StartupWindowState { get; set; }

		[Property ("DelaySeconds",
			displayName: "ManagedApplicationBase_DelaySeconds_Name",
			category: "General",
			description: "ManagedApplicationBase_DelaySeconds_Description",
			SortOrder = 6)]
		public int DelaySeconds { get; set; }

		[Property ("CloseOnExit",
			displayName: "ManagedApplicationBase_CloseOnExit_Name",
			category: "General",
			description: "ManagedApplicationBase_CloseOnExit_Description",
			DefaultValue = true,
			SortOrder = 7)]
		public bool CloseOnExit { get; set; }

		[Property ("RestartBehavior",
			displayName: "ManagedApplicationBase_RestartBehavior_Name",
			category: "General",
			description: "ManagedApplicationBase_RestartBehavior_Description",
			SortOrder = 8)]
		public ManagedApplicationRestartBehavior RestartBehavior { get; set; }

		protected abstract string GetDefaultExecutablePath ();
		protected abstract string GetEffectiveParameters ();

		public override bool PostSubcomponentsInit()
		{
			return true;
		}

		public override void PreSubcomponentsDeInit()
		{
		}

		public override void PreSubcomponentsInit()
		{
			// A blank path falls back to the subclass default; File.Exists returns false for null,
			// so a missing default also ends in the exception.
			_effectiveExecutablePath = !String.IsNullOrWhiteSpace (ExecutablePath) ? ExecutablePath : GetDefaultExecutablePath ();
			if (!File.Exists (_effectiveExecutablePath)) {
				throw new ComposableException (UniqueID, $"Executable does not exist: \"{_effectiveExecutablePath}\"", Name);
			}
			_effectiveParameters = GetEffectiveParameters ();
		}

		public LaunchItem GetLaunchItem ()
		{
			var item = new LaunchItem {
				Name = Name,
				Path = _effectiveExecutablePath,
				WorkingDirectory = WorkingDirectory,
				Parameters = !String.IsNullOrWhiteSpace (_effectiveParameters) ? new [] { _effectiveParameters } : null,
				WindowState = StartupWindowState switch {
					ManagedApplicationStartupWindowState.Default => "normal",
					ManagedApplicationStartupWindowState.Maximized => "maximized",
					ManagedApplicationStartupWindowState.Minimized => "minimized",
					ManagedApplicationStartupWindowState.Hidden => "hidden",
					_ => throw new NotSupportedException ($"Unknown startup window state: {StartupWindowState}")
				},
				Delay = SupportsDelay () ? DelaySeconds * 1000 : 0,
				CloseOnExit = CloseOnExit,
				RestartBehavior = RestartBehavior switch {
					ManagedApplicationRestartBehavior.None => "none",
					ManagedApplicationRestartBehavior.Restart => "restart",
					_ => throw new NotSupportedException ($"Unknown restart behavior: {RestartBehavior}")
				}
			};
			return item;
		}

		/// <summary>
		/// The default array has one element, the enum's zero value, so the window state property
		/// stays hidden.
		/// </summary>
		protected virtual ManagedApplicationStartupWindowState[] GetAvailableStartupWindowStates () => new ManagedApplicationStartupWindowState[1];
		protected virtual bool SupportsDelay () => true;

		protected override List<PropertyAttribute> UpdateComposableProperties (List<PropertyAttribute> properties)
		{
			var result = base.UpdateComposableProperties (properties);
			// Single throws unless exactly one property carries this name.
			var startupWindowState = result.Single (x => x.Name == "StartupWindowState");
			var availableStates = GetAvailableStartupWindowStates ().Cast<object> ().ToArray ();
			startupWindowState.AvailableValues = availableStates;
			// The editor shows the choice only when there is more than one state to pick.
			startupWindowState.IsVisible = availableStates.Length > 1;

			result.Single (x => x.Name == "DelaySeconds").IsVisible = SupportsDelay ();

			return result;
		}
	}
}
