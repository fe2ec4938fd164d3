/*
 * Picks a WPF data template for a view model by asking ViewLocator for its view type and building
 * a template that creates that view; other items, or ones with no view type, go to the base
 * selector. Templates are cached per view type unless CacheTemplates is off.
 */
using CALREFEN.UI.Base;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Selectors
{
    public class ViewModelTemplateSelector : DataTemplateSelector
    {
        public bool CacheTemplates { get; set; }
        public string ViewClassNamePrefix { get; set; } = "";

        /// <summary>
        /// Keyed by view type, so view models resolving to one view share a template.
        /// </summary>
        private readonly Dictionary<Type, DataTemplate> _templates = new();

        public ViewModelTemplateSelector() : base()
        {
            CacheTemplates = true;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is not ViewModelBase viewModel)
                return base.SelectTemplate(item, container);

            Type viewType = ViewLocator.GetViewType(viewModel, ViewClassNamePrefix);

            if (viewType == null)
                return base.SelectTemplate(item, container);

            if (!CacheTemplates)
                return CreateTemplate(viewType);

            if (!_templates.TryGetValue(viewType, out var template))
                _templates.Add(viewType,template = CreateTemplate(viewType));
            return template;
        }

        private static DataTemplate CreateTemplate(Type viewType)
        {
            var factory = new FrameworkElementFactory(viewType);
            var template = new DataTemplate
            {
                VisualTree = factory,
            };
            // Sealed so the shared instance cannot be changed after caching.
            template.Seal();
            return template;
        }
    }
}
