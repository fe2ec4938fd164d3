using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver.Data;
using CALREFEN.Common.Data;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// List containing the system equipment parameters.
    /// </summary>
    [CollectionDataContract(Name = "GroupedEquipmentParameterList")]
    public class GroupedEquipmentParameterList : List<GroupedEquipmentParameters>
    {
        /// <summary>
        /// gets a single <see cref="GroupedEquipmentParameters"/> object out of the list
        /// </summary>
        /// <param name="groupname"></param>
        /// <returns></returns>
        public GroupedEquipmentParameters this[string groupname] => this.FirstOrDefault(g => g.Name.Equals(groupname));

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupedEquipmentParameterList"/> class.
        /// </summary>
        public GroupedEquipmentParameterList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupedEquipmentParameterList"/> class.
        /// </summary>
        public GroupedEquipmentParameterList(IEnumerable<GroupedEquipmentParameters> list) : base(list) { }
    }

    /// <summary>
    /// Inherited UnitParameterList with process controller properties (since the information about the Serial number is stored within the properties).
    /// </summary>
    [DataContract(Name = "GroupedEquipmentParameters")]
    public class GroupedEquipmentParameters : EquipmentParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupedEquipmentParameters"/> class.
        /// </summary>
        public GroupedEquipmentParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupedEquipmentParameters"/> class.
        /// </summary>
        /// <param name="name">Process controller name.</param>
        /// <param name="displayName">Process controller display name.</param>
        /// <param name="parameterList">Process controllers parameters as <see cref="UnitParameterList"/>.</param>
        /// <param name="processControllerProperties">Properties.</param>
        /// <param name="isInitialized">True, if <see cref="IProcessController"/> is in Initialized state, false if it is in Standby Mode.</param>
        public GroupedEquipmentParameters(string name, string displayName, bool isInitialized, UnitParameterList parameterList, PropertyCollection processControllerProperties)
        {
            // The name is what the string indexer of GroupedEquipmentParameterList matches with
            // Equals, so it must be non-null for lookups to work.
            Name = name;
            DisplayName = displayName;
            // False means the controller is in standby mode, not that its data is missing.
            IsInitialized = isInitialized;
            UnitParameters = parameterList;
            ProcessControllerProperties = processControllerProperties;
        }

        /// <summary>
        /// Gets or sets the name of the process controller.
        /// </summary>
        /// <value>
        /// The name of the process controller.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the process controller properties.
        /// </summary>
        /// <value>
        /// The process controller properties.
        /// </value>
        [DataMember]
        public PropertyCollection ProcessControllerProperties { get; set; }

        /// <summary>
        /// Gets or sets if process controller is in initialized state (false if it is in StandbyMode).
        /// </summary>
        [DataMember]
        public bool IsInitialized { get; set; }
    }

    /// <summary>
    /// System Equipment that can be send via WCF.
    /// </summary>
    [DataContract(Name = "SystemEquipmentParameter")]
    public class SystemEquipmentParameter : SerializableObjectBase<SystemEquipmentParameter>

    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEquipmentParameter"/> class.
        /// </summary>
        public SystemEquipmentParameter()
        {
            // Groups is set here so it is never null after construction; the setter is private so
            // the list instance cannot be replaced from outside.
            Groups = new GroupedEquipmentParameterList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEquipmentParameter"/> class.
        /// </summary>
        /// <param name="groupedEquipmentParameters">List with system modules for one device.</param>
        public SystemEquipmentParameter(GroupedEquipmentParameters groupedEquipmentParameters)
            :
                this()
        {
            // A null group is ignored and leaves Groups empty rather than holding a null entry.
            if (groupedEquipmentParameters != null)
            {
                Groups.Add(groupedEquipmentParameters);
            }
        }

        /// <summary>
        /// List containing the system equipment parameters.
        /// </summary>
        [DataMember(Name = "Groups")]
        public GroupedEquipmentParameterList Groups { get; private set; }

        /// <seealso cref="SerializableObjectBase{T}.XmlNamespace" />
        protected override string XmlNamespace => "http://www.spectral-vendor.example/spectral/SystemEquipmentParameter/1_0";
    }
}
