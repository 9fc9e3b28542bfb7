/*
 * Backs the saved-readings window. It loads the stored Pv2000ProM records when it is built, clears
 * them from storage and from the bound list on request, and exports whatever the given DataGrid
 * shows to an .xlsx file the user picks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Model;
using DSL;
using System.IO;
using Infrastructure.Services;

namespace Pv2000Pro.ViewModules
{
    public class DataVm : NotificationObject
    {
        private List<Pv2000ProM> _pv2000Pro;

        private string _err;

        public DataVm()
        {
            Pv2000Pro = Pv2000ProDs.Retrieve();
        }

        public List<Pv2000ProM> Pv2000Pro
        {
            get { return _pv2000Pro; }
            set
            {
                _pv2000Pro = value;
                RaisePropertyChanged("Pv2000Pro");
            }
        }

        public string Err
        {
            get { return _err; }
            set
            {
                _err = value;
                RaisePropertyChanged("Err");
            }
        }

        public DelegateCommand ClearCommand
        {
            get { return new DelegateCommand(Clear); }
        }

        private void Clear()
        {
            Pv2000ProDs.Delete();
            // Assigning a new list, instead of emptying the old one, goes through the setter, so
            // the bound grid is told to refresh.
            Pv2000Pro = new List<Pv2000ProM>();
        }

        public DelegateCommand<DataGrid> ExportCommand
        {
            get { return new DelegateCommand<DataGrid>(Export); }
        }

        private void Export(DataGrid dg)
        {
            if (dg==null)
            {
                Err = "DataGrid is null";
                return;
            }
            // The default name is today's long date in the local culture, placed on the desktop.
            // AddExtension appends .xlsx when the user types no extension.
            SaveFileDialog saveFileDialog=new SaveFileDialog()
            {
                Filter = "excel|*.xlsx",
                AddExtension = true,
                Title = "Export data to excel",
                CheckPathExists = true,
                FileName = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    DateTime.Now.ToLongDateString()),
            };
            bool? dialogResult = saveFileDialog.ShowDialog();
            // ShowDialog returns false or null when the user cancels, and then nothing is written.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ExportData.DataToExcel(dg, saveFileDialog.FileName);
            }
        }
    }
}
