using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands
{
    /// <summary>
    /// An attribute that holds all necessary information to determine a property (= extended data type) as device command.
    /// </summary>
    public sealed class CommandAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the display name. It will be used within the GUI (be as descriptive as possible)
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the category.
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this property is visible within the GUI.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this property should be shown in the GUI; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible { get; set; }

        /// <summary>
        /// If PropertyWithLimitsAttribute is set to HasAvailableValues = true,
        /// this are the strings / subclasses that are possible.
        /// </summary>
        /// <value>The available values.</value>
        public object[] AvailableValues { get; set; }

        /// <summary>
        /// Additionally we will cache the PropertyInfo (thereby the attribute is definitely bound to a CLR property)
        /// </summary>
        /// <value>The property info.</value>
        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance can read the underlying property.
        /// </summary>
        public bool CanRead
        {
            // Throws if PropertyInfo was never assigned, because the constructor leaves it null.
            get
            {
                return this.PropertyInfo.CanRead;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can write the underlying property.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return this.PropertyInfo.CanWrite;
            }
        }

        /// <summary>
        /// Gets or sets the type of the command.
        /// </summary>
        public Type CommandType { get; internal set; }

        /// <summary>
        /// Gets or sets the default value of this attribute.
        /// </summary>
        public object DefaultValue { get; set; }

        #endregion


        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="category">The category.</param>
        public CommandAttribute(string name, string displayName, string category)
            : this(name, displayName, category, string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="category">The category.</param>
        /// <param name="description">The description.</param>
        public CommandAttribute(string name, string displayName, string category, string description)
            : this(name, displayName, category, description, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="category">The category.</param>
        /// <param name="description">The description.</param>
        /// <param name="defaultValue">The default value.</param>
        public CommandAttribute(string name, string displayName, string category, string description, object defaultValue)
            : this(name, displayName, category, description, defaultValue, null, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="category">The category.</param>
        /// <param name="description">The description.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        public CommandAttribute(string name, string displayName, string category, string description, object defaultValue, object minValue, object maxValue)
        {
            // Name is assigned before the check, but a null or empty name still makes the
            // constructor throw, so the attribute can never be used with one.
            this.Name = name;
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            this.DisplayName = displayName;
            this.Category = category;
            this.Description = description;
            // Starts as an empty array rather than null, so callers can enumerate AvailableValues
            // without a null check.
            this.AvailableValues = new object[0];
            this.IsVisible = true;
            this.DefaultValue = defaultValue;
            // minValue and maxValue are accepted but not stored anywhere in this class.
            this.PropertyInfo = null;
        }

        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return "Property '" + this.Name + "'";
        }
    }

    /// <summary>
    /// Reflects all command classes for a given assembly. In AttributeConfigurableDevice
    /// it is possible, that other people use other command classes 
    /// (in other assemblies)
    /// </summary>
    public static class CommandReflector
    {
        #region Public Members

        /// <summary>
        /// The assembly that contains DeviceCmdBase, which is searched whenever no assembly is
        /// given.
        /// </summary>
        public static Assembly DefaultCommandAssembly
        {
            get
            {
                return Assembly.GetAssembly(typeof(DeviceCmdBase));
            }
        }

        /// <summary>
        /// Creates the desired command class by specific command attribute
        /// </summary>
        /// <param name="commandAttribute">
        /// The command attribute.
        /// </param>
        /// <returns></returns>
        public static IDeviceCmd CreateCommand(CommandAttribute commandAttribute)
        {
            // Requires a public parameterless constructor on CommandType. The result is null if
            // that type does not implement IDeviceCmd, and it throws if CommandType was never set.
            return Activator.CreateInstance(commandAttribute.CommandType) as IDeviceCmd;
        }

        /// <summary>
        /// Searches the given assembly for command classes.
        /// </summary>
        /// <param name="assembly">
        /// The assembly to be searched. If <c>null</c>, the assembly containing the device commands is searched.
        /// </param>
        /// <returns></returns>
        public static CommandAttribute[] GetCommandAttributes(Assembly assembly = null)
        {
            List<CommandAttribute> result = new List<CommandAttribute>();
            if (assembly == null)
            {
                assembly = DefaultCommandAssembly;
            }
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded.
            foreach (Type type in assembly.GetTypes())
            {
                CommandAttribute cAttribute = GetCommandAttribute(type);
                if (cAttribute != null)
                {
                    // Store original type
                    cAttribute.CommandType = type;
                    result.Add(cAttribute);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the property attribute
        /// </summary>
        /// <param name="type">
        /// </param>
        /// <returns>
        /// The CommandAttribute, null otherwise.
        /// </returns>
        public static CommandAttribute GetCommandAttribute(Type type)
        {
            // Inherited attributes are ignored, so a subclass of a command is found only if it
            // carries its own attribute.
            var attributes = type.GetCustomAttributes(typeof(CommandAttribute), false);
            if (attributes.Length == 0)
            {
                // The command without attribute information are not useful.
                return null;
            }
            // Only the first CommandAttribute is used, even when a type declares more than one.
            CommandAttribute commandAttribute = attributes[0] as CommandAttribute;
            if (commandAttribute == null) return null;

            // Store original type
            commandAttribute.CommandType = type;
            return commandAttribute;
        }

        /// <summary>
        /// Get the command by name in the specific assembly.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="assembly">
        /// The assembly.
        /// </param>
        /// <returns>
        /// </returns>
        public static IDeviceCmd GetCommandByName(string name, Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = DefaultCommandAssembly;
            }
            // Scans the whole assembly on every call. First throws InvalidOperationException if no
            // command has this name; the match is exact and case-sensitive.
            return CreateCommand(GetCommandAttributes(assembly).First(c => c.Name == name));
        }

        #endregion
    }
}
