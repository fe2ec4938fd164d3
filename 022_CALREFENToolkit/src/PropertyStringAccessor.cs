using System.Linq;
using System.Reflection;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Provides string access to the properties of a given object.
    /// </summary>
    /// <typeparam name="TType"></typeparam>
    public class PropertyStringAccessor<TType>
    {
        /// <summary>
        /// Property list is read once per instance; only public instance properties are included.
        /// </summary>
        PropertyInfo[] _infos;
        object _target;

        /// <summary>
        /// Ctor without target. The target has to be set with <see cref="SetTarget"/> before using the indexer.
        /// </summary>
        public PropertyStringAccessor()
        {
            var t = typeof(TType);
            // Properties come from the static type TType, so properties found only on a derived
            // target type are not reachable.
            _infos = t.GetProperties();
        }

        /// <summary>
        /// Ctor that directly uses the argument as target.
        /// </summary>
        /// <param name="target"></param>
        public PropertyStringAccessor(TType target)
            : this()
        {
            _target = target;
        }

        /// <summary>
        /// Assigns an object as target.
        /// </summary>
        /// <param name="target"></param>
        public void SetTarget(TType target)
        {
            _target = target;
        }

        /// <summary>
        /// Accesses the target object (<see cref="SetTarget(TType)"/>) by name of the public property.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object this[string propertyName]
        {
            set
            {
                // Names are matched case-sensitively. An unknown name, or a target that is still
                // unset, is ignored without error, and the indexer offers no getter.
                var info = _infos.FirstOrDefault(x => x.Name == propertyName);
                if (info != null && _target != null)
                {
                    // Throws if the value's type does not fit the property or the property has no
                    // setter.
                    info.SetValue(_target, value);
                }
            }
        }
    }
}
