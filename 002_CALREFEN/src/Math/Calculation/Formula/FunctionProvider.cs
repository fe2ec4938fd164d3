/*
 * Builds the name table for formulas: each public static property and each public static method of
 * CALREFEN.Math.Base.Math, except special-name methods such as property accessors, maps to its
 * name prefixed with FunctionPrefix.
 */
using System.Linq;
using System.Reflection;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// Lists the public static functions and constants of <see cref="CALREFEN.Math.Base.Math"/>
    /// for formulas.
    /// </summary>
    public static class FunctionProvider
    {
        public static FunctionInfoList GetFunctionInfoList()
        {
            var list = new FunctionInfoList();
            var members = typeof(CALREFEN.Math.Base.Math).GetMembers(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m is MethodInfo method && !method.IsSpecialName || m is PropertyInfo);
            foreach (var member in members)
            {
                // Overloads, and names that differ only in case, share one entry, so the indexer
                // keeps one entry per name.
                list[member.Name] = CALREFEN.Math.Base.Math.FunctionPrefix + member.Name;
            }

            return list;
        }
    }
}
