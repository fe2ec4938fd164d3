/*
 * Lists view templates from a built-in directory and a user directory, and adds, updates or
 * removes templates in the user directory only. Each change first reloads all templates from both
 * directories to check the Id. As a result, built-in templates can be read but never overwritten
 * or deleted through this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit.Storage;

namespace CALREFEN.Toolkit.Product
{
    // Stores ViewPresenter-Templates
    internal class XmlViewTemplateProvider : IViewTemplateProvider
    {
        private readonly IDirectoryRepository _builtInRepository;
        private readonly IDirectoryRepository _userRepository;


        public XmlViewTemplateProvider(IApplicationController applicationController)
            : this(applicationController.ApplicationRepository.CreateRepository("ViewTemplates/BuiltIn"),
                   applicationController.ApplicationRepository.CreateRepository("ViewTemplates/User"))
        {
        }

        public XmlViewTemplateProvider(IDirectoryRepository builtInRepository, IDirectoryRepository userRepository)
        {
            _builtInRepository = builtInRepository;
            _userRepository = userRepository;
        }

        public List<ViewTemplate> GetAvailableViewTemplates()
        {
            List<ViewTemplate> templates = new List<ViewTemplate>();

            // One try covers both loops, so a file that fails to load ends the scan and is logged,
            // and the templates read before it are still returned.
            try
            {
                // Built-in templates are loaded first and flagged true, user templates after them
                // flagged false; the extension test ignores case.
                foreach (var file in _builtInRepository.GetFiles().Where(x => x.EndsWith(".ovtx", StringComparison.InvariantCultureIgnoreCase)))
                {
                    templates.Add(ViewTemplate.Load(_builtInRepository.Read(file), file, true));
                }

                foreach (var file in _userRepository.GetFiles().Where(x => x.EndsWith(".ovtx", StringComparison.InvariantCultureIgnoreCase)))
                {
                    templates.Add(ViewTemplate.Load(_userRepository.Read(file), file, false));
                }
            }
            catch (Exception e)
            {
                Logger.Error("ViewTemplateProvider.GetAvailableViewTemplates", e.Message);
            }

            return templates;
        }

        public void AddViewTemplate(ViewTemplate viewTemplate)
        {
            // The Id must be new across both directories, so a user template cannot share an Id
            // with a built-in one.
            if (GetAvailableViewTemplates().Any(x => x.Id == viewTemplate.Id))
            {
                throw new ArgumentException("View template exists already.");
            }

            viewTemplate.Save(_userRepository);
        }

        public void UpdateViewTemplate(ViewTemplate viewTemplate)
        {
            // FirstOrDefault finds built-in templates before user ones because that is the load
            // order, so an Id held by a built-in template is refused below.
            var toUpdate = GetAvailableViewTemplates().FirstOrDefault(x => x.Id == viewTemplate.Id);

            if (toUpdate == null)
            {
                throw new ArgumentException("View template not in repository.");
            }

            if (toUpdate.IsBuiltIn)
            {
                throw new ArgumentException("Built in template cannot be updated.");
            }

            viewTemplate.Save(_userRepository);
        }

        public void RemoveViewTemplate(Guid viewTemplateId)
        {
            var toDelete = GetAvailableViewTemplates().FirstOrDefault(x => x.Id == viewTemplateId);

            if (toDelete == null)
            {
                throw new ArgumentException("View template not in repository.");
            }

            if (toDelete.IsBuiltIn)
            {
                throw new ArgumentException("Built in template cannot be deleted.");
            }

            // Deletion goes through the loaded instance and targets the user directory only.
            toDelete.Delete(_userRepository);
        }
    }
}
