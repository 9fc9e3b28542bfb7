/*
 * Uses the same timer-driven scheme as the serial-port base, but identifies the device by a
 * PortName string. While both background workers are idle, a two-second tick starts port sensing
 * when the name is blank, calls RunMainWork when auto-run is on, or sets the waiting state. A
 * five-second tick blanks Err a while after a non-empty message, and EmptyProperty nulls a named
 * property after a delay on its own thread. Neither timer runs until BeginTimer is called.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using Infrastructure.Models;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Infrastructure.Base
{
  public abstract class UpsViewModelBase: NotificationObject, IDisposable
  {
    /// <summary>
    /// 应用工作状态
    /// </summary>
    private AppWorkStates _appStates = AppWorkStates.Senseless;

    private string _err;

    /// <summary>
    /// 端口名称
    /// </summary>
    private string _portName;

    /// <summary>
    /// 状态信息时间
    /// </summary>
    private DispatcherTimer _vmTimer;

    /// <summary>
    /// 状态清空时间
    /// </summary>
    private DispatcherTimer _clearErrTimer;

    /// <summary>
    /// 间隔次数
    /// </summary>
    private int _intervalCount;

    /// <summary>
    /// 错误信息改变
    /// </summary>
    private bool _isErrChanged = false;



    protected readonly BackgroundWorker MainWorker = new BackgroundWorker();

    protected readonly AppParam Params = AppParamsServer.DefaultParam;

    protected readonly BackgroundWorker SenceWorker = new BackgroundWorker();

    protected UpsViewModelBase()
    {
      InitializeComponent();
    }

    /// <summary>
    /// 端口名称
    /// </summary>
    public string PortName
    {
      // OnTick treats a null, empty or whitespace name as having no port yet; Dispose sets it
      // empty.
      get { return _portName; }
      set
      {
        _portName = value;
        RaisePropertyChanged("PortName");
      }
    }


    /// <summary>
    /// 应用工作状态
    /// </summary>
    public AppWorkStates AppStates
    {
      get { return _appStates; }
      set
      {
        _appStates = value;
        RaisePropertyChanged("AppStates");
      }
    }

    public string Err
    {
      get { return _err; }
      set
      {
        _err = value;
        if (!string.IsNullOrEmpty(value))
        {
          // Any non-empty message restarts the countdown; null or empty does not arm it, so
          // clearing Err never schedules another clear.
          _intervalCount = 0;
          _isErrChanged = true;
        }
        RaisePropertyChanged("Err");
      }
    }

    /// <summary>
    /// 显示读取值的试图
    /// </summary>
    private DelegateCommand ShowReadinViewCommand
    {
      get { return new DelegateCommand(ShowReadinView); }
    }

    /// <summary>
    /// 显示数据的试图
    /// </summary>
    private DelegateCommand ShowDataViewCommand
    {
      get { return new DelegateCommand(ShowDataView); }
    }

    /// <summary>
    /// 显示计重数据的试图
    /// </summary>
    private DelegateCommand ShowDocumentCommand
    {
      get { return new DelegateCommand(ShowDocument); }
    }

    /// <summary>
    /// 视图的加载完成的命令
    /// </summary>
    public DelegateCommand ViewLoadedCommand
    {
      get { return new DelegateCommand(ViewLoaded); }
    }

    /// <summary>
    /// 视图的加载完成的方法
    /// </summary>
    protected virtual void ViewLoaded()
    {
      //清除上一个的全局命令
      GlobalCommands.ClearCommands();
      // ClearCommands runs first, so only the last-loaded view model's methods answer the global
      // commands.
      GlobalCommands.ShowDataViewCommand.RegisterCommand(ShowDataViewCommand);
      GlobalCommands.ShowReadinViewCommand.RegisterCommand(ShowReadinViewCommand);
      GlobalCommands.DocumentViewCommand.RegisterCommand(ShowDocumentCommand);
    }


    private void InitializeComponent()
    {
      try
      {
        MainWorker.DoWork += MainWorker_DoWork;
        MainWorker.RunWorkerCompleted += MainWorker_RunWorkerCompleted;
        SenceWorker.DoWork += SenceWorker_DoWork;
        SenceWorker.RunWorkerCompleted += SenceWorker_RunWorkerCompleted;


        _vmTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2) };
        _vmTimer.Tick += OnTick;

        _clearErrTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(5) };
        _clearErrTimer.Tick += OnclearErrTimerTicker;


      }
      catch (Exception ex)
      {
        Err = $"UpsViewModelBase-InitializeComponent:{ex.Message}";
      }
    }

    /// <summary>
    /// 执行完成
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected abstract void SenceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e);

    /// <summary>
    /// 查找端口
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected abstract void SenceWorker_DoWork(object sender, DoWorkEventArgs e);

    /// <summary>
    /// 主工作执行完成
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected abstract void MainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e);

    /// <summary>
    /// 执行主方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected abstract void MainWorker_DoWork(object sender, DoWorkEventArgs e);



    /// <summary>
    /// 显示实际值视图(需要跳出子类使用的方法 ，因为录在全局的命令使用了该方法）
    /// </summary>
    protected abstract void ShowReadinView();

    /// <summary>
    /// 显示数据视图
    /// </summary>
    protected abstract void ShowDataView();

    /// <summary>
    /// 显示计重数据 视图
    /// </summary>
    protected abstract void ShowDocument();

    /// <summary>
    /// 子方法中必须调用的工作
    /// </summary>
    protected abstract void RunMainWork();

    /// <summary>
    /// 计时器Tick
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTick(object sender, EventArgs e)
    {
      //不忙碌的时候
      try
      {
        // Runs only when neither worker is busy, since RunWorkerAsync on a busy worker throws; a
        // busy tick does nothing until the next one two seconds later.
        if (!MainWorker.IsBusy && !SenceWorker.IsBusy)
        {
          //没有端口的时候
          if (string.IsNullOrWhiteSpace(PortName))
          {
            //如果启用了自动启用
            if (Params.AutoSensePort)
            {
              //运行端口查找
              SenceWorker.RunWorkerAsync();
              //修改状态
              if (AppStates != AppWorkStates.Senseless)
              {
                // Senseless is kept; any other state becomes Sensing. With AutoSensePort off and
                // no name, the tick changes nothing.
                AppStates = AppWorkStates.Sensing;
              }
            }
          }

          else if (Params.AutoRun)
          {
            //运行主工作
            RunMainWork();
          }
          else if (AppStates != AppWorkStates.Watting)
          {
            // Reached when a name exists but AutoRun is off; the check avoids raising
            // PropertyChanged on every tick.
            AppStates = AppWorkStates.Watting;
          }
        }
      }
      catch (Exception ex)
      {
        Err = $"UpsViewModelBase-OnTick:{ex.Message}";
      }

    }

    /// <summary>
    /// 开始计时
    /// </summary>
    public void BeginTimer()
    {
      // The shared view models are begun again after a view's Stop disposed them, so the next
      // Dispose must stop the timers again.
      _mDisposed = false;
      if (!_vmTimer.IsEnabled)
        _vmTimer.Start();
      if (!_clearErrTimer.IsEnabled)
        _clearErrTimer.Start();
    }



    /// <summary>
    /// 清空Err计时器的间隔
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnclearErrTimerTicker(object sender, EventArgs e)
    {
      try
      {
        //当间隔5次的时候，清空
        if (_intervalCount >= 5)
        {
          // With five-second ticks, a message set just after a tick leaves the count at 0. Ticks 1
          // to 5 raise it to 5, and tick 6 blanks it, so it stays about thirty seconds. Err
          // becomes empty, not null.
          Err = string.Empty;
          _isErrChanged = false;
          _intervalCount = 0;
        }
        //错误信息改变、增加
        if (_isErrChanged)
        {
          _intervalCount++;
        }
      }
      catch (Exception ex)
      {
        Err = $"UpsViewModelBase-OnclearErrTimerTicker:{ex.Message}";
      }
    }


    /// <summary>
    /// Returns at once when value is null or empty; value serves only this check. Otherwise a new
    /// thread sleeps delayTime seconds, 5 by default, and then clears the property.
    /// </summary>
    protected void EmptyProperty(string propertyName, string value, int delayTime = 5)
    {
      try
      {
        if (string.IsNullOrEmpty(value))
          return;
        Thread t = new Thread((o) =>
              {
                Thread.Sleep(TimeSpan.FromSeconds(delayTime));
                // Reflection finds the public property named propertyName on this instance and
                // sets it to null on this background thread, not the UI thread. An unknown name
                // makes GetProperty return null, so nothing is set. For example,
                // EmptyProperty("Err", Err) nulls Err about five seconds later.
                o?.GetType().GetProperty(propertyName)?.SetValue(o, null, null);
              });
        t.Start(this);
      }
      catch (Exception ex)
      {
        Err = $"UpsViewModelBase-EmptyProperty:{ex.Message}";
      }
    }


    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool _mDisposed;

    /// <summary>
    /// _mDisposed makes repeat calls do nothing. Blanking PortName first raises PropertyChanged,
    /// and OnTick then sees no port. disposing is ignored, so the finalizer does the same.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_mDisposed)
      {
        PortName = string.Empty;
        _vmTimer.Stop();
        _clearErrTimer.Stop();
        MainWorker.Dispose();
        SenceWorker.Dispose();
        _mDisposed = true;
      }
    }

    ~UpsViewModelBase()
    {
      Dispose(false);
    }
  }
}
