using System;
using System.Reflection;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Composables.Action
{
    /// <summary>
    /// A default composable action which enables invoking composable actions.
    /// </summary>
    public class ComposableAction : IComposableAction, IComposableActionDescription
    {
        /// <summary>
        /// Wraps a method marked as a composable action. The method must return an
        /// IComposableActionResult and take no parameter or a single IComposableActionParameter,
        /// otherwise the constructor throws.
        /// </summary>
        private readonly IComposable _composable;
        private readonly IComposableActionDescription _description;
        private readonly MethodInfo _methodInfo;

        public ComposableAction(IComposable composable,
                                IComposableActionDescription description,
                                MethodInfo methodInfo)
        {
            _composable = composable;
            _description = description;
            _methodInfo = methodInfo;

            ReturnType = _methodInfo.ReturnType;

            if (!typeof(IComposableActionResult).IsAssignableFrom(ReturnType))
            {
                throw new Exception(String.Format("Composable action '{0}' for type '{1}' has an invalid return type!",
                    Name, composable.GetType()));
            }

            var parameters = _methodInfo.GetParameters();

            if (parameters.Length == 0)
                return;

            if (parameters.Length > 1)
            {
                throw new Exception(String.Format("Composable action '{0}' for type '{1}' has invalid parameters!",
                    Name, composable.GetType()));
            }

            // ParameterType stays null for parameterless actions.
            ParameterType = parameters[0].ParameterType;

            if (!typeof(IComposableActionParameter).IsAssignableFrom(ParameterType))
            {
                throw new Exception(String.Format("Composable action '{0}' for type '{1}' has invalid parameters!",
                    Name, composable.GetType()));
            }
        }

        /// <summary>
        /// Name of the composable action.
        /// </summary>
        public string Name
        {
            get { return _description.Name; }
        }

        /// <summary>
        /// Display name of the composable action.
        /// </summary>
        public string DisplayName
        {
            get { return _description.DisplayName; }
        }

        /// <summary>
        /// Description of the composable action.
        /// </summary>
        public string Description
        {
            get { return _description.Description; }
        }

        /// <summary>
        /// A value indicating whether the composable action is only
        /// permitted when the application is a service application.
        /// </summary>
        public bool IsServiceModeOnly
        {
            get { return _description.IsServiceModeOnly; }
        }

        /// <summary>
        /// A value indicating whether the composable action is only
        /// permitted when the device is in its initialized state.
        /// </summary>
        public bool InInitializedStateOnly
        {
            get { return _description.InInitializedStateOnly; }
        }

        /// <summary>
        /// A value indicating whether the composable action is visible or not.
        /// </summary>
        public bool IsVisible
        {
            get { return _description.IsVisible; }
            set { _description.IsVisible = value; }
        }

        /// <summary>
        /// The <see cref="Type"/> of the action parameter or null.
        /// </summary>
        public Type ParameterType { get; }

        /// <summary>
        /// The <see cref="Type"/> of the action result.
        /// </summary>
        public Type ReturnType { get; }


        /// <summary>
        /// Executes a parameterless composable action.
        /// </summary>
        public IComposableActionResult Execute()
        {
            if (_methodInfo == null)
                return new ComposableActionResult(false);

            // The as-cast yields null if the returned object is not an IComposableActionResult.
            // Exceptions thrown by the action arrive wrapped in TargetInvocationException.
            return _methodInfo.Invoke(_composable, null) as IComposableActionResult;
        }

        /// <summary>
        /// Executes a composable action using the specified parameter.
        /// </summary>
        /// <param name="parameter">A parameter.</param>
        public IComposableActionResult Execute(IComposableActionParameter parameter)
        {
            if (_methodInfo == null)
                return new ComposableActionResult(false);

            return _methodInfo.Invoke(_composable, new object[] { parameter }) as IComposableActionResult;
        }

        public override string ToString()
        {
            return "Composable action '" + DisplayName + "'" + Description.ConditionalIfIsNullOrEmpty(" (" + Description + ")", "");
        }
    }
}
