/*
 * Stores a model as an XML file in a directory repository. A supplied function maps the model to a
 * data-contract type that DataContractSerializer writes, and a second function maps the read
 * object back. Save writes to a temporary file and reloads it to prove it parses. Only then does
 * it delete the old file and rename the temporary one into place, removing any leftover temporary
 * file at the end. LoadOrCreate turns any load failure into a new default model.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;

namespace CALREFEN.Data
{
    /// <summary>
    /// TModelType needs a parameterless constructor because LoadOrCreate falls back to new
    /// TModelType().
    /// </summary>
    public abstract class XmlPersistenceProviderBase<TModelType, TDataType> : IPersistenceProvider<TModelType>
        where TModelType : class, new()
    {
        private readonly string                           _fileName;
        private readonly IDirectoryRepository             _repository;
        private readonly DataContractSerializer           _serializer;
        private readonly Func<TModelType, TDataType>      _modelToDataFunc;
        private readonly Func<TDataType, TModelType>      _dataToModelFunc;

        /// <summary>
        /// Without a repository and file name, only LoadStream can be used; Load, LoadOrCreate,
        /// Save and Delete need the other constructor.
        /// </summary>
        protected XmlPersistenceProviderBase(Func<TModelType, TDataType> modelToDataFunc, Func<TDataType, TModelType> dataToModelFunc)
        {
            _modelToDataFunc = modelToDataFunc;
            _dataToModelFunc = dataToModelFunc;
            _serializer = new DataContractSerializer(typeof(TDataType));
        }

        protected XmlPersistenceProviderBase(IDirectoryRepository repository, string fileName, Func<TModelType, TDataType> modelToDataFunc, Func<TDataType, TModelType> dataToModelFunc)
        {
            _repository = repository;
            _fileName = fileName;
            _modelToDataFunc = modelToDataFunc;
            _dataToModelFunc = dataToModelFunc;
            _serializer = new DataContractSerializer(typeof(TDataType));
        }

        public TModelType Load()
        {
            using (Stream stream = _repository.Read(_fileName))
                return LoadStream(stream);
        }

        /// <summary>
        /// Disposes the stream it is given, so the caller cannot reuse it. Save calls it only to
        /// check that the temporary file parses and ignores the result.
        /// </summary>
        public TModelType LoadStream(Stream stream)
        {
            using (stream)
            {
                var reader = XmlReader.Create(stream, new XmlReaderSettings
                {
                    IgnoreWhitespace = true,    // Prevent XmlException "... Error in Element: Whitespace is not allowed at this location ..."
                    CheckCharacters = false     // Prevent XmlException on invalid characters in metadata
                });

                TDataType dataObject = (TDataType)_serializer.ReadObject(reader);

                // Exceptions from the mapping function propagate to Load and to Save's check.
                return _dataToModelFunc(dataObject);
            }
        }

        /// <summary>
        /// Any failure, from a missing file to bad XML or a throwing mapping function, is logged
        /// and replaced by a new default model; the file on disk stays as it was.
        /// </summary>
        public TModelType LoadOrCreate()
        {
            try
            {
                return Load();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return new TModelType();
            }
        }

        /// <summary>
        /// If writing or the check throws, the exception propagates and the existing file is left
        /// untouched; the finally block removes the temporary file in every case.
        /// </summary>
        public void Save(TModelType value)
        {
            // For example, "settings.xml" is first written as "settings.xml.tmp".
            string tempFileName = _fileName + ".tmp";

            try
            {
                // Serialize to temp file 
                using (Stream stream = _repository.Write(tempFileName))
                {
                    // Entitize writes line breaks inside text as character references, so the
                    // reader's newline normalization does not alter them on reload.
                    using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings
                    {
                        Indent = true,
                        NewLineHandling = NewLineHandling.Entitize,
                        Encoding = Encoding.UTF8
                    }))
                    {
                        // The model is mapped to its data type here, so a throwing mapping
                        // function stops Save before the old file is touched.
                        _serializer.WriteObject(writer, _modelToDataFunc(value));
                    }
                }

                // Check serialized XML in temp file
                using (Stream stream = _repository.Read(tempFileName))
                    LoadStream(stream);  // Throws on error

                // Replace old file with deserialized version
                Delete();                                 // Prevent IOException "Cannot create file "...", specified file already exists."
                _repository.RenameFile(tempFileName, _fileName);
            }
            finally
            {
                // Delete temp file
                if (_repository.ExistsFile(tempFileName))
                    _repository.DeleteFile(tempFileName);
            }
        }

        public void Delete()
        {
            if (_repository.ExistsFile(_fileName))
                _repository.DeleteFile(_fileName);
        }
    }
}
