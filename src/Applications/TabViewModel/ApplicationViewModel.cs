/*
 * View model for one installed application. It copies the application's display fields and running
 * state, and it updates IsRunning from REMOTE_UI APPLICATION_STATE_CHANGED events. Its commands
 * confirm and remove the application by path, or stop the running application. Destroy must be
 * called to remove its event subscription.
 */
using HolodeckClient.Event;
using HolodeckClient.Utils.BaseClasses;
using HolodeckControlCenter_UserInterface;
using System.Windows.Input;

namespace HolodeckClient.Applications.TabViewModel
{ 
public class ApplicationViewModel : BindableBase
{
    private ICommand removeCommand;
    public ICommand RemoveCommand
    {
        get { return removeCommand; }
        set { SetProperty(ref removeCommand, value); }
    }

    private ICommand stopCommand;
    public ICommand StopCommand
    {
        get { return stopCommand; }
        set { SetProperty(ref stopCommand, value); }
    }

    /// <summary>
    /// Starts as true. The constructor then sets IsRunning, which keeps this value in step.
    /// </summary>
    private bool isNotRunning = true;
    public ApplicationViewModel(LSApplication applicationInfo)
    {
        // This subscribes to a static event, so the instance keeps receiving events until Destroy
        // runs.
        LSEventHandler.localEventListener += LSEventHandler_localEventListener;

        // The string argument is passed along but not used; removal uses Path.
        RemoveCommand = new RelayCommand<string>((string arg) =>
        {
            OnRemove(arg);
        });

        StopCommand = new RelayCommand((object arg) =>
        {
            OnStop(arg);
        });

        this.Icon = applicationInfo.Icon;
        this.Name = applicationInfo.Name;
        this.Version = applicationInfo.Version;
        this.Company = applicationInfo.Company;
        this.IsRunning = applicationInfo.isRunning;
        // ID is what the event listener compares against the started application.
        this.ID = applicationInfo.ID;
        this.Path = applicationInfo.Path;
    }

    public void Destroy()
    {
        LSEventHandler.localEventListener -= LSEventHandler_localEventListener;
    }

    private void LSEventHandler_localEventListener(LSModule _module, int _internalEvent, params object[] _data)
    {
        // APPLICATION_STATE_CHANGED carries the running flag first and, when true, the started
        // LSApplication second.
        if (_module == LSModule.REMOTE_UI && _internalEvent == (int)LSRemoteUIEvent.APPLICATION_STATE_CHANGED)
        {
            if ((bool)_data[0])
            {
                var app = _data[1] as LSApplication;
                if (this.ID == app.ID)
                {
                    this.IsRunning = true;
                }
            }
            else
            {
                // A stop marks every application as not running, not only the one matching.
                this.IsRunning = false;
            }
        }
    }

    private void OnRemove(string arg)
    {
        string message = "Do you really want to delete application:\n" + this.Name;
        string title = "Delete " + this.Name + "?";

        var result = new MessageBoxHCC(message, title).ShowDialog();

        // ShowDialog returns a nullable bool, and only an explicit true removes the application.
        if (result.HasValue && result.Value)
        {
            LSApplicationManager.RemoveApplication(this.Path);
        }
    }

    private void OnStop(object arg)
    {
        // StopApplication takes no argument, so the command ignores which row it was invoked from.
        LSApplicationManager.StopApplication();
    }

    public bool IsNotRunning
    {
        get { return isNotRunning; }
        set { SetProperty(ref isNotRunning, value); }
    }

    private string icon;
    public string Icon
    {
        get { return icon; }
        set { SetProperty(ref icon, value); }
    }

    private string name;
    public string Name
    {
        get { return name; }
        set { SetProperty(ref name, value); }
    }

    private string version;
    public string Version
    {
        get { return version; }
        set { SetProperty(ref version, value); }
    }

    private string company;
    public string Company
    {
        get { return company; }
        set { SetProperty(ref company, value); }
    }

    private bool isRunning;
    public bool IsRunning
    {
        get { return isRunning; }
        set
        {
            SetProperty(ref isRunning, value);
            // Keeps IsNotRunning the inverse of IsRunning, for bindings that need the negated
            // flag.
            IsNotRunning = !value;
        }
    }

    private string id;
    public string ID
    {
        get { return id; }
        set { SetProperty(ref id, value); }
    }

    private string path;
    public string Path
    {
        get { return path; }
        set { SetProperty(ref path, value); }
    }
}
}
