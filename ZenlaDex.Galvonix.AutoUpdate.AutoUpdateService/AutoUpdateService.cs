#define CODE_ANALYSIS

using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;
using ZenlaDex.Utilities;
using System.ComponentModel;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateService
{
  #region AutoUpdateSvc - entry point of the AutoUpdate windows service

  class AutoUpdateSvc
  {
    /// <summary>
    /// The main entry point for the process
    /// </summary>
    static void Main()
    {
      ServiceBase[] ServicesToRun;
      ServicesToRun = new ServiceBase[] 
              { 
                new UpdateService() 
              };
      // Blocks until the service has stopped.
      ServiceBase.Run(ServicesToRun);
    }
  }
  #endregion

  #region UpdateService class - AutoUpdate windows service class

  /// <summary>
  /// class UpdateService
  /// This class is instatiated by the entity that starts the services. 
  /// Provides ability to start, stop execution of updater application. 
  /// Re-starts the updater after pre-configured interval.
  /// </summary>
  public class UpdateService : ServiceBase
  {
    #region instance fileds

    /// <summary>
    /// Default interval in milliseconds: 7200 s × 1000 = 2 hours.
    /// </summary>
    private const Int32 WAIT_TIMEOUT = 7200000;
    private Thread mUpdateInstallerThread;
    private ProcessStarter mUpdaterProcess;
    private EventWaitHandle mUpdaterAppRestartWaitHandle;

    #endregion

    #region constructor

    public UpdateService()
    {
      InitializeComponent();
    }

    #endregion

    #region life cycle methods

    /// <summary>
    /// This is initial method called upon directly by entity
    /// that instantiated this class and which is managing ths execution.
    /// </summary>
    /// <param name="args">Start parameters (not used)</param>
    protected override void OnStart(string[] args)
    {
      mUpdaterProcess = new ProcessStarter();
      mUpdaterProcess.ProcessName = "AutoUpdateApplication";

      // Construct the complete path with the executable
      string programFiles = ProgramFiles() + "\\Quatenex\\";
      mUpdaterProcess.ProcessPath = programFiles +
        "GALVONIXClient\\AutoUpdateApplication\\AutoUpdateApplication.exe";

      // If the named event already exists, the constructor opens it, sets this to false and
      // ignores the security passed in.
      bool createdNew = true;

      // Create a new EventWaitHandle with access control security
      EventWaitHandleSecurity waitHandleSecurity = new EventWaitHandleSecurity();

      // Allow a user to release (set) the wait handle
      string systemAccount = "NT AUTHORITY\\SYSTEM";
      EventWaitHandleAccessRule rule =
        new EventWaitHandleAccessRule(systemAccount,
            EventWaitHandleRights.FullControl, AccessControlType.Allow);
      waitHandleSecurity.AddAccessRule(rule);

      // Instantiate the wait handle
      mUpdaterAppRestartWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset,
        "Global\\WaitForUpdaterRestartEvent", out createdNew, waitHandleSecurity);

      //start the thread to run an updater application
      ThreadStart updateInstaller = new ThreadStart(UpDateInstallerThread);
      // The launch loop runs here, off the service control thread, so OnStart returns at once.
      mUpdateInstallerThread = new Thread(updateInstaller);
      mUpdateInstallerThread.Start();
    }// end of OnStart()

    protected override void OnStop()
    {
      //stop our thread that launches and the relaunches the updater application
      if (mUpdateInstallerThread != null)
      {
        // Abort comes first so the loop cannot relaunch the updater while the handle and process
        // are being shut down.
        mUpdateInstallerThread.Abort();
      }
      //close wait handle if created
      if (mUpdaterAppRestartWaitHandle != null)
        mUpdaterAppRestartWaitHandle.Close();

      //stop process that we launched
      if (mUpdaterProcess != null)
      {
        mUpdaterProcess.Stop();
        mUpdaterProcess.Dispose();
      }
    }

    #endregion

    #region worker thread logic

    /// <summary>
    /// This is the body of the thred that launches and relaunches an updater application.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void UpDateInstallerThread()
    {
      // Never exits on its own. OnStop ends it with Thread.Abort, and the runtime rethrows
      // ThreadAbortException at the end of the catch below, so swallowing exceptions does not keep
      // the thread alive.
      bool failed = false;
      while (true)
      {
        try
        {
          // Re-read on every pass, so a changed registry value takes effect at the next relaunch
          // without restarting the service.
          Int32 restartAfter = GetRestartAfter();

          // After a failed pass (e.g. the updater could not be started) the interval is waited out
          // here, outside the catch, before the next try.
          if (failed)
          {
            failed = false;
            mUpdaterAppRestartWaitHandle.WaitOne(restartAfter);
          }
          
          mUpdaterProcess.StartProcessAndBypassUAC();
          
          // Returns either when another process sets the global event or when the interval runs
          // out; both cases lead to the same stop-and-relaunch. Auto-reset means one Set releases
          // one wait.
          mUpdaterAppRestartWaitHandle.WaitOne(restartAfter);
          // Stop and wait for the current instance before the loop launches the next one.
          mUpdaterProcess.Stop();
          mUpdaterProcess.WaitForExit();
        }
          //we have to catch all exceptions here because we are on another thread...
        catch (Exception)
        {
          //throw the error away, the next pass waits before it tries again...
          failed = true;
        }
      }
    }

    #endregion

    #region private helper methods

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private static Int32 GetRestartAfter()
    {
      using (RegistryKey localMachine = Registry.LocalMachine)
      {
        try
        {
          using (RegistryKey key = localMachine.OpenSubKey("Software\\Quatenex\\Healthcare\\GALVONIXClient"))
          {
            if (key != null)
            {
              Object restartAfterValue = key.GetValue("RestartAfterInSeconds");
              if (restartAfterValue != null)
              {
                // The registry value is in seconds and WaitOne takes milliseconds, e.g. 7200
                // becomes 7200000. A value that is not a DWORD fails the cast and falls to the
                // default.
                return (Int32)restartAfterValue * 1000;
              }
            }
          }
        }
        catch (Exception)
        { }
      }
      // Used when the key or value is absent or could not be read.
      return WAIT_TIMEOUT;  // Default value

    }

    private static string ProgramFiles()
    {
      return Environment.GetEnvironmentVariable("ProgramFiles");
    }

    #endregion

    #region IDisposable members

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          //dispose windows components if created any
          if (components != null)
          {
            components.Dispose();
          }

          //close wait handle if created
          if (mUpdaterAppRestartWaitHandle != null)
            mUpdaterAppRestartWaitHandle.Close();

          //dispose of the process that we started
          if (mUpdaterProcess != null)
            mUpdaterProcess.Dispose();
        }
      }
      finally
      {
        // Runs even if disposing a member throws.
        base.Dispose(disposing);
      }
    }

    #endregion

    #region windows component designer generated code

    /// <summary>
    /// Required designer variable
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Required method. do not modify the contents of this method with the Code Editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      this.ServiceName = "QUATENEX IMPAX GALVONIX AutoUpdateService";
    }

    #endregion
  }
  #endregion

  #region ProjectInstaller of the AutoUpdate windows service

  /// <summary>
  /// Lets installation tools find this installer and register the service.
  /// </summary>
  [System.ComponentModel.RunInstaller(true)]
  public class ProjectInstaller : System.Configuration.Install.Installer
  {
    private IContainer components;
    private System.ServiceProcess.ServiceProcessInstaller autoUpdateServiceProcessInstaller;
    private System.ServiceProcess.ServiceInstaller autoUpdateServiceInstaller;

    public ProjectInstaller()
    {
      InitializeComponent();
    }

    #region IDisposable members

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          autoUpdateServiceProcessInstaller.Dispose();
          autoUpdateServiceInstaller.Dispose();

          //dispose of the components if any exists
          if (components != null)
          {
            components.Dispose();
          }
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.autoUpdateServiceProcessInstaller =
        new System.ServiceProcess.ServiceProcessInstaller();
      this.autoUpdateServiceInstaller =
        new System.ServiceProcess.ServiceInstaller();
      //
      // autoUpdateServiceProcessInstaller
      //
      this.autoUpdateServiceProcessInstaller.Account =
        System.ServiceProcess.ServiceAccount.LocalSystem;
      this.autoUpdateServiceProcessInstaller.Password = null;
      this.autoUpdateServiceProcessInstaller.Username = null;
      //
      // autoUpdateServiceInstaller
      //
      this.autoUpdateServiceInstaller.ServiceName = "QUATENEX IMPAX GALVONIX AutoUpdateService";
      this.autoUpdateServiceInstaller.StartType =
        System.ServiceProcess.ServiceStartMode.Automatic;
      this.autoUpdateServiceInstaller.Description = "This service executes " +
                                            "AutoUpdateApplication on Windows start-up and " +
                                            "then periodically re-launches it. Every time " +
                                            "AutoUpdateApplication is launched, it checks " +
                                            "for new updates from the server.";
      // 
      // ProjectInstaller
      // 
      this.Installers.AddRange(new System.Configuration.Install.Installer[]
      {
        this.autoUpdateServiceProcessInstaller,
        this.autoUpdateServiceInstaller
      });

    }

    #endregion
  }

  #endregion
}
