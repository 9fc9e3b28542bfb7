/*
 * Drives a device view model from two UI-thread timers. A one-second tick runs only while neither
 * background worker is busy. It starts port sensing when no SerialPort is set, hands off to the
 * subclass's RunMainWork when auto-run is on, or else sets the waiting state. A second one-second
 * tick blanks Err a few seconds after it was last given a non-empty message. Subclasses supply the
 * worker handlers and view-switching methods; ViewLoaded registers the latter as the global
 * commands, BeginTimer starts either timer not already running, and Dispose stops the timers and
 * disposes the workers.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using Infrastructure.Models;
using Infrastructure.Services;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Infrastructure.Base
{
  /// <summary>
  /// Subclasses implement both workers' DoWork and RunWorkerCompleted handlers; the base only wires
  /// them up and decides when to start them.
  /// </summary>
  public abstract class UpsBase : NotificationObject, IDisposable
  {
    /// <summary>
    ///   VM的计时器
    /// </summary>
    private DispatcherTimer _vmTimer;

    /// <summary>
    ///   clearErr的计时器
    /// </summary>
    private DispatcherTimer clearErrTimer;

    protected readonly BackgroundWorker MainWorker = new BackgroundWorker();

    /// <summary>
    /// Shared default parameters; AutoSensePort and AutoRun read here choose which branch OnTick
    /// takes.
    /// </summary>
    protected readonly AppParam Params = AppParamsServer.DefaultParam;

    protected readonly BackgroundWorker SenceWorker = new BackgroundWorker();

    /// <summary>
    ///   使用的端口
    /// </summary>
    private SerialPort _enPort;

    /// <summary>
    ///   应用工作状态
    /// </summary>
    private AppWorkStates _appStates;

    private string _err;

    /// <summary>
    /// 错误信息改变
    /// </summary>
    private bool isErrChanged = false;

    /// <summary>
    /// Ticks of the clear timer since the last non-empty Err; reaching 5 blanks the message.
    /// </summary>
    private int intervalCount;

    protected UpsBase()
    {
      InitializeComponent();
    }

    /// <summary>
    ///   使用的端口
    /// </summary>
    public SerialPort EnPort
    {
      get { return _enPort; }
      set
      {
        _enPort = value;
        RaisePropertyChanged("EnPort");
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
          // Restarting the count on every new message gives each message its full display time,
          // even if an earlier one was about to be cleared.
          intervalCount = 0;
          isErrChanged = true;
        }
        RaisePropertyChanged("Err");
      }
    }

    /// <summary>
    /// 显示读取值的试图
    /// </summary>
    private DelegateCommand ShowReadinViewCommand
    {
      // Each get builds a new DelegateCommand around the abstract method, so the subclass's
      // override is what runs.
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
      // The global commands were just cleared, so only the view model whose view loaded last
      // receives the view-switching commands.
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
        _vmTimer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                                 DispatcherPriority.Normal,
                                                 OnTick,
                                                 Dispatcher.CurrentDispatcher);
        clearErrTimer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                            DispatcherPriority.Normal,
                                            OnclearErrTimerTicker,
                                            Dispatcher.CurrentDispatcher);
      }
      catch (Exception ex)
      {
        Err = ex.Message;
      }
    }

    /// <summary>
    /// 子方法中必须调用的工作
    /// </summary>
    protected abstract void RunMainWork();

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
    /// 计时器Tick
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTick(object sender, EventArgs e)
    {
      //不忙碌的时候
      try
      {
        // Calling RunWorkerAsync on a busy BackgroundWorker throws, so nothing new starts until
        // both workers are idle; a busy tick does nothing and waits for the next second.
        if (!MainWorker.IsBusy && !SenceWorker.IsBusy)
        {
          //没有端口的时候
          if (EnPort == null)
          {
            //如果启用了自动启用
            if (Params.AutoSensePort)
            {
              //运行端口查找
              SenceWorker.RunWorkerAsync();
              //修改状态
              if (AppStates != AppWorkStates.Senseless)
              {
                // Senseless is kept as it is; every other state becomes Sensing while the search
                // runs. With AutoSensePort off and no port, the tick does nothing.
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
            AppStates = AppWorkStates.Watting;
          }
        }
      }
      catch (Exception ex)
      {
        Err = ex.Message;
      }
    }

    /// <summary>
    /// 开始计时
    /// </summary>
    public void BeginTimer()
    {
      if (!_vmTimer.IsEnabled)
        _vmTimer.Start();
      if (!clearErrTimer.IsEnabled)
        clearErrTimer.Start();
    }

    /// <summary>
    /// 清空Err计时器的间隔
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnclearErrTimerTicker(object sender, EventArgs e)
    {
      //当间隔5次的时候，清空
      if (intervalCount >= 5)
      {
        // With one-second ticks, Err set at t=0 leaves the count at 0. Ticks 1 to 5 raise it to 5,
        // and tick 6 sees 5 and blanks Err, so a message shows for about six seconds. Blanking
        // does not re-arm the flag, because the setter reacts only to non-empty text.
        Err = string.Empty;
        isErrChanged = false;
        intervalCount = 0;
      }
      //错误信息改变、增加
      if (isErrChanged)
      {
        intervalCount++;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool _mDisposed;

    /// <summary>
    /// _mDisposed makes the body run only once; disposing is not consulted, so the finalizer does
    /// the same work as Dispose().
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_mDisposed)
      {
        MainWorker.Dispose();
        SenceWorker.Dispose();
        _vmTimer.Stop();
        clearErrTimer.Stop();
        _mDisposed = true;
      }
    }

    ~UpsBase()
    {
      Dispose(false);
    }
  }
}
