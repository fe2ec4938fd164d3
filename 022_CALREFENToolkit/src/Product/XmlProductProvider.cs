/*
 * Gives the rest of the application access to product definitions stored as XML.
 * XmlProductProvider wraps one repository of products and an optional array of template
 * repositories. Each public method except UpdateCompatibility locks SyncRoot. UpdateCompatibility
 * compares the software version stored in a product description with the running application, and
 * GetDefinition refuses products that fail this check. Add, Update and Delete change the store and
 * then raise ProductsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Data;
using CALREFEN.Toolkit.Storage;
using CALREFEN.Common;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Product
{
    public class XmlProductProvider : IProductProvider
    {
        private readonly ApplicationInfo _appInfo;
        private readonly IProductRepository _products;
        /// <summary>
        /// Stays null when no template repositories are given; GetTemplateDescriptions checks for
        /// that case.
        /// </summary>
        private readonly IProductRepository[] _templates;

        /// <summary>
        /// Uses the "Products" repository for products and a single "ProductTemplates" repository
        /// for templates.
        /// </summary>
        public XmlProductProvider(IApplicationController applicationController)
            : this(
                applicationController.ApplicationInfo,
                applicationController.ApplicationRepository.CreateRepository("Products"),
                applicationController.ApplicationRepository.CreateRepository("ProductTemplates"))
        {
        }

        /// <summary>
        /// The lock object shared by the methods below. Because it has a public setter, outside
        /// code can supply a lock to share with this provider.
        /// </summary>
        public object SyncRoot { get; set; } = new object();

        public XmlProductProvider(ApplicationInfo appInfo, IDirectoryRepository productRepository, params IDirectoryRepository[] templateRepositories)
        {
            _appInfo = appInfo;
            _products = new XmlProductRepository(productRepository);

            // Null or an empty array leaves _templates null.
            if (templateRepositories != null && templateRepositories.Any())
            {
                _templates = templateRepositories.Select(x => new XmlProductRepository(x)).ToArray();
            }
        }

        public IEnumerable<IProductDescription> GetDescriptions()
        {
            lock (this.SyncRoot)
            {
                var descriptions = _products.GetDescriptions();

                foreach (var description in descriptions)
                {
                    // Refreshes IsCompatible and IncompatibilityMessage on each description before
                    // the descriptions are returned.
                    this.UpdateCompatibility(description);
                }

                return descriptions;
            }
        }

        public IProductDefinition GetDefinition(IProductDescription description)
        {
            lock (this.SyncRoot)
            {
                this.UpdateCompatibility(description);

                // An incompatible product throws with the localized message set by
                // UpdateCompatibility, and the definition is not loaded.
                if (!description.IsCompatible)
                {
                    throw new Exception(description.IncompatibilityMessage);
                }

                return _products.GetDefinition(description);
            }
        }

        public ResultGraphData GetResultGraphData(IProductDescription description)
        {
            lock (this.SyncRoot)
            {
                return _products.GetResultGraphData(description);
            }
        }

        public IProductDefinition GetClonedDefinition(IProductDescription description)
        {
            lock (this.SyncRoot)
            {
                var product = (ProductDefinition)((ProductDefinition)_products.GetDefinition(description)).Clone();
                // The copy gets a fresh ProductID, so its file names from Filename and
                // ResultGraphFilename differ from the source's. This method makes no compatibility
                // check.
                product.Description.ProductID = Guid.NewGuid();
                return product;
            }
        }

        public IEnumerable<IProductDescription> GetTemplateDescriptions()
        {
            lock (this.SyncRoot)
            {
                if (_templates == null)
                {
                    return new List<IProductDescription>();
                }

                return _templates.SelectMany(x => x.GetDescriptions());
            }
        }

        public IProductDefinition GetClonedTemplateDefinition(IProductDescription description)
        {
            lock (this.SyncRoot)
            {
                // Takes the first template repository that contains the description; First throws
                // InvalidOperationException if none does.
                var product = (ProductDefinition)((ProductDefinition)_templates.First(x => x.ContainsDefinition(description)).GetDefinition(description)).Clone();
                product.Description.ProductID = Guid.NewGuid();
                return product;
            }
        }

        public void Delete(IProductDescription description)
        {
            lock (this.SyncRoot)
            {
                _products.Delete(description);
                this.OnProductsChanged();
            }
        }

        public void Add(IProductDefinition product)
        {
            lock (this.SyncRoot)
            {
                _products.Add(product);
                this.OnProductsChanged();
            }
        }

        public void Update(IProductDefinition product)
        {
            lock (SyncRoot)
            {
                // Stamps the running application's name and version on the product before it is
                // stored; this is the value UpdateCompatibility later parses.
                product.Description.SoftwareVersion = _appInfo?.NameWithMajorMinorPatchVersion;

                _products.Update(product);
                this.OnProductsChanged();
            }
        }

        public event EventHandler ProductsChanged;

        private void OnProductsChanged()
        {
            // Monitor locks are re-entrant, so calling this from a method that already holds
            // SyncRoot does not block. Handlers run while the lock is held.
            lock (this.SyncRoot)
            {
                ProductsChanged?.Invoke(this, null);
            }
        }

        public IProduct GetLatestProduct(IProductDescription description)
        {
            lock(this.SyncRoot)
            {
                // The nested GetDefinition takes the same lock again, and it throws for an
                // incompatible product.
                return this.GetDefinition(description).Current;
            }
        }

        /// <summary>
        /// Returns the same description object it receives. Only a ProductDescription is changed,
        /// by setting IsCompatible and IncompatibilityMessage; with no application info or no
        /// stored version, the product counts as compatible.
        /// </summary>
        public IProductDescription UpdateCompatibility(IProductDescription description)
        {
            var pd = description as ProductDescription;
            if (pd == null)
            {
                return description;
            }

            if (_appInfo != null && !string.IsNullOrEmpty(pd.SoftwareVersion))
            {
                // Expects "Name Major.Minor…". For example, "Tool 3.2.1" splits into "Tool" and
                // "3.2.1".
                var productNameVersion = pd.SoftwareVersion.Split(' ');
                var productName = productNameVersion[0];

                // A product saved by a different application is always incompatible, whatever its
                // version.
                if (_appInfo.Name != productName)
                {
                    pd.IsCompatible = false;
                    pd.IncompatibilityMessage = (string)"ProductIncompatibleError_InvalidApp".ToLocalizableText();
                    return description;
                }

                // The version is checked only when there is exactly one space; "Tool 3.2.1"
                // qualifies, but a name containing spaces skips the check and the product counts
                // as compatible.
                if (productNameVersion.Length == 2)
                {
                    var productVersion = productNameVersion[1].Split('.');

                    if (productVersion.Length >= 2 &&
                        int.TryParse(productVersion[0], out int majorVersion) &&
                        int.TryParse(productVersion[1], out int minorVersion))
                    {
                        // For "3.2.1", the product needs application version 3.2 or later:
                        // application 2.9 or 3.1 fails, while 3.2 or 4.0 passes. The message then
                        // asks for "3.2.0".
                        if (_appInfo.MajorVersion < majorVersion ||
                            (_appInfo.MajorVersion == majorVersion && _appInfo.MinorVersion < minorVersion))
                        {
                            pd.IsCompatible = false;
                            pd.IncompatibilityMessage =
                                (string)new LocalizableText(
                                    "ProductIncompatibleError_NewerAppVersionRequired {0:RequiredVersion}",
                                    $"{majorVersion}.{minorVersion}.0");
                            return description;
                        }
                    }
                }
            }

            // Reached when every check passes; any earlier incompatibility marking is cleared.
            pd.IsCompatible = true;
            pd.IncompatibilityMessage = null;
            return description;
        }
    }
}
