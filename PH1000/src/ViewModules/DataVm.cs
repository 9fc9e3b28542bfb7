/*
 * Backs the history window: the stored readings, loaded when it is built; clear empties the store
 * and the list, export writes the given DataGrid to an .xlsx file.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DSL;
using Infrastructure.Base;
using Infrastructure.Services;
using Model;

namespace PH1000.ViewModules
{
    public class DataVm : DataViewModelBase
    {
        private List<Ph1000Model> _ph1000;

        public DataVm()
        {
            Ph1000 = Ph1000Ds.Retrieve();
        }

        public List<Ph1000Model> Ph1000
        {
            get { return _ph1000; }
            set
            {
                _ph1000 = value;
                RaisePropertyChanged("Ph1000");
            }
        }

        protected override void DataClear(object obj)
        {
            Ph1000Ds.Delete();
            Ph1000 = new List<Ph1000Model>();
        }

        protected override void DataExport(object obj)
        {
            (obj as DataGrid)?.ExportDataGridExcel();
        }
    }
}
