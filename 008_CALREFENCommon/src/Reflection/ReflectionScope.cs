/*
 * A flags enum of member scopes. Setting, Result, Calculation and Action each take one bit, so
 * they can be combined.
 */
using System;

namespace CALREFEN.Common.Reflection
{
    [Flags]
    public enum ReflectionScope
    {
        None = 0,
        Setting = 1,
        Result = 2,
        Calculation = 4,
        Action = 8,
        /// <summary>
        /// All is 1 + 2 + 4 + 8 = 15. Because the bits are distinct, this sum equals their OR.
        /// </summary>
        All = Setting + Result + Calculation + Action,
        /// <summary>
        /// Known in every scope, whatever assembly or project declares the type.
        /// </summary>
        Global = All,
        /// <summary>
        /// These aliases all equal All (15), so OR-ing one of them with any scope still gives 15.
        /// </summary>
        AllAssemblies = All,
        AllProjects = All,
        AllDomains = All,
        Default = All,
        Assembly = All,
        Domain = All,
        Model = All,
        Product = All,
        ToolKit = All,
        CalrefenToolkit = All,
        PublicMembers = All,
        NonPublicMembers = All,
        Architecture = All,
    }
}
