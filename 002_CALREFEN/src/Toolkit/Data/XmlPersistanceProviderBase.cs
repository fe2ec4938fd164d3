/*
 * Base for persisting a model as XML: one delegate turns the model into a data-contract type
 * before writing, and another turns the data back into a model after reading. Load, Save and
 * Delete go through a directory repository under a fixed file name, while LoadStream reads a
 * stream the caller passes. LoadOrCreate falls back to a new default model whenever loading fails.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Toolkit.Storage;
using System.IO;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Data
{
    public abstract class XmlPersistanceProviderBase<TModelType, TDataType> : IPersistanceProvider<TModelType>
        where TModelType : class, new()
    {
        private readonly string _fileName;
        private readonly IDirectoryRepository _repository;
        private readonly DataContractSerializer _serializer;
        private readonly Func<TModelType, TDataType> _modelToDataFunc;
        private readonly Func<TDataType, TModelType> _dataToModelFunc;

        /// <summary>
        /// This constructor leaves the repository and file name unset, so only LoadStream works
        /// with it; Load, Save and Delete need the other constructor.
        /// </summary>
        protected XmlPersistanceProviderBase(Func<TModelType, TDataType> modelToDataFunc, Func<TDataType, TModelType> dataToModelFunc)
        {
            _modelToDataFunc = modelToDataFunc;
            _dataToModelFunc = dataToModelFunc;
            // The serializer is built for TDataType, the data form, not for the model.
            _serializer = new DataContractSerializer(typeof (TDataType));
        }

        protected XmlPersistanceProviderBase(IDirectoryRepository repository, string fileName, Func<TModelType, TDataType> modelToDataFunc, Func<TDataType, TModelType> dataToModelFunc)
        {
            _repository = repository;
            _fileName = fileName;
            _modelToDataFunc = modelToDataFunc;
            _dataToModelFunc = dataToModelFunc;
            _serializer = new DataContractSerializer(typeof (TDataType));
        }

        public TModelType Load()
        {
            using (var fileContent = _repository.Read(_fileName))
            {
                var result = (TDataType)_serializer.ReadObject(fileContent);
                return _dataToModelFunc(result);
            }
        }

        public TModelType LoadStream(Stream stream)
        {
            // The stream is disposed after reading, so the caller cannot reuse it.
            using (stream)
            {
                var result = (TDataType)_serializer.ReadObject(stream);
                return _dataToModelFunc(result);
            }
        }

        public TModelType LoadOrCreate()
        {
            try
            {
                return Load();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or unreadable XML, is logged and replaced by
                // a model from the parameterless constructor.
                Logger.Error(ex);
                return new TModelType();
            }
        }

        public void Save(TModelType value)
        {
            using (var stream = _repository.Write(_fileName))
            {
                // The model is converted before serializing, and the repository stream is disposed
                // when the using block ends.
                _serializer.WriteObject(stream, _modelToDataFunc(value));
            }
        }

        public void Delete()
        {
            // Delete does nothing when the file is absent, so calling it twice does not throw.
            if (_repository.ExistsFile(_fileName))
            {
                _repository.DeleteFile(_fileName);
            }
        }

    }
}
