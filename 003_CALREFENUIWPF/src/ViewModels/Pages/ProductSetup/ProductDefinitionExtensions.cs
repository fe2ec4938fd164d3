using System;
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.Utility;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
	/// <summary>
	/// Records edits to a product definition in its change log, one typed entry per kind of change,
	/// each with a path naming what changed.
	/// </summary>
	public static class ProductDefinitionExtensions
	{
		/// <summary>
		/// An index of -1 is the default when no position is given.
		/// </summary>
		public static void LogAddItem(this IProductDefinition pd, string[] path, string type, int index = -1)
		{
			var entry = new ProductAddItemChangeLogEntry
			{
				Type = type,
				Index = index
			};
			AddLogEntry(pd, entry, path);
		}

		public static void LogChangeType(this IProductDefinition pd, string[] path, string newType)
		{
			var entry = new ProductChangeTypeChangeLogEntry
			{
				NewType = newType
			};
			AddLogEntry(pd, entry, path);
		}

		public static void LogImport(this IProductDefinition pd, string[] path, string what)
		{
			var entry = new ProductImportChangeLogEntry
			{
				What = what
			};
			AddLogEntry(pd, entry, path);
		}

		public static void LogMoveItem(this IProductDefinition pd, string[] path, int index)
		{
			var entry = new ProductMoveItemChangeLogEntry
			{
				Index = index
			};
			AddLogEntry(pd, entry, path);
		}

		public static void LogRemoveItem(this IProductDefinition pd, string[] path)
		{
			var entry = new ProductRemoveItemChangeLogEntry();
			AddLogEntry(pd, entry, path);
		}

		public static void LogRenameItem(this IProductDefinition pd, string[] path, string newName)
		{
			var entry = new ProductRenameItemChangeLogEntry()
			{
				NewName = newName
			};
			AddLogEntry(pd, entry, path);
		}

		/// <summary>
		/// The value is stored as text so the log reads the same in any language.
		/// </summary>
		public static void LogSimplePropertyChange(this IProductDefinition pd, string[] path, object value)
		{
			var entry = new ProductSimplePropertyChangeLogEntry
			{
				Value = value switch
				{
					// In essence, this should be handled by the object's ToString-methods.
					// However, since we need a language independent way of storing values,
					// some special handling is required for the WPF-objects and enums which
					// provide a localized string as text representation.
					Enum e => e.ToLocalizableText(),
					NamedByteData v => v.Name,
					NamedByteDataCollection mv => mv.Name,
					NamingPattern pat => pat.Pattern,
					ResultDescription rd => rd.GetLocalizableQualifiedName(" / ").GetLocalizableString(),
					ResultDescriptionCollection rdc => rdc.Select(rd => rd.GetLocalizableQualifiedName(" / ").GetLocalizableString()).JoinToLocalizableText(", "),
					IEnumerable<string> strings => strings.JoinToLocalizableText(", "),
					_ => value?.ToString()
				}
			};
			AddLogEntry(pd, entry, path);
		}

		private static void AddLogEntry(this IProductDefinition pd, ProductChangeLogEntry entry, string[] path)
		{
			// When not running in process, just discard the entry.
			if (!UserInterface.IsInProcess) return;
			var pc = pd.Current;
			// A definition may carry no change log yet; the first logged change creates it.
			pc.ChangeLog ??= new ProductChangeLog();
			// The id is taken before the fold check below, so a folded entry must hand it back to
			// keep ids gapless.
			entry.ChangeId = ++pc.ChangeLog.LastChangeId;
			entry.Timestamp = CalrefenDateTime.UtcNow;
			entry.User = UACRelayCommand.AuthenticatedUser?.Name;
			entry.Path = path;

			// This variable will hold the changes already recorded before this operation.
			var entries = pc.ChangeLog.Entries ??= new List<ProductChangeLogEntry>();

			// If the current entry is a simple property change and there already is a change in the
			// log with the same path, timestamp is less than 10 minutes ago and there has not been
			// any other change since, just update this log entry instead of creating a  new one.
			if (entry is ProductSimplePropertyChangeLogEntry ce && entries.Count > 0 &&
				entries[^1] is ProductSimplePropertyChangeLogEntry le &&
				(ce.Timestamp - le.Timestamp).TotalSeconds < 600 &&
				ce.Path.SequenceEqual(le.Path))
			{
				// Moving the timestamp forward lets a steady run of edits keep folding, as long as
				// each comes within 600 seconds of the last.
				le.Timestamp = ce.Timestamp;
				le.Value = ce.Value;
				// Counts how many edits were folded into this entry, so the log still shows the
				// value changed several times.
				le.IntermediateSteps++;
				// Gives back the id reserved above, since no new entry is stored.
				pc.ChangeLog.LastChangeId--;
				return;
			}

			// Otherwise just add a new entry to the log.
			pc.ChangeLog.Entries!.Add(entry);
		}
	}
}
