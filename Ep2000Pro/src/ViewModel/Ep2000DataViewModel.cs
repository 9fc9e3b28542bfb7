/*
 * Backs the history window: loads the stored readings from Ep2000Server into the list the grid
 * binds to; clear empties the store and the list, export writes the given grid to a spreadsheet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Infrastructure.Base;
using Infrastructure.Models;
using Infrastructure.Services;

namespace Ep2000Pro.ViewModel
{
    public class Ep2000DataViewModel : DataViewModelBase
    {
        #region Properties

        private List<Ep2000Model> _ep2000;
        public List<Ep2000Model> Ep2000
        {
            get { return _ep2000; }
            set
            {
                _ep2000 = value;
                RaisePropertyChanged("Ep2000");
            }
        }

        #endregion

        #region Constructor

        public Ep2000DataViewModel()
        {
            Ep2000 = Services.Ep2000Server.Instance.Retrieve().Cast<Ep2000Model>().ToList();
        }
        #endregion

        #region Protected Method

        protected override void DataClear(object obj)
        {
            Services.Ep2000Server.Instance.ClearData();
            Ep2000 = new List<Ep2000Model>();
        }

        protected override void DataExport(object obj)
        {
            var grid = obj as DataGrid;
            grid?.ExportDataGridExcel();
        }

        #endregion
    }
}
