using System.Windows.Input;

namespace CALREFEN.UI.WPF.UAC
{
    /// <summary>
    /// Extended command, that supports override checking
    /// </summary>
    public interface IUACCommand : ICommand
    {
        /// <summary>
        /// Name of the command or its toolbar group to find overrides
        /// </summary>
        public string ActionID { get; }

        /// <summary>
        /// Update the canExecute call
        /// </summary>
        void Update();
    }
}
