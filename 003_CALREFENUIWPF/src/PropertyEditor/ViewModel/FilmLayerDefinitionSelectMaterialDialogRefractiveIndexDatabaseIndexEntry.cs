/*
 * Holds one entry of the refractive index database index: its category, optional subcategory, name
 * and location inside the database archive. The dialog calls UpdateCombinedName before listing
 * entries; it builds the display text with its markup, plus a copy without subscript tags that
 * search and highlighting compare against.
 */
using CALREFEN.Common.Extensions;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

#region FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry data structure definition

public class FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexEntry(string category,
                                                                                  string? subcategory,
                                                                                  string? name,
                                                                                  string location)
{
    #region Public properties

    public string               Category                    { get; private set; } = category;
    public string?               Subcategory                 { get; private set; } = subcategory;
    public string?               Name                        { get; private set; } = name;
    public string               Location                    { get; private set; } = location;

    public string               CombinedName                { get; private set; }
    public string               CombinedNameAsPlainText { get; private set; }

    #endregion
    #region Public methods

    /// <summary>
    /// Leaves out the category or subcategory when the caller asks for that; name and location
    /// always appear. For example, with only the subcategory included, category A, subcategory B,
    /// name N and location L give "B / N (L)".
    /// </summary>
    public void UpdateCombinedName(bool includeCategory, bool includeSubCategory)
    {
        this.CombinedName =  (includeCategory &&  includeSubCategory) ? $"{this.Category} / {this.Subcategory} / {this.Name} ({Location})" :
                             (includeCategory && !includeSubCategory) ? $"{this.Category} / {this.Name} ({Location})" :
                             (!includeCategory &&  includeSubCategory) ? $"{this.Subcategory} / {this.Name} ({Location})" :
                             $"{this.Name} ({Location})";

        // Only the tags are removed, so "X<sub>2</sub>" becomes "X2". For well-formed sub tags
        // this leaves one character per fragment built from CombinedName, which lets search
        // positions line up with the fragments.
        this.CombinedNameAsPlainText = this.CombinedName.Replace("<sub>", "").Replace("</sub>", "");
    }

    #endregion
}

#endregion
