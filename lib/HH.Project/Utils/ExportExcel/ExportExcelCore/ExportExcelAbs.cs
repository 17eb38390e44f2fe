/*
 * Builds an Excel export from a template workbook with ClosedXML. The constructor opens the
 * template and records how many sheets it holds. Each AddSheet copies one template sheet under a
 * new name and lets a SheetAbs fill it. ExportExcel then deletes the template sheets and saves the
 * workbook to memory. Copies are appended after the template sheets, which is why ExportExcel can
 * delete positions 1 to templateCount.
 */
using System.IO;
using ClosedXML.Excel;

namespace HH.Project.Utils.ExportExcel.ExportExcelCore
{
    /// <summary>
    /// 按模板导出Excel：打开模板，每个SheetAbs复制模板中的一个工作表并写入数据，最后输出工作簿
    /// </summary>
    public class ExportExcelAbs
    {
        private readonly string fileName;
        private readonly XLWorkbook workbook;
        /// <summary>
        /// 模板自带的工作表数
        /// </summary>
        private readonly int templateCount;

        /// <summary>
        /// 打开模板
        /// </summary>
        /// <param name="fileName">导出文件名</param>
        /// <param name="templatePath">模板路径</param>
        public ExportExcelAbs(string fileName, string templatePath)
        {
            this.fileName = fileName;
            workbook = new XLWorkbook(templatePath);
            templateCount = workbook.Worksheets.Count;
        }

        /// <summary>
        /// 添加工作表：复制模板的第templateSheetIndex个工作表（从0开始），命名为sheetName，再由sheet写入数据
        /// </summary>
        /// <param name="sheet">工作表数据</param>
        /// <param name="sheetName">工作表名</param>
        /// <param name="templateSheetIndex">模板工作表序号</param>
        /// <param name="setData2">是否再调用SetData2(templateSheetIndex)</param>
        public void AddSheet<T>(T sheet, string sheetName, int templateSheetIndex = 0, bool setData2 = false) where T : SheetAbs
        {
            //模板工作表与新表同名时先改名，导出时模板工作表会被删除
            if (workbook.TryGetWorksheet(sheetName, out IXLWorksheet same) && same.Position <= templateCount)
                same.Name = "Template" + same.Position;
            // templateSheetIndex is 0-based while ClosedXML sheet positions start at 1, hence the
            // +1. Init must bind the copy before SetData writes to it.
            sheet.Init(workbook.Worksheet(templateSheetIndex + 1).CopyTo(sheetName));
            sheet.SetData();
            if (setData2)
                sheet.SetData2(templateSheetIndex);
        }

        /// <summary>
        /// 导出：删除模板工作表（已添加工作表时），返回位置为0的流
        /// </summary>
        public Stream ExportExcel()
        {
            // Templates are removed only when something was added, so a workbook with no added
            // sheets is saved with its template sheets rather than empty. Deleting from the
            // highest position down keeps the lower positions valid: with 2 templates, position 2
            // goes, then 1.
            if (workbook.Worksheets.Count > templateCount)
                for (int i = templateCount; i > 0; i--)
                    workbook.Worksheet(i).Delete();
            var stream = new MemoryStream();
            workbook.SaveAs(stream);
            // Rewound so the caller reads from the start; the stream stays open and is the
            // caller's to dispose.
            stream.Position = 0;
            return stream;
        }
    }
}
