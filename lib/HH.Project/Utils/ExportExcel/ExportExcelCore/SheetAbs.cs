/*
 * Base for sheets filled through ExportExcelAbs. Init binds the copied template sheet and sets the
 * write cursor below its last used row. A subclass's SetData then writes rows with InsertListRow,
 * fills {Name} placeholders with ReplaceSheetData and merges cells with SetRowMargeByGroup or
 * SetRowMargeFollowUp. Rows come from an object's public properties in GetProps order, and each
 * written row is recorded in listRows so the merge methods can find runs of adjacent rows. Init
 * must run before any other member, since worksheet is null until then.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace HH.Project.Utils.ExportExcel.ExportExcelCore
{
    /// <summary>
    /// 工作表基类：子类在SetData中写入数据
    /// </summary>
    public abstract class SheetAbs
    {
        /// <summary>
        /// 当前工作表（由ExportExcelAbs.AddSheet复制模板得到）
        /// </summary>
        private IXLWorksheet worksheet;
        /// <summary>
        /// 下一行行号：模板已用行（表头）之后
        /// </summary>
        private int nextRow;
        /// <summary>
        /// 已写入的行：行号、起始列、数据
        /// </summary>
        private readonly List<(int Row, int Column, object Item)> listRows = new List<(int Row, int Column, object Item)>();

        internal void Init(IXLWorksheet sheet)
        {
            worksheet = sheet;
            // A template whose last used row is 3 starts writing at row 4; an empty sheet starts
            // at row 1.
            nextRow = (sheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        public abstract void SetData();

        /// <summary>
        /// Called by ExportExcelAbs.AddSheet after SetData, only when its setData2 flag is true,
        /// with that call's 0-based template sheet index.
        /// </summary>
        public abstract void SetData2(int a);

        /// <summary>
        /// 插入一行：按声明顺序写入item的公共属性
        /// </summary>
        /// <param name="item">行数据</param>
        /// <param name="rowIndex">行号，为空时写入下一行</param>
        /// <param name="columnIndex">起始列，为空时从第1列开始</param>
        /// <param name="rowHeight">行高，为空时不设</param>
        protected void InsertListRow(object item, int? rowIndex = null, int? columnIndex = null, double? rowHeight = null)
        {
            int row = rowIndex ?? nextRow;
            int column = columnIndex ?? 1;
            // Property i goes to column column + i, so with columnIndex 2 an item with properties
            // A, B and C fills columns 2, 3 and 4.
            var props = GetProps(item.GetType());
            for (int i = 0; i < props.Length; i++)
                worksheet.Cell(row, column + i).Value = XLCellValue.FromObject(props[i].GetValue(item));
            if (rowHeight != null)
                worksheet.Row(row).Height = rowHeight.Value;
            // Recorded for the merge methods, which need the row, the start column and the item's
            // values.
            listRows.Add((row, column, item));
            // The cursor follows the row just written, even an explicit one: after
            // InsertListRow(x, 5), the next call without rowIndex writes row 6.
            nextRow = row + 1;
        }

        /// <summary>
        /// 替换模板中的占位符{属性名}为sheet对应属性的值
        /// </summary>
        protected void ReplaceSheetData<T>(T sheet)
        {
            var props = GetProps(typeof(T));
            // Scans the whole sheet, including rows already written by InsertListRow, but only
            // text cells containing '{'.
            foreach (var cell in worksheet.CellsUsed(c => c.DataType == XLDataType.Text && c.GetText().Contains('{')))
            {
                string text = cell.GetText();
                foreach (var p in props)
                    text = text.Replace("{" + p.Name + "}", p.GetValue(sheet)?.ToString() ?? "");
                // The result is stored as text, so a cell holding only "{Amount}" ends up with the
                // number as a string.
                cell.Value = text;
            }
        }

        /// <summary>
        /// 按groupKey分组合并：相邻行groupKey的值相同时，合并columns各列的单元格
        /// </summary>
        /// <param name="columns">要合并的列（行数据的属性名）</param>
        /// <param name="groupKey">分组属性名</param>
        protected void SetRowMargeByGroup(string[] columns, string groupKey)
        {
            // start marks the first row of the current run. The loop runs to Count inclusive so
            // the last run is also closed and merged.
            int start = 0;
            for (int i = 1; i <= listRows.Count; i++)
            {
                // A run continues only while the row numbers are consecutive, the start column is
                // the same and the groupKey value, compared as a string, equals the run's first
                // row. For rows 4, 5 and 6 with keys A, A and B, rows 4 and 5 merge and row 6
                // stays alone.
                if (i < listRows.Count && listRows[i].Row == listRows[i - 1].Row + 1 && listRows[i].Column == listRows[start].Column
                    && Equals(GetValue(listRows[i].Item, groupKey), GetValue(listRows[start].Item, groupKey)))
                    continue;
                // Only runs of two or more rows are merged.
                if (i - start > 1)
                {
                    var props = GetProps(listRows[start].Item.GetType()).Select(p => p.Name).ToList();
                    foreach (string name in columns)
                    {
                        // The column comes from the property order: with start column 1 and
                        // properties Area, Name and Qty, "Qty" maps to column 3.
                        int column = listRows[start].Column + props.IndexOf(name);
                        worksheet.Range(listRows[start].Row, column, listRows[i - 1].Row, column).Merge();
                    }
                }
                start = i;
            }
        }

        /// <summary>
        /// 跟进表合并：首列（区域）相同的相邻行合并
        /// </summary>
        protected void SetRowMargeFollowUp()
        {
            if (listRows.Count == 0)
                return;
            // The first property of the first recorded row serves as both the group key and the
            // only merged column.
            string first = GetProps(listRows[0].Item.GetType())[0].Name;
            SetRowMargeByGroup(new string[] { first }, first);
        }

        private static PropertyInfo[] GetProps(System.Type type)
        {
            // Indexers are excluded, because reading them needs an index argument.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.MetadataToken).ToArray();
        }

        private static string GetValue(object item, string name)
        {
            // Gives null for an unknown property or a null value, so two such rows compare equal
            // and can be merged.
            return item.GetType().GetProperty(name)?.GetValue(item)?.ToString();
        }
    }
}
