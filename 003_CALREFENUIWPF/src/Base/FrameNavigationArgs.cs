using System.Linq;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.Base
{
    /// <summary>
    /// Argument passed to FrameViewModel.Navigating event
    /// </summary>
    public class FrameNavigationArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FrameNavigationArgs(FrameNavigationMethod navigationMethod, PageViewModelBase sourcePage, PageViewModelBase targetPage, bool canCancel)
        {
            // All values except Cancel are fixed at construction. Handlers report back only
            // through Cancel.
            this.NavigationMethod = navigationMethod;
            this.SourcePage = sourcePage;
            this.TargetPage = targetPage;
            this.CanCancel = canCancel;
        }

        /// <summary>
        /// The method that is causing navigation
        /// </summary>
        public FrameNavigationMethod NavigationMethod
        {
            get;
            private set;
        }

        /// <summary>
        /// The page from which the frame is leaving
        /// </summary>
        public PageViewModelBase SourcePage
        {
            get;
            private set;
        }

        /// <summary>
        /// The page to which the frame is about to go
        /// </summary>
        public PageViewModelBase TargetPage
        {
            get;
            private set;
        }

        /// <summary>
        /// True if the view model can cancel the navigation
        /// </summary>
        public bool CanCancel
        {
            get;
            private set;
        }

        /// <summary>
        /// True if the frame view model should stop the navigation action
        /// </summary>
        public bool Cancel
        {
            get;
            set;
        }
    }
}
