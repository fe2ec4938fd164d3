/*
 * Wraps one IProperty model as an editable row of the property list. The row mirrors the model's
 * value, read-only, visible and sort-order flags into its own properties and listens weakly for
 * the model's PropertyChanged. Each such notification reaches ReceiveWeakEvent, which reruns
 * Update to pull the model's state back in. Edits to Value are written to the model first, and the
 * cached value only catches up when that refresh arrives. Name, category and description come from
 * Localize, which uses settings on the editor reached through List.Parent. Subclasses hook in
 * through OnValueChanged, OnUpdate and OnIsDefaultChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

[DebuggerDisplay("Name = {Name} Value = {Value}")]
public class PropertyListItemViewModel : ListItemViewModelBase<PropertyListViewModel, PropertyListItemViewModel>, IWeakEventListener, ILocalizableViewModel, IModelCheckableViewModel, IInteractionItem
{
	/// <summary>
	/// Changed only through the Model setter, which moves the weak PropertyChanged subscription
	/// from the old model to the new one.
	/// </summary>
	private IProperty _model;
	/// <summary>
	/// Cached copy of Model.Value, assigned only in Update; the Value setter never writes it
	/// directly.
	/// </summary>
	private object _value;
	private bool _bindWithOnPropertyChanged;
	private bool _setFocus;
	private string _highlight;
	private bool _isReadOnly;
	private bool _isVisible;
	private bool _isDefault;
	private uint _sortOrder;
	private string _category;
	private string _name;
	private string _description;
	private ModelCheckResultViewModel _modelCheckResult;
	/// <summary>
	/// Fixed at construction; when true, Update also subscribes to a value that implements
	/// INotifyPropertyChanged.
	/// </summary>
	private readonly bool _shouldReactSubModelChanges;

	public IProperty Model
	{
		get
		{
			return _model;
		}
		private set
		{
			// Returning early on the same instance keeps the listener from being added twice.
			if (value == _model)
			{
				return;
			}
			if (_model != null)
			{
				PropertyChangedEventManager.RemoveListener(_model, this, string.Empty);
			}
			_model = value;
			OnPropertyChanged("Model");
			if (_model != null)
			{
				PropertyChangedEventManager.AddListener(_model, this, string.Empty);
			}
		}
	}

	public virtual object Value
	{
		get
		{
			return _value;
		}
		set
		{
			// Values count as equal when they are the same reference or both are non-null and
			// Equals holds; a boxed 5 replacing a boxed 5 is therefore a no-op.
			if ((_value == value) || ((_value != null) && (value != null) && _value.Equals(value)))
			{
				return;
			}
			// The model may refuse or adjust the value, so the value before the write is kept to
			// see whether anything really changed.
			object oldValue = _value;
			Model.Value = value;
			// When the model still holds the old value after the write, nothing has changed and
			// the editor is not told of a modification.
			if ((Model.Value == oldValue) || ((Model.Value != null) && (oldValue != null) && Model.Value.Equals(oldValue)))
			{
				return;
			}
			// _value is not assigned here; it is refreshed by Update once the model's
			// PropertyChanged reaches ReceiveWeakEvent.
			base.List?.Parent.InvokePropertyModified(Model.Name);
		}
	}

	protected virtual void OnValueChanged()
	{
	}

	public bool IsEditable => !IsReadOnly;

	public bool BindWithOnPropertyChanged
	{
		get
		{
			return _bindWithOnPropertyChanged;
		}
		set
		{
			if (value == _bindWithOnPropertyChanged)
			{
				return;
			}
			_bindWithOnPropertyChanged = value;
			OnPropertyChanged("BindWithOnPropertyChanged");
		}
	}

	public bool SetFocus
	{
		get
		{
			return _setFocus;
		}
		set
		{
			if (value == _setFocus)
			{
				return;
			}
			_setFocus = value;
			OnPropertyChanged("SetFocus");
		}
	}

	public string Highlight
	{
		get
		{
			return _highlight;
		}
		set
		{
			if (value == _highlight)
			{
				return;
			}
			_highlight = value;
			OnPropertyChanged("Highlight");
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return _isReadOnly;
		}
		set
		{
			if (value == _isReadOnly)
			{
				return;
			}
			_isReadOnly = value;
			OnPropertyChanged("IsReadOnly");
			OnPropertyChanged("IsEditable");
			// Commands are refreshed so their CanExecute checks see the new read-only state.
			this.UpdateCommands();
		}
	}

	public bool IsVisible
	{
		get
		{
			return _isVisible;
		}
		set
		{
			if (value == _isVisible)
			{
				return;
			}
			_isVisible = value;
			OnPropertyChanged("IsVisible");
			// Passes this item so the parent can refilter and resort with respect to it.
			base.List?.Parent?.ApplyFilterAndSort(this);
		}
	}

	public bool IsDefault
	{
		get
		{
			return _isDefault;
		}
		set
		{
			if (value == _isDefault)
			{
				return;
			}
			_isDefault = value;
			OnPropertyChanged("IsDefault");
			// Only the reset command depends on this flag, since it is enabled only while the
			// value is not the default.
			this.UpdateCommands(ResetToDefaultCommand);
			OnIsDefaultChanged();
		}
	}

	protected virtual void OnIsDefaultChanged()
	{
	}

	public uint SortOrder
	{
		get
		{
			return _sortOrder;
		}
		set
		{
			if (value == _sortOrder)
			{
				return;
			}
			_sortOrder = value;
			OnPropertyChanged("SortOrder");
			base.List?.Parent?.ApplyFilterAndSort(this);
		}
	}

	public string Category
	{
		get
		{
			return _category;
		}
		set
		{
			if (value == _category)
			{
				return;
			}
			_category = value;
			OnPropertyChanged("Category");
			// Passes null rather than this item.
			base.List?.Parent?.ApplyFilterAndSort(null);
		}
	}

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			if (value == _name)
			{
				return;
			}
			_name = value;
			OnPropertyChanged("Name");
		}
	}

	public virtual object ValueAsShortText => Value;

	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			if (value == _description)
			{
				return;
			}
			_description = value;
			OnPropertyChanged("Description");
		}
	}

	public ModelCheckResultViewModel ModelCheckResult
	{
		get
		{
			return _modelCheckResult;
		}
		set
		{
			if (value == _modelCheckResult)
			{
				return;
			}
			_modelCheckResult = value;
			OnPropertyChanged("ModelCheckResult");
		}
	}

	public IEnumerable<ModelCheckResultViewModel> EnumerateModelCheckResults()
	{
		// Always yields exactly one element, which is null while no check result is set.
		yield return ModelCheckResult;
	}

	public RelayCommand ToggleSelectionCommand { get; }

	public RelayCommand ResetToDefaultCommand { get; }

	private void ResetToDefault()
	{
		IsDefault = true;
	}

	public void Update(IProperty model)
	{
		// The public overload always runs the OnUpdate hook.
		Update(model, callOnUpdate: true);
	}

	public PropertyListItemViewModel(IProperty model, bool callUpdate = true, bool shouldReacSubModelChanges = false)
	{
		_shouldReactSubModelChanges = shouldReacSubModelChanges;
		// The visibility and default flags are set through their fields, so no notifications,
		// command updates or resorting happen during construction.
		_isVisible = true;
		_isDefault = true;
		ToggleSelectionCommand = new RelayCommand(base.ToggleSelection);
		// The command is enabled only while IsDefault is false; IsDefault's setter refreshes it.
		ResetToDefaultCommand = new RelayCommand(ResetToDefault, () => !IsDefault);
		if (callUpdate)
		{
			// OnUpdate is skipped here because subclass constructors have not run yet; for
			// example, the script-input collection item creates Items only in its own constructor,
			// and its OnUpdate uses Items.
			Update(model, callOnUpdate: false);
		}
	}

	public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
	{
		// Any notification, from the model or from a watched sub-value, triggers a full refresh
		// including OnUpdate.
		Update(Model);
		// While the row shows the default, a change of the model's DefaultValue changes what is
		// displayed even if Value stays the same, so the value hooks are run again.
		if (IsDefault && e is PropertyChangedEventArgs propertyChangedEventArgs && propertyChangedEventArgs.PropertyName == "DefaultValue")
		{
			OnValueChanged();
			OnPropertyChanged("ValueAsShortText");
		}
		// Returning true tells the weak event manager the event was handled.
		return true;
	}

	protected virtual void OnUpdate()
	{
	}

	protected void Update(IProperty model, bool callOnUpdate)
	{
		// The model is assigned first so that Localize and the flag reads below use the new model.
		Model = model;
		Localize();
		IsReadOnly = model.IsReadOnly;
		IsVisible = model.IsVisible;
		SortOrder = model.SortOrder;
		bool valueChanged = false;
		// object.Equals treats two nulls as equal, so a null value repeated does not raise change
		// events.
		if (!object.Equals(Model.Value, _value))
		{
			// A value that reports its own changes refreshes the item too (ReceiveWeakEvent).
			if (_shouldReactSubModelChanges && _value is INotifyPropertyChanged oldSubModel)
				PropertyChangedEventManager.RemoveListener(oldSubModel, this, string.Empty);
			if (_shouldReactSubModelChanges && model.Value is INotifyPropertyChanged newSubModel)
				PropertyChangedEventManager.AddListener(newSubModel, this, string.Empty);
			_value = model.Value;
			OnPropertyChanged("Value");
			OnValueChanged();
			valueChanged = true;
		}
		if (callOnUpdate)
		{
			// OnUpdate runs before ValueAsShortText is announced, so a subclass can rebuild its
			// state before the short text is read again.
			OnUpdate();
		}
		if (valueChanged)
		{
			OnPropertyChanged("ValueAsShortText");
		}
	}

    public virtual void Localize()
    {
        // Raw texts are used when the model is already localized, when the row is not in a list
        // yet, or when the editor disables localization.
        if (Model.IsLocalized || base.List == null || !base.List.Parent.IsPropertyLocalizationEnabled)
        {
            // Here and in the other branch, Name falls back to Model.Name when DisplayName is null
            // or empty.
            Category = Model.Category;
            Name = !string.IsNullOrEmpty(Model.DisplayName) ? Model.DisplayName : Model.Name;
            Description = Model.Description;
        }
        else
        {
            // A handler that returns true has localized the row itself, and the default key
            // building and the InvokeItemLocalized call are skipped.
            if (base.List.Parent.OnLocalize != null && base.List.Parent.OnLocalize(this))
            {
                return;
            }
            string keyPrefix = base.List.Parent.LocalizationKeyPrefix ?? string.Empty;
            // Empty or already encoded texts are localized as they are; others become keys of
            // prefix plus text plus postfix, so prefix "Prop.", category "Geometry" and postfix
            // ".Category" look up "Prop.Geometry.Category".
            Category = string.IsNullOrEmpty(Model.Category) || Model.Category.IsEncodedLocalizableText() ? Model.Category.Localize() : (keyPrefix + Model.Category + (base.List.Parent.CategoryLocalizationKeyPostfix ?? string.Empty)).Localize();
            string displayName = (!string.IsNullOrEmpty(Model.DisplayName)) ? Model.DisplayName : Model.Name;
            Name = string.IsNullOrEmpty(displayName) || displayName.IsEncodedLocalizableText() ? displayName.Localize() : (keyPrefix + displayName + (base.List.Parent.NameLocalizationKeyPostfix ?? string.Empty)).Localize();
            Description = string.IsNullOrEmpty(Model.Description) || Model.Description.IsEncodedLocalizableText() ? Model.Description.Localize() : (keyPrefix + Model.Description + (base.List.Parent.DescriptionLocalizationKeyPostfix ?? string.Empty)).Localize();
            base.List.Parent.InvokeItemLocalized(this);
        }
    }

	private bool CanResetToDefault()
	{
		return !IsDefault;
	}
}
