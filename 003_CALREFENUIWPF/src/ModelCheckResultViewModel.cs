/*
 * Wraps a check result as a popup view model whose Message is the result's text in the current
 * language, filled with its parameters. Localize runs at construction and again on each open, so a
 * language change made while the popup was closed shows up. Activate runs the optional callback
 * before making the popup visible.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF
{
	public class ModelCheckResultViewModel : PopupViewModelBase
	{
		public ModelCheckResult Model { get; }
		public ModelCheckResultType Type => Model.Type;

		private LazyLocalizationString _message;
		public LazyLocalizationString Message
		{
			get => _message;
			protected set
			{
				if (value == _message)
					return;

				_message = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		private ViewModelBase _details;
		public ViewModelBase Details
		{
			get { return _details; }
			set
			{
				if (value == _details)
					return;

				_details = value;
				OnPropertyChanged(nameof(Details));
			}
		}

		public Action OnActivate { get; set; }

		public void Activate()
		{
			OnActivate?.Invoke();
			IsVisible = true;
		}

		public ModelCheckResultViewModel(ModelCheckResult model, Action onActivate = null)
		{
			Model = model;
			OnActivate = onActivate;
			Localize();
		}

		protected override bool OnOpen()
		{
			Localize();
			return true;
		}

		public void Localize()
		{
			// Text already marked as localized is used as is; otherwise it goes through Localize
			// first, and an empty result clears Message.
			var message = (Model.IsLocalized) ? Model.Message : Model.Message.Localize();
			if (string.IsNullOrEmpty(message))
			{
				Message = null;
				return;
			}
			if (Model.MessageParameters != null)
			{
				// Each parameter that is encoded localizable text is localized before
				// substitution, so a placeholder such as {0} receives translated text rather than
				// the encoded form.
				var parameters = Model.MessageParameters.Select(x => x.IsEncodedLocalizableText() ? x.Localize() : x).ToArray();
				message = string.Format(message, parameters);
			}
			Message = new LazyLocalizationString(message);
		}

		/// <summary>
		/// Returns null for a null result, where the constructor would throw because Localize reads
		/// Model.
		/// </summary>
		public static ModelCheckResultViewModel Create(ModelCheckResult modelCheckResult, Action onActivate = null)
		{
			if (modelCheckResult == null)
				return null;
			return new ModelCheckResultViewModel(modelCheckResult, onActivate);
		}
	}
}
