/*
 * Defines OPC enumerations whose numeric values pass to and from OPC servers, so each member must
 * keep its value. OPCAccessRights is a flag set, where 3 means both readable and writeable.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.IO.OPC.Data
{
    /* http://www.opcfoundation.org/Upload/SpecificationDemo/OPC2%20Client%20Sample%20Code/opc3wrapper105.zip/OPCData.h.html */

    [Flags]
    public enum OPCAccessRights
    {
        // @formatter:off
        OPC_READABLE = 0x1,
        OPC_WRITEABLE = 0x2
        // @formatter:on
    }

    public enum OPCBrowseDirection
    {
        // @formatter:off
        OPC_BROWSE_UP = 1,
        OPC_BROWSE_DOWN = 2,
        OPC_BROWSE_TO = 3
        // @formatter:on
    }

    public enum OPCBrowseType
    {
        // @formatter:off
        OPC_BRANCH = 1,
        OPC_LEAF = 2,
        OPC_FLAT = 3
        // @formatter:on
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal enum OPCDataSource
    {
        // @formatter:off
        OPC_DS_CACHE = 1,
        OPC_DS_DEVICE = 2
        // @formatter:on
    }

    public enum OPCNamespaceType
    {
        // @formatter:off
        OPC_NS_HIERARCHIAL = 1,
        OPC_NS_FLAT = 2
        // @formatter:on
    }

    public enum OPCServerState
    {
        // @formatter:off
        OPC_STATUS_RUNNING = 1,
        OPC_STATUS_FAILED = 2,
        OPC_STATUS_NOCONFIG = 3,
        OPC_STATUS_SUSPENDED = 4,
        OPC_STATUS_TEST = 5
        // @formatter:on
    }
}
