using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using CALREFEN.Properties;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Property collection
    /// </summary>
    [XmlRoot("PropertyCollection")]
    [CollectionDataContract(Name = "PropertyCollection")]
    public class PropertyCollection : ComponentCollection<Property>, IPropertyCollection, ICustomTypeDescriptor
    {
        #region Constructor
        /// <summary>
        /// Creates an empty collection with the default element type for this collection.
        /// </summary>
        public PropertyCollection() : base() { }

        /// <summary>
        /// Copies the items in the given property list.
        /// </summary>
        /// <param name="entityProperties"></param>
        public PropertyCollection(IEnumerable<Property> entityProperties)
            : base(entityProperties)
        {
            // Only this constructor hooks the copied items. The parameterless constructor starts
            // empty with nothing to hook.
            foreach (var p in this)
                p.PropertyChanged += PropertyPropertyChanged;
        }
        #endregion

        /// <summary>
        /// entities property is changed
        /// </summary>
        public event PropertyChangedEventHandler EntityPropertyChanged;

        #region methods
        /// <summary>
        /// Returns a string representation of the collection.
        /// </summary>
        /// <returns>A string containing all the collection values.</returns>
        public override string ToString()
        {
            var str = new StringBuilder();
            int i = 1;
            foreach (Property item in this)
            {
                str.Append(i++);
                str.Append(". ");
                str.Append(item);
                str.Append(" ");
            }
            return str.ToString();
        }

        /// <summary>
        /// Find an item by it name.
        /// </summary>
        /// <param name="name">The name of the item to get</param>
        /// <returns>The item</returns>
        public Property this[string name] => this.FirstOrDefault(p => p.Name.Equals(name));

        /// <summary>
        /// Creates a deep copy of this collection
        /// </summary>
        /// <returns></returns>
        public virtual PropertyCollection Clone()
        {
            return new PropertyCollection(this.Select(p => p.Clone()));
        }

        /// <summary>
        /// Indicates whether the given item exists in the collection.
        /// </summary>
        /// <param name="property">the item</param>
        /// <returns>true if exists</returns>
        public bool Contains(Property property)
        {
            foreach (Property p in this)
            {
                if (p.Equals(property))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Indicates whether the given item name exists in the collection.
        /// </summary>
        /// <param name="name">the item name</param>
        /// <returns>true if exists</returns>
        public bool Contains(string name)
        {
            foreach (Property p in this)
            {
                if (p.Name.Equals(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an object to the end of the collection, or merges it into an existing item with the same name.
        /// </summary>
        /// <param name="property">The object to be added to the end of the 
        /// PropertyCollection.</param>
        public void Add(Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // A same-named item is never added twice. The incoming value and attributes are merged
            // into the existing item, and the incoming object is not hooked.
            Property p = this[property.Name];

            if (p != null)
            {
                // A string value for the unique-ID property is parsed into a Guid. new Guid throws
                // FormatException when the text is not a Guid.
                if (p.Name.Equals(CommonResources.UniqueID) && property.Value.GetType().Equals(typeof(string)))
                {
                    if (property.Value is string pl)
                        p.Value = new Guid(pl);
                    else p.Value = property.Value;
                }
                else
                    p.Value = property.Value;
                // Attributes are merged after the value, so the value was clamped with the
                // existing item's limits.
                p.MergeAttributes(property);
            }
            else
            {
                property.PropertyChanged += PropertyPropertyChanged;
                base.Add(property);
            }
        }

        /// <summary>
        /// Add attributes to collection
        /// </summary>
        /// <param name="props"></param>
        public void AddRange(PropertyCollection props)
        {
            foreach (Property p in props)
            {
                Add(p);
            }
        }

        /// <summary>
        /// Inserts an item into the collection at the specified index.
        /// </summary>
        /// <param name="idx">The zero-based index at which item should be inserted.</param>
        /// <param name="property">The object to insert.</param>
        public void Insert(int idx, Property property)
        {
            // Unlike Add, Insert does not merge by name, so it can add a second item with the same
            // name.
            property.PropertyChanged += PropertyPropertyChanged;
            base.Insert(idx, property);
        }

        /// <summary>
        /// Returns the index of a particular item, if it is in the list.
        /// </summary>
        /// <param name="property">The object to locate. The value can be null for reference types.</param>
        /// <returns></returns>
        public int IndexOf(Property property)
        {
            int indx = 0;
            foreach (Property p in this)
            {
                if (p.Equals(property))
                    return indx;
                indx++;
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of a particular item, if it is in the list.
        /// </summary>
        /// <param name="name">Item name</param>
        /// <returns></returns>
        public int IndexOf(string name)
        {
            int indx = 0;
            foreach (Property p in this)
            {
                if (p.Name.Equals(name))
                    return indx;
                indx++;
            }
            return -1;
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the PropertyCollection.
        /// </summary>
        /// <param name="property">The object to remove from the PropertyCollection.</param>
        /// <returns></returns>
        public bool Remove(Property property)
        {
            if (!Contains(property))
                return false;

            //unhook
            property.PropertyChanged -= PropertyPropertyChanged;
            // Items are matched by Name through Contains. The instance passed in is the one
            // unhooked.
            return base.Remove(property);
        }

        /// <summary>
        /// Removes the first occurrence of an item with specific name from the PropertyCollection.
        /// </summary>
        /// <param name="name">The potential name to remove from the PropertyCollection.</param>
        /// <returns></returns>
        public bool Remove(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            Property item = this[name];
            if (item == null)
                return false;

            //unhook
            item.PropertyChanged -= PropertyPropertyChanged;

            // Remove(Property) unhooks the item again. Removing a handler that is not attached
            // does nothing.
            Remove(item);
            return true;
        }

        /// <summary>
        /// Removes the item at the specified index of the PropertyCollction.
        /// </summary>
        /// <param name="idx">The zero-based index of the element to remove.</param>
        public void RemoveAt(int idx)
        {
            this[idx].PropertyChanged -= PropertyPropertyChanged;
            base.RemoveAt(idx);
        }

        /// <summary>
        /// Removes all the elements
        /// </summary>
        public void Clear()
        {
            foreach (Property p in this)
            {
                p.PropertyChanged -= PropertyPropertyChanged;
            }
            base.Clear();
        }
        #endregion

        #region IEquatable<PropertyCollection> Members
        /// <summary>
        /// Two collections are equal when they have the same count and every name maps to an equal
        /// value. Attributes and order are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            PropertyCollection list = obj as PropertyCollection;

            if (list == null)
                return false;

            if (list.Count != Count)
                return false;

            foreach (Property p in list)
            {
                Property p1 = this[p.Name];
                if (p1 == null)
                    return false;

                if (!object.Equals(p1.Value, p.Value))
                    return false;

            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Property changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PropertyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.EntityPropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Casts without converting, so a boxed int read as long throws InvalidCastException. A
        /// missing property or a null value both return defaultValue.
        /// </summary>
        public TValue GetValue<TValue>(string propName, TValue defaultValue)
        {
            var prop = this[propName];
            if (prop == null)
                return defaultValue;

            if (prop.Value == null)
                return defaultValue;

            return (TValue)prop.Value;
        }
        #endregion

        /// <summary>
        /// Loads a PropertyCollection.
        /// </summary>
        /// <param name="fileName"> FileName name.</param>
        /// <param name="types"> Extra types.</param>
        /// <returns>Property collection.</returns>
        public static PropertyCollection Load(string fileName, List<Type> types)
        {
            // types lists the runtime types that can occur in Value and must be known to the
            // serializer. Saving and loading need the same list.
            DataContractSerializer dcs = new DataContractSerializer(typeof(PropertyCollection), types);
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                return (PropertyCollection)dcs.ReadObject(fs);
            }
        }

        /// <summary>
        /// Save a PropertyCollection.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="types"></param>
        public void Save(string fileName, List<Type> types)
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(PropertyCollection), types);
            // FileMode.Create overwrites an existing file.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                dcs.WriteObject(fs, this);
            }
        }

        #region ICustomTypeDescriptor Members

        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);

        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => null;

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);

        /// <summary>
        /// The attributes filter is ignored, so every item is listed in sorted order. Each call
        /// builds new descriptors, and each of them subscribes to its item's PropertyChanged.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            ArrayList props = new ArrayList();
            foreach (Property p in this)
            {
                ArrayList attrs = new ArrayList();

                if (p.Category != null)
                    attrs.Add(new CategoryAttribute(p.Category));
                if (p.Description != null)
                    attrs.Add(new DescriptionAttribute(p.Description));

                attrs.Add(new DisplayAttribute { Order = (int)p.SortOrder, Name = p.Name });
                if (p.DisplayName != null)
                    attrs.Add(new DisplayNameAttribute(p.DisplayName));

                if (p.IsReadOnly)
                    attrs.Add(ReadOnlyAttribute.Yes);
                // The attribute array is built before the DisplayName fallback below. As a result,
                // DisplayNameAttribute is present only when a display name was set beforehand.
                Attribute[] extra_atts = (Attribute[])attrs.ToArray(typeof(Attribute));

                // Make sure there's a display name, because using an empty name in PropertyGridDescriptor will
                // mess things up later.
                if (p.DisplayName == null)
                    p.DisplayName = p.Name;
                PropertyGridDescriptor item = new PropertyGridDescriptor(p, p.DisplayName, extra_atts);
                props.Add(item);
            }
            return new PropertyDescriptorCollection((PropertyDescriptor[])props.ToArray(typeof(PropertyDescriptor)));
        }

        /// <summary>
        /// The grid treats the collection itself as the component for every descriptor.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

        #endregion
    }
}
