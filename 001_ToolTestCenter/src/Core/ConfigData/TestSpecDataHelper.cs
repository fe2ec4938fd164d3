/*
 * Filters test block lists by their enabled flag and by whether they are the delivery block, which
 * is recognized by the short id 'DEL'. Every activated-list method goes through
 * GetActivatedTestBlockInfos, which treats a null input as an empty list, so these methods always
 * return a list.
 */
using System.Collections.Generic;
using System.Linq;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Core.ConfigData;

public static class TestSpecDataHelper
{
    public static List<TestBlockInfo> GetActivatedTestBlockInfos(List<TestBlockInfo> testBlockInfos)
    {
        return testBlockInfos?.Where(x => x.IsDisabled_Test == false).ToList() 
               ?? new List<TestBlockInfo>();
    }

    public static TestBlockInfo? GetFirstActivatedTestBlockDelivery(List<TestBlockInfo> testBlockInfos)
    {
        var activatedTestBlockInfos = GetActivatedTestBlocksDelivery(testBlockInfos);
        return activatedTestBlockInfos.FirstOrDefault();
    }

    public static List<TestBlockInfo> GetActivatedTestBlocksWithoutDelivery(List<TestBlockInfo> testBlockInfos)
    {
        var activatedTestBlockInfos = GetActivatedTestBlockInfos(testBlockInfos);
        // The 'DEL' comparison is ordinal and case-sensitive, so 'del' is not treated as delivery.
        return activatedTestBlockInfos.Where(x => x.TestBlockIdShort.Equals("DEL") == false).ToList();
    }

    public static TestBlockInfo? GetTestBlockByTestBlockShortId(List<TestBlockInfo> testBlockInfos, string testBlockShortId)
    {
        // Unlike the other methods, this searches all blocks, disabled ones included.
        return testBlockInfos.FirstOrDefault(tb => tb.TestBlockIdShort.Equals(testBlockShortId));
    }

    public static List<TestBlockInfo> GetActivatedTestBlocksDelivery(List<TestBlockInfo> testBlockInfos)
    {
        var activatedTestBlockInfos = GetActivatedTestBlockInfos(testBlockInfos);
        return activatedTestBlockInfos.Where(tb => tb.TestBlockIdShort.Equals("DEL")).ToList();
    }
}
