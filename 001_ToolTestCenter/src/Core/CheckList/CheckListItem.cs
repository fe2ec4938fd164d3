/*
 * Immutable check list row: the integer id and text from one worksheet row, and an image path that
 * TestCenterCheckListManager leaves null when no image file exists.
 */
using System.Diagnostics.CodeAnalysis;
using OfficeOpenXml;
using CALREFEN.Babel;
using CALREFEN.Common.IO;
using Tool.TestCenter.Core.FileInfo32;
using Tool.TestCenter.Core.Logging;

namespace Tool.TestCenter.Core.CheckList
{
    public class CheckListItem
    {
        public CheckListItem(int id, string text, string fileNameImage)
        {
            ID = id;
            Text = text;
            FileNameImage = fileNameImage;
        }

        public int ID { get; }
        public string Text { get; }
        public string FileNameImage { get; }
    }
}
