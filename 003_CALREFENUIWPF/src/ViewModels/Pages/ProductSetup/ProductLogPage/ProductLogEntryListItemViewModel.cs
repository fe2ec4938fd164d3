/*
 * Turns one product change-log entry into a list row with an icon key and a localizable message.
 * The message is chosen by the entry's runtime type, and each type passes its own extra fields
 * into the text. Rows are only built here; the parent list view model handles filtering, ordering
 * and deletion.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.Common.Extensions;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductLogPage;

public class ProductLogEntryListItemViewModel :
    ListItemViewModelBase<ProductLogEntryListViewModel, ProductLogEntryListItemViewModel>
{
    /// <summary>
    /// The model is stored first because the Icon and Message initialisers both read from it.
    /// </summary>
    public ProductLogEntryListItemViewModel(ProductChangeLogEntry model)
    {
        Model   = model;
        // The icon key is the runtime type name plus "Icon". For example, a
        // ProductRenameItemChangeLogEntry gives "ProductRenameItemChangeLogEntryIcon". A new entry
        // subtype therefore needs a matching resource under its own type name.
        Icon    = $"{Model.GetType().Name}Icon";
        // Switch arms are tested in order and the first matching type wins. Any other type falls
        // to the generic key, which has only ChangeId, Timestamp, User and Path. An add entry with
        // Index -1 uses the key without Position. Otherwise the zero-based Index is shown
        // one-based, so Index 2 shows position 3. A simple-property entry with IntermediateSteps 0
        // omits Steps; otherwise the count is shown plus one, so 2 shows 3. The Path is always
        // joined with JoinToLocalizableText.
        Message = (LazyLocalizationString)(Model switch
                  {
                      ProductAddItemChangeLogEntry entry =>
                          entry.Index == -1
                              ? new LocalizableText(
                                    "ProductAddItemChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:Type}",
                                    entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.Type)
                              : new LocalizableText(
                                    "ProductAddItemChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:Type}{5:Position}",
                                    entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.Type,
                                    entry.Index + 1),
                      ProductChangeTypeChangeLogEntry entry =>
                          new LocalizableText(
                              "ProductChangeTypeChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:NewType}",
                              entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.NewType),
                      ProductImportChangeLogEntry entry =>
                          new LocalizableText(
                              "ProductImportChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:What}",
                              entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.What),
                      ProductMoveItemChangeLogEntry entry =>
                          new LocalizableText(
                              "ProductMoveItemChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:Position}",
                              entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.Index + 1),
                      ProductRemoveItemChangeLogEntry entry =>
                          new LocalizableText(
                              "ProductRemoveItemChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}",
                              entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText()),
                      ProductRenameItemChangeLogEntry entry =>
                          new LocalizableText(
                              "ProductRenameItemChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:NewName}",
                              entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.NewName),
                      ProductSimplePropertyChangeLogEntry entry =>
                          entry.IntermediateSteps == 0
                              ? new LocalizableText(
                                    "ProductSimplePropertyChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:Value}",
                                    entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.Value)
                              : new LocalizableText(
                                    "ProductSimplePropertyChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}{4:Value}{5:Steps}",
                                    entry.ChangeId, entry.Timestamp, entry.User, entry.Path.JoinToLocalizableText(), entry.Value, entry.IntermediateSteps + 1),
                      _ =>
                          new LocalizableText("ProductItemChangeLogEntry_Message {0:ChangeId}{1:Timestamp}{2:User}{3:Path}",
                                              Model.ChangeId, Model.Timestamp, Model.User, Model.Path.JoinToLocalizableText())
                  });
    }


    /// <summary>
    /// The underlying entry, which DeleteSelection uses to rebuild the product's stored log.
    /// </summary>
    public ProductChangeLogEntry Model { get; }

    public string                      Icon    { get; }
    /// <summary>
    /// The list's search filter matches against this text as rendered in the current language.
    /// </summary>
    public LazyLocalizationString Message { get; }
}
