/*
 * Base of the history windows' view models: the clear and export commands, each handing its
 * parameter to the subclass (export's parameter is the grid).
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Infrastructure.Base
{
    public abstract class DataViewModelBase : NotificationObject
    {
        /// <summary>
        /// 清除数据的命令
        /// </summary>
        public DelegateCommand<object> ClearCommand
        {
            get { return new DelegateCommand<object>(DataClear); }
        }

        /// <summary>
        /// 导出数据的命令
        /// </summary>
        public DelegateCommand<object> ExportCommand
        {
            get { return new DelegateCommand<object>(DataExport); }
        }

        protected abstract void DataClear(object obj);

        protected abstract void DataExport(object obj);
    }
}
