/*
 * Exposes product definitions, product templates and result graph data, backed by one product
 * repository and optional template repositories that each wrap a directory in an
 * XmlProductRepository. Every public member takes a lock on SyncRoot before touching the
 * repositories, so calls made through one provider run one at a time. Add, Update and Delete write
 * through to the product repository and then raise ProductsChanged while that lock is still held.
 * The cloning methods give each copy a new ProductID so it can be saved beside its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Data;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Product
{
    public class XmlProductProvider : IProductProvider
    {
        private readonly IProductRepository _products;
        private readonly IProductRepository[] _templates;

        public XmlProductProvider(IApplicationController applicationController)
            : this(applicationController.ApplicationRepository.CreateRepository("Products"),
                        applicationController.ApplicationRepository.CreateRepository("ProductTemplates"))
        {
        }

        /// <summary>
        /// Settable, so callers can hand in a lock object that is shared with other code.
        /// </summary>
        public object SyncRoot { get; set; } = new object();

        public XmlProductProvider(IDirectoryRepository productRepository, params IDirectoryRepository[] templateRepositories)
        {
            _products = new XmlProductRepository(productRepository);

            // With null or no template directories _templates stays null, which
            // GetTemplateDescriptions answers with an empty list.
            if (templateRepositories != null && templateRepositories.Any())
            {
                _templates = templateRepositories.Select(x => new XmlProductRepository(x)).ToArray<IProductRepository>();
            }
        }

        public IEnumerable<IProductDescription> GetDescriptions()
        {
            lock (SyncRoot)
            {
                return _products.GetDescriptions();
            }
        }

        public IProductDefinition GetDefinition(IProductDescription description)
        {
            lock (SyncRoot)
            {
                return _products.GetDefinition(description);
            }
        }

        public ResultGraphData GetResultGraphData(IProductDescription description)
        {
            lock (SyncRoot)
            {
                return _products.GetResultGraphData(description);
            }
        }

        public IProductDefinition GetClonedDefinition(IProductDescription description)
        {
            lock (SyncRoot)
            {
                // A stored definition's file name is built from its ProductID, so the fresh Guid
                // makes a later Add write a new file instead of overwriting the source product.
                var definition = (ProductDefinition)((ProductDefinition)_products.GetDefinition(description)).Clone();
                definition.Description.ProductID = Guid.NewGuid();
                return definition;
            }
        }

        public IEnumerable<IProductDescription> GetTemplateDescriptions()
        {
            lock (SyncRoot)
            {
                if (_templates == null) return new List<IProductDescription>();

                return _templates.SelectMany(x => x.GetDescriptions());
            }
        }

        public IProductDefinition GetClonedTemplateDefinition(IProductDescription description)
        {
            lock (SyncRoot)
            {
                // First picks the first template repository that has a file for this ProductID and
                // throws InvalidOperationException if none has.
                var definition = (ProductDefinition)((ProductDefinition)_templates.First(x => x.ContainsDefinition(description)).GetDefinition(description)).Clone();
                definition.Description.ProductID = Guid.NewGuid();
                return definition;
            }
        }

        public void Delete(IProductDescription description)
        {
            lock (SyncRoot)
            {
                _products.Delete(description);
                this.OnProductsChanged();
            }
        }

        public void Add(IProductDefinition product)
        {
            lock (SyncRoot)
            {
                _products.Add(product);
                this.OnProductsChanged();
            }
        }

        public void Update(IProductDefinition product)
        {
            lock (SyncRoot)
            {
                _products.Update(product);
                this.OnProductsChanged();
            }
        }

        public event EventHandler ProductsChanged;

        private void OnProductsChanged()
        {
            // Handlers run while SyncRoot is held; C# locks are reentrant, so a handler on the
            // same thread may call back into the provider.
            lock (SyncRoot)
            {
                ProductsChanged?.Invoke(this, null);
            }
        }

        public IProduct GetLatestProduct(IProductDescription description)
        {
            lock (SyncRoot)
            {
                // GetDefinition takes the same lock again, which the reentrant lock allows on this
                // thread.
                return GetDefinition(description).Current;
            }
        }
    }
}
