/*
 * Abstract base describing a found device: class, type, name and description are set once through
 * the constructor, and each subclass supplies ConnectionInfo from its own connection field.
 */
namespace CALREFEN.Driver.DeviceHandling
{
    public abstract class DeviceDescription
    {
        public DeviceClass DeviceClass { get; private set; }
        public string DeviceType { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public abstract string ConnectionInfo { get; }
        
        protected DeviceDescription(DeviceClass deviceClass, string deviceType, string name, string description)
        {
            DeviceClass = deviceClass;
            DeviceType = deviceType;
            Name = name;
            Description = description;
        }
    }
}
