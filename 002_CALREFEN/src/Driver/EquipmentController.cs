using CALREFEN.Common.Repository;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using System;
using System.Linq;
using static CALREFEN.Babel.StringExtensions;

namespace CALREFEN.Driver
{
    /// <summary>
    /// The EquipmentController loads and saves an equipment configuration from a repository.
    /// </summary>
    public class EquipmentController
    {
        /// <summary>
        /// Ctor of the EquipmentController. A CALREFEN.Common.Repository.IDirectoryRepository is needed as repository.
        /// And the path belongs to a valid configuration defined in the repository.
        /// </summary>
        /// <param name="repository">Repository containing the configurations</param>
        /// <param name="path">Path of the defined configuration in the repository</param>
        public EquipmentController(IDirectoryRepository repository, string path)
        {
            this.Repository = repository;
            this.Path = path;
        }

        /// <summary>
        /// The repository containing the equipment configuration
        /// </summary>
        public IDirectoryRepository Repository { get; }
        /// <summary>
        /// The path of the configuration inside the repository.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// The current equipment instance.
        /// </summary>
        public IEquipment Equipment { get; set; }
        /// <summary>
        /// A store containing all composable configurations
        /// </summary>
        public ComposableConfigurationStore ComposableConfigurationStore { get; private set; }

        /// <summary>
        /// Load an equipment defined by given path in repository.
        /// </summary>
        public void Load()
        {
            // The stream from Read is disposed when this block ends, so everything needed from it
            // is loaded into the store before leaving.
            using (var standardEquipment = this.Repository.Read(this.Path))
            {
                this.ComposableConfigurationStore = ComposableConfigurationStoreExtensions.Load(standardEquipment);
                // A null store means the file could not be parsed; the later lookup would
                // otherwise fail with a NullReferenceException instead of this message.
                if (this.ComposableConfigurationStore == null)
                {
                    throw new ComposableBuilderException("Can't load configuration from XML".Localize());
                }

                // Only the first equipment configuration is used; further equipment entries in the
                // same store are ignored.
                var config = this.ComposableConfigurationStore
                    .ComposableConfigurations
                    .FirstOrDefault(x => x.ComposableKind == ComposableKind.Equipment);

                if (config == null)
                {
                    throw new ArgumentException(string.Format("No configuration available in '{0}'!".Localize(), this.Repository.GetPath(this.Path)));
                }

                // Building needs the whole store, not just the chosen configuration, because the
                // equipment refers to its children by unique ID.
                var builder = new ComposableBuilder(this.ComposableConfigurationStore, false);
                var eqRoot = builder.Build(config.UniqueID) as IEquipment;
                // Build may return a composable of another kind; the cast yields null then and
                // Equipment is left unchanged before the exception.
                if (eqRoot != null)
                {
                    this.Equipment = eqRoot; 
                }
                else
                {
                    throw new ArgumentException(string.Format("Can't use configuration from '{0}'!".Localize(), this.Repository.GetPath(this.Path)));
                }
            }
        }

        /// <summary>
        /// Save the current equipment to the configuration as defined by the path given.
        /// </summary>
        public void Save()
        {
            // The store is rebuilt from the live equipment each time, so changes made after Load
            // are what gets written, not the loaded store.
            this.ComposableConfigurationStore = this.Equipment.CreateStore();
            using (var writer = this.Repository.Write(this.Path))
            {
                // If CreateStore returns null, the writer is still opened and disposed but nothing
                // is saved.
                this.ComposableConfigurationStore?.Save(writer);
            }
        }
    }
}
