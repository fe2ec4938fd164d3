/*
 * Wraps an ObservableComposable and exposes the composable it holds as an IApplicationController,
 * along with that controller's equipment.
 */
using CALREFEN.Driver;
using CALREFEN.Toolkit;

namespace CALREFEN.GalmeDor.Base
{
    public class ObservableApplicationController : NotifyPropertyChangedImpl
    {
        #region [  OwnProperties  ]

        /// <summary>
        /// <see cref="ObservableComposable"/> instance.
        /// </summary>
        public ObservableComposable Composable { get; private set; }

        public IApplicationController ApplicationController
        {
            // The cast is evaluated on every get, so nothing is cached. It throws
            // InvalidCastException if the wrapped composable is not an IApplicationController.
            get { return (IApplicationController)Composable.Composable; }
        }

        public IEquipment Equipment
        {
            get { return ApplicationController.Equipment; }
        }

        #endregion

        protected internal ObservableApplicationController(ObservableComposable composable)
        {
            Composable = composable;
        }
    }
}
