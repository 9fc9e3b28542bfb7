/*
 * Writes what a DataGrid shows to an .xlsx file: one header row with the column headers, then one
 * row per item with the values of the columns' properties (the new-row placeholder left out).
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using OfficeOpenXml;

namespace Infrastructure.Services
{
    public static class ExportData
    {
        public static void DataToExcel(DataGrid dg, string fileName)
        {
            var columns = dg.Columns.ToList();
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Data");
                for (var c = 0; c < columns.Count; c++)
                {
                    sheet.Cells[1, c + 1].Value = columns[c].Header?.ToString();
                }
                var row = 2;
                foreach (var item in dg.Items)
                {
                    if (item == CollectionView.NewItemPlaceholder) continue;
                    for (var c = 0; c < columns.Count; c++)
                    {
                        var path = columns[c].SortMemberPath;
                        if (string.IsNullOrEmpty(path)) path = ((columns[c] as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path;
                        var value = string.IsNullOrEmpty(path) ? null : item.GetType().GetProperty(path)?.GetValue(item, null);
                        sheet.Cells[row, c + 1].Value = value?.ToString();
                    }
                    row++;
                }
                package.SaveAs(new FileInfo(fileName));
            }
        }
    }
}
