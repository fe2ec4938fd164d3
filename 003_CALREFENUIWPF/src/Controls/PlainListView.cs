using System;
using System.Windows.Controls;
using System.Windows;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="ListView"/> that cannot be focused.
    /// </summary>
    public class PlainListView : ListView
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PlainListView"/>.
        /// </summary>
        public PlainListView()
        {
            // A shared template holding only an ItemsPresenter, so there is no border or
            // ScrollViewer.
            Template = CachedTemplate.Value;
        }

        /// <inheritdoc/>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Items go into bare presenters that cannot take focus, not ListViewItem containers,
            // so items have no selection or focus visuals of their own.
            return new ContentPresenter() { Focusable = false };
        }

        private static readonly Lazy<ControlTemplate> CachedTemplate = new Lazy<ControlTemplate>(delegate
        {
            ControlTemplate template = new ControlTemplate
            {
                TargetType = typeof(PlainListView),
                VisualTree = new FrameworkElementFactory(typeof(ItemsPresenter))
            };

            // Sealed because one template instance is shared by every PlainListView.
            template.Seal();
            return template;
        });
    }
}
