/*
 * Code-behind for a WPF view: picking a string in a combo box closes the drop-down and writes a
 * material number, built from the string's first space-separated token, into the
 * "MaterialNumberRaw" text box of the control template.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.DeliveryTest.Manual
{
    /// <summary>
    /// Interaction logic for ScanMaterialNumberIdView.xaml
    /// </summary>
    public partial class ScanMaterialNumberIdView : FocusElementUserControl
    {
        public ScanMaterialNumberIdView()
        {
            InitializeComponent();
        }

        private void OnSelectionMaterialNumberChanged(object sender, SelectionChangedEventArgs e)
        {
            TextBox textBox = Template.FindName("MaterialNumberRaw", this) as TextBox;
            // Nothing happens if the template has no such TextBox or if the change only removed
            // items, and only the first added item is used.
            if (textBox is not null && e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is string materialNumber)
                {
                    ComboBox przComboBox = e.Source as ComboBox;
                    if (przComboBox is not null)
                    {
                        przComboBox.IsDropDownOpen = false;
                    }

                    // The remaining material number information will be discarded.
                    string[] spcProdOrderArray = materialNumber.Trim().Split(
                        separator: ' ', 
                        options: StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                    // Example: " PN1 rev2 " splits into "PN1" and "rev2", so only "PN1" is
                    // converted; an empty or all-blank string gives no tokens, so FirstOrDefault
                    // passes null.
                    textBox.Text = MaterialNumberModel.CreateMaterialNumberFromSpcFormat(spcProdOrderArray.FirstOrDefault());
                }
            }
        }
    }
}
