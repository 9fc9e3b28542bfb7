/*
 * Backs the history window. On construction it loads all stored readings from Ep3000Server into
 * the Ep3000 list that the grid binds to. The clear action empties both the store and the list,
 * and the export action writes the given DataGrid to a spreadsheet.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Base;
using Infrastructure.Models;
using Infrastructure.Services;
using DataGridExtensions = Infrastructure.Services.DataGridExtensions;

namespace Ep3000.ViewModel
{
    public class Ep3000DataViewModel : DataViewModelBase
    {
         #region Properties

         private List<Ep3000Model> _ep3000;
        public List<Ep3000Model> Ep3000
        {
            get { return _ep3000; }
            set
            {
                _ep3000 = value;
                RaisePropertyChanged("Ep3000");
            }
        }


        private Visibility _testVisibility;

        public Visibility TestVisibility
        {
            get { return _testVisibility; }
            set { _testVisibility = value;RaisePropertyChanged("TestVisibility"); }
        }

        #endregion

        #region Constructor

        public Ep3000DataViewModel()
        {
          // Retrieve returns plain objects, so Cast throws if any stored item is not an
          // Ep3000Model.
          Ep3000 = Services.Ep3000Server.Instance.Retrieve().Cast<Ep3000Model>().ToList();
        } 
        #endregion

        #region Protected Method

        /// <summary>
        /// The list is replaced rather than cleared so that the change notification fires and the
        /// grid empties too.
        /// </summary>
        protected override void DataClear(object obj)
        {
            //清除数据
            Services.Ep3000Server.Instance.ClearData();
            //重置Ep3000列表
            Ep3000 = new List<Ep3000Model>();
        }

        protected override void DataExport(object obj)
        {
            // The command parameter must be the grid itself; any other value makes the export do
            // nothing.
            var grid = obj as DataGrid;
            grid?.ExportDataGridExcel();
        }

        #endregion

        #region Debug
        /// <summary>
        /// Compiled in only under DEBUG. It appends 500 sample rows whose times run from 2500
        /// minutes after now (i = 0) down to 5 minutes after now (i = 499), and then shows the test
        /// controls.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugViod()
        {
            var dt = System.DateTime.Now;
            for (int i = 0; i < 500; i++)
            {
                Ep3000.Add(new Ep3000Model { Id=i,RecordTime=dt.AddMinutes((500-i)*5)});
            }
            TestVisibility = Visibility.Visible;
        }

        #endregion
    }
}
