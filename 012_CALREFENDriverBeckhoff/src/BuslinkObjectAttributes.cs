/*
 * Holds a mutable description of one bus channel: its type, direction, byte size, status byte and
 * the composable it is registered for, with a property-by-property clone.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Driver.Beckhoff
{
    public class BuslinkObjectAttributes : IBuslinkObjectAttributes
    {
        public BusChannelType ObjectType { get; set; }

        public BusDirection Direction { get; set; }

        public IComposable RegisteredComposable { get; set; }

        public uint ByteSize { get; set; }

        public byte Status { get; set; }

        public BuslinkObjectAttributes()
        {
            // Type and direction start Undefined; ByteSize and Status start at 0.
            ObjectType = BusChannelType.Undefined;
            Direction = BusDirection.Undefined;
        }


        /// <summary>
        /// Copies all properties (only) on to <paramref name="dest"/>
        /// </summary>
        protected void Copy(BuslinkObjectAttributes dest)
        {
            dest.ObjectType = ObjectType;
            dest.Direction = Direction;
            // Copied as a reference, so a clone stays tied to the same composable.
            dest.RegisteredComposable = RegisteredComposable;
            dest.ByteSize = ByteSize;
            dest.Status = Status;
        }


        public BuslinkObjectAttributes Clone()
        {
            // Always creates the base type, so fields of a derived class are not carried over by
            // this method.
            BuslinkObjectAttributes retVal = new BuslinkObjectAttributes();
            Copy(retVal);
            return retVal;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            // Type description and direction joined by a dot, as used in the coupler's write error
            // message.
            return string.Format("{0}.{1}", ObjectType.ToDescription(), Direction);
        }
    }
}
