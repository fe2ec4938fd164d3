/*
 * Edits a collection of film layer definitions, with single layers edited in a maximized editor.
 * Add asks for a material in a dialog, appends a layer with it and opens the editor on that layer.
 * Edit opens the editor on the selected layer, and EditOk closes it. LastChangeCommand and
 * LastChangedLayer record the latest add, remove or edit and are reset when the editor closes. Add
 * and Remove store a clone of the list as Value.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Math.Calculation.Film;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class FilmLayerDefinitionCollectionPropertyViewModel : PropertyListMaximizableItemViewModel
	{
		private FilmLayerDefinitionMaximizedLayerViewModel? _maximizedLayer;
		public FilmLayerDefinitionMaximizedLayerViewModel? MaximizedLayer
		{
			get => _maximizedLayer;
			set
			{
				if (value == _maximizedLayer)
					return;
				_maximizedLayer = value;
				OnPropertyChanged(nameof(MaximizedLayer));
				// Any non-null layer maximizes this item; null minimizes it and clears the change
				// record, with -1 meaning no layer.
				if (_maximizedLayer != null)
					Maximize();
				else
				{
					Minimize();
					LastChangeCommand = null;
					LastChangedLayer = -1;
				}
			}
		}

		public FilmLayerDefinitionCollectionPropertyViewModel(IProperty property) : base(property)
		{
			AddCommand = new RelayCommand(Add, CanAdd);
			RemoveCommand = new RelayCommand(Remove, CanRemove);
			EditCommand = new RelayCommand(Edit, CanEdit);
			EditOkCommand = new RelayCommand(EditOk);
			Layers = new FilmLayerDefinitionListViewModel(this);
			Layers.SelectedItemChanged += (_, _) => UpdateCommands();
			ShowDefaultHeaderIfMaximized = false;
		}

		public RelayCommand AddCommand { get; }

		private void Add()
		{
			var dialog = new FilmLayerDefinitionSelectMaterialDialogViewModel(material =>
			{
				var newLayer = new FilmLayerDefinition
				{
					InputMaterialFile = material
				};
				Layers.Model.Add(newLayer);
				LastChangeCommand = AddCommand;
				LastChangedLayer = Layers.Model.IndexOf(newLayer);
				SetValue();
				Layers.SelectedItem = Layers.Items.Last();
				MaximizedLayer = new FilmLayerDefinitionMaximizedLayerViewModel(this, Layers.SelectedItem.Index);
			}, List.Parent.DialogHost);
			List.Parent.DialogHost.ShowDialog(dialog);
		}

		private bool CanAdd()
		{
			// Adding is allowed only when the calculation's first input has an output.
			return List.Parent.CreateItemContext.CalculationDescription!.Inputs.First().Output != null;
		}

		public RelayCommand RemoveCommand { get; }

		private void Remove()
		{
			// When the first of two or more layers is removed, its example spectrum moves to the
			// layer that becomes first.
			if (Layers.Model.Count >= 2 && Layers.SelectedItem!.Index == 0)
			{
				Layers.Model[1].ExampleSpectrum = Layers.Model[0].ExampleSpectrum;
			}
			LastChangeCommand = RemoveCommand;
			// The index is read before removal, while the selected item is still in the list.
			LastChangedLayer = Layers.SelectedItem!.Index;
			Layers.Model.Remove(Layers.SelectedItem!.Model);
			SetValue();
		}

		private bool CanRemove()
		{
			return Layers.SelectedItem != null;
		}

		public RelayCommand EditCommand { get; }

		private void Edit()
		{
			LastChangeCommand = EditCommand;
			LastChangedLayer = Layers.SelectedItem!.Index;
			MaximizedLayer = new FilmLayerDefinitionMaximizedLayerViewModel(this, Layers.SelectedItem!.Index);
		}

		private bool CanEdit()
		{
			return Layers.SelectedItem != null;
		}
		
		public RelayCommand EditOkCommand { get; }

		private void EditOk()
		{
			MaximizedLayer = null;
		}

		public System.Windows.Input.ICommand? LastChangeCommand { get; set; }
		public int LastChangedLayer { get; private set; }

		public FilmLayerDefinitionListViewModel Layers { get; }

		protected override void OnUpdate()
		{
			Layers.Update((FilmLayerDefinitionCollection) Value!);
		}
		
		public void SetValue()
		{
			Value = Layers.Model.Clone();
		}
	}
}
