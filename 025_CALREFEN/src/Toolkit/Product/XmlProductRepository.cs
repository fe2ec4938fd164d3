/*
 * Stores product definitions as XML files in one directory, each named by its ProductID in
 * 32-digit hex form plus .opdx, with a cached result graph beside it under the same ID and .rgdx.
 * GetDescriptions scans the directory, reads each description cheaply from the third line of the
 * file or falls back to loading the whole definition, renames files whose name does not match
 * their ID, and gives duplicate names a unique replacement. GetDefinition and GetResultGraphData
 * find files only by that ID-based name. Add, Update and Delete write or remove the definition and
 * then drop the cached graph, so the next GetResultGraphData rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit.Data;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Product
{
    internal class XmlProductRepository : IProductRepository
    {
        public const string DefinitionFileExtension = ".opdx";
        public const string TemplateFileExtension = ".optx";
        private const string ResultGraphDataFileExtension = ".rgdx";

        private readonly IDirectoryRepository _repository;

        public XmlProductRepository(IDirectoryRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Static, so every repository instance, for products and templates alike, shares this one
        /// lock in GetDescriptions.
        /// </summary>
        public static object SyncRoot { get; set; } = new object();

        public ProductDescriptionCollection GetDescriptions()
        {
            lock (SyncRoot)
            {
                ProductDescriptionCollection descriptions = new ProductDescriptionCollection();
                // names holds every name seen so far; descriptions whose name is already present
                // are queued in renamedDescriptions and renamed after the scan.
                HashSet<string> names = new HashSet<string>();
                List<ProductDescription> renamedDescriptions = new List<ProductDescription>();

                // Only file names are kept, and the suffix test is case-sensitive, so a file
                // ending in .OPDX is skipped.
                foreach (var file in _repository.GetFiles().Select(Path.GetFileName))
                {
                    if (file.EndsWith(DefinitionFileExtension))
                    {
                        string path = Path.Combine(_repository.GetPath(), file);

                        try
                        {
                            ProductDescription description;

                            // In the worst case, we will attempt:
                            // * deserializing the description XML from line 3
                            // * deserializing the entire definition file by ProductDefinition.Load(stream)
                            // Various versions of the software serialize the definition files differently.
                            try
                            {
                                using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
                                {
                                    // Skips the first two lines and expects the third to hold the
                                    // whole ProductDescription XML; any other layout makes
                                    // deserialization throw and leads to the fallback below.
                                    reader.ReadLine();
                                    reader.ReadLine();

                                    string definition = reader.ReadLine();
                                    XmlSerializer serializer = new XmlSerializer(typeof(ProductDescription));
                                    using (StringReader stringReader = new StringReader(definition))
                                    {
                                        description = (ProductDescription)serializer.Deserialize(stringReader);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Warning($"Exception occured while deserializing line 3 of file {file} from directory {this._repository.GetPath()}. (Exception: {ex.Message})");

                                // Loads the full definition and takes its description; if this
                                // also throws, the outer catch logs the file and leaves it out of
                                // the result.
                                using (FileStream fileStream = new FileStream(Path.Combine(this._repository.GetPath(), file), FileMode.Open, FileAccess.Read))
                                {
                                    description = ProductDefinition.Load(fileStream).Description;
                                }
                            }

                            // check if file name is different from ID
                            if (!file.Equals(description.ProductID.ToString("N") + DefinitionFileExtension))
                            {
                                // The lookups build the file name from ProductID, so a file named
                                // otherwise would be listed but never found. For example,
                                // copy.opdx whose ID formats as the hex string H is renamed to
                                // H.opdx.
                                _repository.RenameFile(file, description.ProductID.ToString("N") + DefinitionFileExtension);
                            }

                            descriptions.Add(description);

                            // HashSet.Add returns false for a name already seen, so the second and
                            // later products sharing a name are queued while the first keeps its
                            // name.
                            if (!names.Add(description.Name))
                            {
                                renamedDescriptions.Add(description);

                                Logger.Warning($"Product with duplicate name detected in repository (Name: {description.Name}, Location: {path}).");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning($"Exception occured while deserializing file {file} from directory {this._repository.GetPath()}. (Exception: {ex.Message})");
                        }
                    }
                }

                foreach (var renamedDescription in renamedDescriptions)
                {
                    // The unique name is set only on the returned description object, and the file
                    // keeps its stored name. It is also added to names so that later duplicates
                    // avoid it. With three products named A, the first stays A and each other one
                    // gets what NamingUtility.EnsureUniqueName returns against the growing set.
                    names.Add(renamedDescription.Name = NamingUtility.EnsureUniqueName(renamedDescription.Name, names));
                }

                return descriptions;
            }
        }

        public bool ContainsDefinition(IProductDescription description)
        {
            // Checks only that the file exists; its content is not read.
            string definitionFile = description.ProductID.ToString("N") + DefinitionFileExtension;
            return this._repository.ExistsFile(definitionFile);
        }

        public IProductDefinition GetDefinition(IProductDescription description)
        {
            string definitionFile = description.ProductID.ToString("N") + DefinitionFileExtension;

            if (!this._repository.ExistsFile(definitionFile))
            {
                // Throws rather than returning null, so callers check ContainsDefinition first or
                // catch.
                throw new ApplicationException("Product file for " + description.Name + " not found.");
            }

            using (FileStream fileStream = new FileStream(Path.Combine(this._repository.GetPath(), definitionFile), FileMode.Open, FileAccess.Read))
            {
                return ProductDefinition.Load(fileStream);
            }
        }

        public ResultGraphData GetResultGraphData(IProductDescription description)
        {
            string definitionFile = description.ProductID.ToString("N") + DefinitionFileExtension;
            string resultGraphDataFile = description.ProductID.ToString("N") + ResultGraphDataFileExtension;

            if (!this._repository.ExistsFile(definitionFile))
            {
                throw new ApplicationException("Product file for " + description.Name + " not found.");
            }

            // The .rgdx file is a cache built from the definition. When it is missing, the graph
            // is computed, saved for the next call and returned.
            if (!this._repository.ExistsFile(resultGraphDataFile))
            {
                var graph = new ResultGraph(GetDefinition(description), description.Name);
                var data = graph.ToData();
                data.Save(Path.Combine(_repository.GetPath(), resultGraphDataFile));
                return data;
            }

            return ResultGraphData.Load(Path.Combine(this._repository.GetPath(), resultGraphDataFile));
        }

        public void Delete(IProductDescription description)
        {
            // Null, an empty Guid, or a description that is not a ProductDescription is rejected
            // before any file is touched.
            if (description == null) throw new ArgumentNullException(nameof(description));
            if (description.ProductID == Guid.Empty) throw new ArgumentException("Invalid ProductID!");
            if (!(description is ProductDescription productDescription)) throw new ApplicationException("Could not delete product description");

            this._repository.DeleteFile(description.ProductID.ToString("N") + DefinitionFileExtension);

            // The cached graph is removed only if present, so a product without one is deleted
            // without error here.
            TryDeleteResultGraphData(description);
        }

        private void TryDeleteResultGraphData(IProductDescription description)
        {
            string resultGraphDataFile = description.ProductID.ToString("N") + ResultGraphDataFileExtension;

            if (this._repository.ExistsFile(resultGraphDataFile))
            {
                this._repository.DeleteFile(resultGraphDataFile);
            }
        }

        public void Add(IProductDefinition product)
        {
            if (product == null) throw new ArgumentNullException(nameof(product));
            if (product.Description == null) throw new ArgumentException(@"product description");

            // The cast throws InvalidCastException for any IProductDefinition implementation other
            // than ProductDefinition.
            var concrete = (ProductDefinition)product;

            var productDescription = product.Description;

            string productPath = Path.Combine(_repository.GetPath(), productDescription.ProductID.ToString("N") + DefinitionFileExtension);
            ProductDefinition.Save(concrete, productPath);
            // Removing the old cached graph makes GetResultGraphData rebuild it from the
            // definition just saved.
            TryDeleteResultGraphData(productDescription);
        }

        public void Update(IProductDefinition product)
        {
            if (product == null) throw new ArgumentNullException("product");

            var concrete = (ProductDefinition)product;
            var productDescription = product.Description;

            string productPath = Path.Combine(_repository.GetPath(), productDescription.ProductID.ToString("N") + DefinitionFileExtension);
            // Writes the same ID-based path as Add, which is the file GetDefinition reads for this
            // ProductID.
            ProductDefinition.Save(concrete, productPath);
            this.TryDeleteResultGraphData(productDescription);
        }
    }
}
