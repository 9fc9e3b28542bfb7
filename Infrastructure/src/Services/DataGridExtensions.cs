/*
 * Exports a history window's grid: asks where to save the .xlsx file, then writes it through
 * ExportData.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Infrastructure.Services
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Cancelling the dialog writes nothing.
        /// </summary>
        public static void ExportDataGridExcel(this DataGrid dg)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "excel|*.xlsx",
                AddExtension = true,
                Title = "Export data to excel",
                CheckPathExists = true,
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    DateTime.Now.ToLongDateString())
            };
            if (dialog.ShowDialog() == true)
            {
                ExportData.DataToExcel(dg, dialog.FileName);
            }
        }
    }
}
