using System;
using System.Collections.Generic;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Collection of <see cref="ChannelScan"/>s.
    /// </summary>
    public class ChannelScanCollection : ComponentCollection<ChannelScan>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelScanCollection"/> class that is empty and has the default initial capacity.
        /// </summary>
        public ChannelScanCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Collections.Generic.List`1" /> class that contains elements copied from the specified collection and has sufficient capacity to accommodate the number of elements copied.
        /// </summary>
        /// <param name="components">The components.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="components" /> is null.
        /// </exception>
        public ChannelScanCollection(IEnumerable<ChannelScan> components)
            : base(components)
        {

        }

    }
}
