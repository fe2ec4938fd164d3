/*
 * Declares read access to test-specification data held in worksheets. ReadSheets takes a workbook
 * path and optional sheet names. The other members return raw cells or column maps, spec
 * parameters and parameter ranges, and the spec version. They also let a caller go from a material
 * number to its test blocks, and from a test block's full id to that block's components and
 * equipment.
 */
using System.Collections.Generic;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Core.ConfigData
{
    public interface ITestSpecDataProvider
    {
        void ReadSheets(string path2ExcelSheet, string[] workSheetNames = null);
       
        string[,] GetCells(string workSheetName);

        List<string> GetTestCaseNamesBySpcMaterialNumber(string matNoFilter, string testBlockFilter);
        List<TestBlockInfo> GetTestBlockInfosByMaterialNo(MaterialNumberModel materialNumberModel);
        List<TestSpecComponentConfigData> GetComponentsConfigDataListByTestBlockFullId(string testBlockFullId);
        List<TestSpecEquipmentConfigData> GetEquipmentListByTestBlockFullId(string testBlockFullId);

        List<string> GetMaterialNumberListByApplicationMode(TestCenterApplicationMode applicationModeFilter,
            bool includeClearName = false);

        /// <summary>
        /// Both name arrays default to null. The result pairs keys with values as strings for the
        /// one spec name given.
        /// </summary>
        Dictionary<string, string> GetTestSpecParameters(string specName, string[] worksheetNames = null, string[] columnNames = null);

        int GetTestSpecVersion();
        Dictionary<string, string> GetTestBlockParametersBySpecName(string specName, string[] parameterNames);
        List<TestBlockParameterRange> GetTestBlockParameterRangesBySpecName(string specName, string[] parameterRanges);
        Dictionary<string, List<string>> GetSetupSpecColumns(string[] columnHeaders = null);
        Dictionary<string, List<string>> GetTestSpecColumns(string workSheetName,string[] columnHeaders = null);
    }
}
