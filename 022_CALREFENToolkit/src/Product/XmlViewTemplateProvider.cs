using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///     xml view template provider.
	/// </summary>
	internal class XmlViewTemplateProvider : IViewTemplateProvider
	{
		/// <summary>
		///     The built in repository.
		/// </summary>
		private readonly IDirectoryRepository _builtInRepository;

		/// <summary>
		///     The user repository.
		/// </summary>
		private readonly IDirectoryRepository _userRepository;

		/// <summary>
		///     Initializes a new instance of the <see cref="XmlViewTemplateProvider" /> class.
		/// </summary>
		/// <param name="applicationController">The application controller.</param>
		public XmlViewTemplateProvider(IApplicationController applicationController)
			: this(applicationController.ApplicationRepository.CreateRepository("ViewTemplates/BuiltIn"),
				applicationController.ApplicationRepository.CreateRepository("ViewTemplates/User"))
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="XmlViewTemplateProvider" /> class.
		/// </summary>
		/// <param name="builtInRepository">The built in repository.</param>
		/// <param name="userRepository">The user repository.</param>
		public XmlViewTemplateProvider(IDirectoryRepository builtInRepository, IDirectoryRepository userRepository)
		{
			_builtInRepository = builtInRepository;
			_userRepository = userRepository;
		}

		/// <summary>
		///     Gets the available view templates.
		/// </summary>
		/// <returns>List&lt;ViewTemplate&gt;.</returns>
		public List<ViewTemplate> GetAvailableViewTemplates()
		{
			var viewTemplates = new List<ViewTemplate>();
			// A single unreadable template file aborts the scan and leaves only the templates
			// loaded before it; the error is logged and the partial list is returned instead of
			// throwing.
			try
			{
				// Built-in templates are loaded first, so a lookup by Id that takes the first
				// match finds a built-in template before a user template that shares its Id.
				foreach (var file in _builtInRepository.GetFiles().Where(x => x.EndsWith(".ovtx", StringComparison.InvariantCultureIgnoreCase)))
				{
					viewTemplates.Add(ViewTemplate.Load(_builtInRepository.Read(file), file, true));
				}
				foreach (var file in _userRepository.GetFiles().Where(x => x.EndsWith(".ovtx", StringComparison.InvariantCultureIgnoreCase)))
				{
					viewTemplates.Add(ViewTemplate.Load(_userRepository.Read(file), file, false));
				}
			}
			catch (Exception ex)
			{
				Logger.Error("ViewTemplateProvider.GetAvailableViewTemplates", ex.Message);
			}
			return viewTemplates;
		}

		/// <summary>
		///     Adds the view template.
		/// </summary>
		/// <param name="viewTemplate">The view template.</param>
		/// <exception cref="ArgumentException">View template exists already.</exception>
		public void AddViewTemplate(ViewTemplate viewTemplate)
		{
			// Uniqueness covers both folders, so a user template can never be added under the Id
			// of a built-in one.
			if (GetAvailableViewTemplates().Any(x => x.Id == viewTemplate.Id))
				throw new ArgumentException("View template exists already.");

			viewTemplate.Save(_userRepository);
		}

		/// <summary>
		///     Updates the view template.
		/// </summary>
		/// <param name="viewTemplate">The view template.</param>
		/// <exception cref="ArgumentException">
		///     View template not in repository.
		///     or
		///     Built in template cannot be updated.
		/// </exception>
		public void UpdateViewTemplate(ViewTemplate viewTemplate)
		{
			// The template is looked up from the files again rather than trusted from the caller,
			// so its IsBuiltIn flag reflects where the file actually lives.
			var repoTemplate = GetAvailableViewTemplates().FirstOrDefault(x => x.Id == viewTemplate.Id);
			if (repoTemplate == null)
				throw new ArgumentException("View template not in repository.");

			if (repoTemplate.IsBuiltIn)
				throw new ArgumentException("Built in template cannot be updated.");

			viewTemplate.Save(_userRepository);
		}

		/// <summary>
		///     Removes the view template.
		/// </summary>
		/// <param name="viewTemplateId">The view template identifier.</param>
		/// <exception cref="ArgumentException">
		///     View template not in repository.
		///     or
		///     Built in template cannot be deleted.
		/// </exception>
		public void RemoveViewTemplate(Guid viewTemplateId)
		{
			var repoTemplate = GetAvailableViewTemplates().FirstOrDefault(x => x.Id == viewTemplateId);
			if (repoTemplate == null)
				throw new ArgumentException("View template not in repository.");

			if (repoTemplate.IsBuiltIn)
				throw new ArgumentException("Built in template cannot be deleted.");

			// The template read back from the folder is the one deleted, not an instance passed in
			// by the caller.
			repoTemplate.Delete(_userRepository);
		}
	}
}
