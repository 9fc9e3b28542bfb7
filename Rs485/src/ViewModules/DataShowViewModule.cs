/*
 * Shows stored readings in a grid and lets the user clear or export them. The list is loaded from
 * Rs485DataServer when the view model is built. Clearing deletes the store and swaps in an empty
 * list, and export hands the bound DataGrid and a chosen path to ExportData.DataToExcel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using DSL;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Rs485.Mod;
using Model;

namespace Rs485.ViewModules
{
    public class DataShowViewModule:NotificationObject
    {
        private List<Rs485ModelForParal> _dataModel;

        public DataShowViewModule()
        {
            DataModel = Rs485DataServer.Retrieve();
        }

        public List<Rs485ModelForParal> DataModel
        {
            get { return _dataModel; }
            set
            {
                _dataModel = value;
                RaisePropertyChanged("DataModel");
            }
        }

        /// <summary>
        /// Both commands are rebuilt on every read of their properties.
        /// </summary>
        public DelegateCommand ClearDataCommand=>new DelegateCommand(ClearData);

        public DelegateCommand<DataGrid> ExportCommand=>new DelegateCommand<DataGrid>(Export);

        private void ClearData()
        {
            Rs485DataServer.Delete();
            // A new empty list is assigned instead of clearing the old one, because only the
            // setter's change notification makes the grid refresh.
            DataModel = new List<Rs485ModelForParal>();
        }

        private void Export(DataGrid dg)
        {
            if (dg==null)
                return;
            // The suggested name is today's long date on the Desktop. AddExtension adds .xlsx when
            // the user types no extension, and cancelling the dialog skips the export.
            var dialog = new SaveFileDialog
            {
                Filter = @"excel|*.xlsx",
                AddExtension = true,
                Title = @"Export data to excel",
                CheckPathExists = true,
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    DateTime.Now.ToLongDateString())
            };
            if (dialog.ShowDialog() == true)
            {
                ExportData.DataToExcel(dg,dialog.FileName);
            }
        }
    }
}
