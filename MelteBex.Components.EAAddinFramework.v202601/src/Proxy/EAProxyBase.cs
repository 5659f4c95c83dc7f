using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MelteBex.Components.EAAddinFramework.v202601.Contracts;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.MessagingFramework.v202601.Contracts;
using Sharpnado.Tasks;
using ConnectionInfo = MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ConnectionInfo;
using Repository = EA.Repository;
using ObjectType = EA.ObjectType;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy
{
    /// <summary>
    ///     Base class for a proxy add-in. The proxy is loaded by Enterprise Architect, starts the actual add-in
    ///     in a separate process and forwards the add-in events to it.
    /// </summary>
    public abstract class EAProxyBase : EAComBase
    {
        private readonly MessageControl _messageControl;
        private readonly string _assemblyPath;
        private readonly string _longForm;
        private readonly string _shortForm;
        private string _eaAddinPath;
        private EAEventSender _eaEventSender;
        private Func<Process, bool> _processStarter;
        private readonly ProxyLog _proxyLog = new ProxyLog();

        /// <summary>
        /// The state of this Proxy Add In.
        /// </summary>
        public ProxyState State { get; internal set; }

        /// <summary>
        /// This constructor takes an existing sender. It sets no add-in path or display name and
        /// does no path resolution or start-up logging.
        /// </summary>
        internal EAProxyBase(EAEventSender eaEventSender)
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            _eaEventSender = eaEventSender;

            RepositoryUpdated += OnRepositoryUpdated;

            SetState(ProxyState.Closed);

            _messageControl = new MessageControl(this);
        }

        /// <summary>
        /// The basic constructor where a proxy add-in can just be started with a specific add-in DLL.
        /// </summary>
        /// <param name="addinFullPath">Full path to the add-in DDL.</param>
        /// <param name="addinDisplayName">Display name to be seen in EA.</param>
        protected EAProxyBase(string addinFullPath, string addinDisplayName)
        {
            // redirect requests for System.Runtime.CompilerServices.Unsafe 4.x to the loaded 6.x assembly
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            // Nothing may escape from construction inside EA. Any failure is stored as a start
            // error, and EA_GetMenuItems and EA_OnPostInitialized show it to the user later.
            try
            {
                RepositoryUpdated += OnRepositoryUpdated;

                SetState(ProxyState.Closed);

                _eaAddinPath = addinFullPath;
                _shortForm = addinDisplayName;
                _longForm = _shortForm + " via COM";

                // The calling assembly is the derived add-in's assembly, and its folder is the
                // second base for a relative add-in path. If the location is empty, _assemblyPath
                // stays null, and combining it in ResolveEaAddinPath throws; that exception is
                // caught and logged there.
                var callingAssemblyLocation = Assembly.GetCallingAssembly()?.Location;
                if (!string.IsNullOrEmpty(callingAssemblyLocation))
                {
                    _assemblyPath = Path.GetDirectoryName(callingAssemblyLocation);
                }

                _messageControl = new MessageControl(this);

                ResolveEaAddinPath();
                LogEAInformation();
            }
            catch (Exception ex)
            {
                FileLogger.AddLogEntry($"Failed to start Add-In in EA {ex}", nameof(EAProxyBase), nameof(EAProxyBase));
                _proxyLog.StartErrors.Add(ex);
            }
        }

        /// <summary>
        /// Only a request for major version 4 of System.Runtime.CompilerServices.Unsafe is
        /// answered, and only when the assembly already loaded here is major version 6. Returning
        /// null for everything else leaves the lookup to any other handler or to the normal
        /// failure.
        /// </summary>
        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;

            AssemblyName assemblyName = new AssemblyName(args.Name);

            if (assemblyName.Name == "System.Runtime.CompilerServices.Unsafe" && assemblyName.Version.Major == 4)
            {
                assembly = typeof(System.Runtime.CompilerServices.Unsafe).Assembly;
                if (assembly.GetName().Version.Major == 6)
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Order of lookup: the path as given, then relative to the current directory, then
        /// relative to the calling assembly's folder. For example, "Addin\Run.exe" is tried first
        /// under the current directory and then under the assembly folder. The first file found
        /// wins. A rooted path that does not exist is kept unchanged.
        /// </summary>
        private void ResolveEaAddinPath()
        {
            string path = null;
            try
            {
                _proxyLog.Info.Enqueue($"assembly path: {_assemblyPath}.");
                // check if the given path exists
                if (File.Exists(_eaAddinPath))
                {
                    return;
                }

                // see if it's an absolute path that didnt exist
                if (Path.IsPathRooted(_eaAddinPath))
                {
                    return;
                }

                // it's a relative path; check if it exists as relative to the current directory
                path = Path.GetFullPath(_eaAddinPath);
                if (File.Exists(path))
                {
                    _eaAddinPath = path;
                    return;
                }

                // check if it exists as relative to the assembly directory
                path = Path.GetFullPath(Path.Combine(_assemblyPath, _eaAddinPath));
                if (File.Exists(path))
                {
                    _eaAddinPath = path;
                    return;
                }

                // give up, since we couldnt find it.
                _proxyLog.Info.Enqueue($"The configured address {_eaAddinPath} could not be found, using {Path.GetFullPath(_eaAddinPath)} instead.");
            }
            catch (Exception ex)
            {
                FileLogger.AddLogEntry(message: $"Problem on resolving address", className: nameof(EAProxyBase), methodName: nameof(ResolveEaAddinPath));
                FileLogger.AddLogEntry(message: $"Problem on resolving address: {ex}", className: nameof(EAProxyBase), methodName: nameof(ResolveEaAddinPath));
                _proxyLog.Info.Enqueue($"Problem on resolving address");
                _proxyLog.Info.Enqueue($"{ex}");
            }
        }

        private void LogEAInformation()
        {
            _proxyLog.Info.Enqueue($"Starting {_shortForm} from {_eaAddinPath}");
            _proxyLog.Info.Enqueue(Environment.Is64BitProcess ? "Running as 64-bit process" : "Running as 32-bit process");
            FileLogger.AddLogEntry(message: $"Proxy Starting: {_shortForm} from {_eaAddinPath}", className: nameof(EAProxyBase), methodName: nameof(LogEAInformation));
            FileLogger.AddLogEntry(Environment.Is64BitProcess ? "Running as 64-bit process" : "Running as 32-bit process", nameof(EAProxyBase), nameof(LogEAInformation));
        }

        private void OnRepositoryUpdated(object sender, EventArgs e)
        {
            UpdateState(ProxyState.RepositoryReady);
        }

        /// <summary>
        /// Resets the state to closed and marks the repository as ready again if one is available.
        /// </summary>
        private void ResetState()
        {
            SetState(ProxyState.Closed);
            if (this.Repository != null)
            {
                UpdateState(ProxyState.RepositoryReady);
            }
        }

        /// <summary>
        /// Updates the local state member with the new value. Puts together a flag value.
        /// </summary>
        /// <param name="update">The update value to apply.</param>
        private void UpdateState(ProxyState update)
        {
            // ProxyState is combined as flags. For example, Closed | RepositoryReady | AddInReady
            // | RepoConnected describes a fully connected proxy. Only SetState clears flags.
            SetState(State | update);
        }

        private void SetState(ProxyState newState)
        {
            // Setting an unchanged state sends no notification to the add-in.
            if (this.State == newState)
            {
                return;
            }

            this.State = newState;

            // update the add-in
            RunSave(() => _eaEventSender?.ProxyStateUpdate(newState), nameof(SetState));
        }

        /// <summary>
        /// This method will asynchronously start the add-in and connect to it. If this method is not called, no events
        /// are forwarded to the add-in.
        /// </summary>
        /// <param name="processStarter">
        /// Optional process starter to start the add-in process.
        /// </param>
        /// <param name="connectTimeout">
        /// Set a custom timeout value how long the starting process should wait until the connection is up again.
        /// </param>
        protected async Task StartAddinAsync(Func<Process, bool> processStarter = null, TimeSpan connectTimeout = default)
        {
            _processStarter = processStarter;
            FileLogger.AddLogEntry($"Starting EA with path {_eaAddinPath} with timeout {connectTimeout}.", nameof(EAProxyBase), nameof(EAProxyBase));
            try
            {
                // A restart starts from Closed. RepositoryReady is kept if EA already handed over
                // a repository.
                ResetState();
                // We want to start EA async. This means we submit the task to another thread and carry on
                // Still we want to wait until the task is finished because we want to create the communication object to EA.
                _eaEventSender = await AddinStarter.StartAndConnectAsync(processStarter, _eaAddinPath, _proxyLog, true, connectTimeout);
                // Subscribe only after connecting. This handler is what drives automatic restarts.
                _eaEventSender.MessageRequester.ConnectionIssue += OnConnectionIssue;
                UpdateState(ProxyState.AddInReady);
                // Last step, run only once the add-in is ready: give the add-in this proxy's
                // address and EA's process id.
                StartRepositoryConnection();
            }
            catch (Exception ex)
            {
                FileLogger.AddLogEntry($"Starting EA failed with Exception {ex.Message}", nameof(EAProxyBase), nameof(EAProxyBase));
                LogStartupError(ex);
                _proxyLog.Info.Enqueue($"Starting EA with path" + _eaAddinPath + "was unsuccessful");
                _proxyLog.Info.Enqueue($"{ex}");
            }
            finally
            {
                FileLogger.AddLogEntry($"Starting EA with path {_eaAddinPath} with timeout {connectTimeout} finish.", nameof(EAProxyBase), nameof(EAProxyBase));
            }
        }

        /// <summary>
        /// Runs when the message pipe reports a problem. It logs the issue, tears down the add-in
        /// process and starts it again in the background.
        /// </summary>
        private void OnConnectionIssue(object sender, ConnectionIssueEventArgs args)
        {
            FileLogger.AddLogEntry(String.Format("Connection to enterprise architect DLL {1} has encountered an Issue: {0}", args.Issue, _eaAddinPath), nameof(EAProxyBase), nameof(OnConnectionIssue));
            FileLogger.AddLogEntry(String.Format("Proxy Status: {0}", State), nameof(EAProxyBase), nameof(OnConnectionIssue));
            if (args.Exception != null)
            {
                FileLogger.AddLogEntry("Issue details: " + args.Exception, nameof(EAProxyBase), nameof(OnConnectionIssue));
            }

            _proxyLog.Info.Enqueue("Connection to enterprise architect DLL " + _eaAddinPath + " has encountered an Issue.");
            _proxyLog.Info.Enqueue(String.Format("Proxy Status: {0}", State));
            _proxyLog.Info.Enqueue(args.Exception?.ToString());

            // Unsubscribe before anything else so that this requester cannot trigger a second
            // restart. A restarted add-in subscribes its own new requester.
            _eaEventSender.MessageRequester.ConnectionIssue -= OnConnectionIssue;

            // Closed means the add-in was never started or has already been reset, so there is
            // nothing to restart.
            if (State == ProxyState.Closed)
            {
                return;
            }

            // The state drops back to Closed, or Closed plus RepositoryReady, before the old
            // process is killed. The add-in flags only come back once the new start succeeds.
            ResetState();
            // Kill the old add-in process only if it still runs, so the restart does not leave two
            // add-in processes.
            if (_eaEventSender != null && !_eaEventSender.AddinProcessId.IsProcessDead())
            {
                _eaEventSender.AddinProcessId.KillProcess();
            }

            // The restart is not awaited because this handler is synchronous. It runs on the
            // thread pool: this handler runs inside the failed call's RunSave context, which ends
            // with that call and would never resume the start. StartAddinAsync already catches its
            // own failures, so OnRestartFaulted only sees exceptions that escape it.
            TaskMonitor.Create(Task.Run(() => StartAddinAsync(_processStarter)), null, OnRestartFaulted);
        }

        private void OnRestartFaulted(ITaskMonitor monitor)
        {
            LogStartupError(monitor.Exception);
        }

        /// <summary>
        /// This method passes the connection information of this proxy to the add-in.
        /// It can be called explicitly in order to force the connection to be (re-)established.
        /// </summary>
        /// <returns>
        /// The <see cref="ConnectionInfo"/> that was passed to the add-in.
        /// </returns>
        public ConnectionInfo StartRepositoryConnection()
        {
            FileLogger.AddLogEntry(message: nameof(StartRepositoryConnection), className: nameof(EAProxyBase), methodName: nameof(StartRepositoryConnection));
            _proxyLog.Info.Enqueue($"{nameof(StartRepositoryConnection)}");
            Process process = Process.GetCurrentProcess();
            try
            {
                // The add-in gets the address this proxy listens on and the EA process id.
                var result = new ConnectionInfo
                {
                    Address = _messageControl.Messaging.Address,
                    ToolProcessId = process.Id
                };
                _eaEventSender?.RepoConnection(result);

                UpdateState(ProxyState.RepoConnected);
                return result;
            }
            finally
            {
                // Only the Process handle is released here. EA's process itself is not affected.
                process?.Dispose();
            }
        }

        /// <summary>
        /// [Start Up] Allows to report errors in the init process that could happen before the process is complete.
        /// </summary>
        /// <param name="ex">The exception that was raised.</param>
        public void LogStartupError(Exception ex)
        {
            FileLogger.AddLogEntry(message: $"Add-in loading error: {ex}", className: nameof(EAProxyBase), methodName: nameof(LogStartupError));
            _proxyLog.StartErrors.Add(ex);
        }

        /// <summary>
        /// [Start Up and Usage] Writes an info message to the log file and to the start up information of the proxy.
        /// </summary>
        /// <param name="logMessage">The text to write to the log.</param>
        public void LogStartupInfo(string logMessage)
        {
            FileLogger.AddLogEntry(message: "Proxy: LogStartupInfo: " + logMessage, className: nameof(EAProxyBase), methodName: nameof(LogStartupInfo));
            _proxyLog.Info.Enqueue(logMessage);
        }

        #region Overrides of EAComBase

        public override object EA_GetMenuItems(Repository repository, string location, string menuName)
        {
            // With start errors, the top-level menu request (empty menuName) returns only
            // _longForm. The user then has an entry whose click opens the output tab.
            if (_proxyLog.StartErrors.Any())
            {
                if (string.IsNullOrEmpty(menuName))
                {
                    return _longForm;
                }
            }

            // This base result is used when there is no sender or when the add-in does not answer.
            object shallResult = base.EA_GetMenuItems(repository, location, menuName);

            MenuItems items = null;
            RunSave(() =>
            {
                if (_eaEventSender == null)
                {
                    return;
                }

                items = _eaEventSender.EA_GetMenuItems(new MenuInfo { Location = location, MenuName = menuName });
            }, nameof(EA_GetMenuItems));

            if (items == null)
            {
                return shallResult;
            }

            // String returns the first item, or null if the list is empty. StringArray returns all
            // items. Any other type returns null, so no menu is shown.
            switch (items.Type)
            {
                case MenuItemType.String:
                    return items.Items.FirstOrDefault();

                case MenuItemType.StringArray:
                    return items.Items.ToArray();

                default:
                    return null;
            }
        }

        public override void EA_GetMenuState(Repository repository, string location, string menuName, string itemName,
            ref bool isEnabled, ref bool isChecked)
        {
            // These are EA's values, saved before the base call can change them. The add-in sees
            // what EA passed in, not what the base decided.
            bool currentChecked = isChecked;
            bool currentEnabled = isEnabled;
            MenuState menuState = null;
            base.EA_GetMenuState(repository, location, menuName, itemName, ref isEnabled, ref isChecked);
            RunSave(() =>
            {
                menuState = _eaEventSender?.EA_GetMenuState(new MenuStateInfo
                {
                    Location = location,
                    ItemName = itemName,
                    MenuName = menuName,
                    IsChecked = currentChecked,
                    IsEnabled = currentEnabled
                });
            }, nameof(EA_GetMenuState));
            // Without an answer from the add-in, whatever the base call set stays in place.
            if (menuState == null)
            {
                return;
            }

            isEnabled = menuState.IsEnabled;
            isChecked = menuState.IsChecked;
        }

        public override string EA_GetRibbonCategory(Repository repository)
        {
            string result = base.EA_GetRibbonCategory(repository);

            this.RunSave(() =>
            {
                if (_eaEventSender == null)
                {
                    return;
                }

                string update;
                if ((update = _eaEventSender.EA_GetRibbonCategory()) != null)
                {
                    result = update;
                }
            }, nameof(EA_GetRibbonCategory));

            return result;
        }

        public override void EA_MenuClick(Repository repository, string location, string menuName, string itemName)
        {
            RunSave(() =>
            {
                // Only the proxy's own fallback entry opens the output tab. The click is still
                // passed on to the base and the add-in.
                if (_proxyLog.StartErrors.Any())
                {
                    if (String.IsNullOrEmpty(menuName))
                    {
                        if (itemName == _longForm)
                        {
                            // if it was the not yet updated proxy menu thingy. 
                            // shouldn't happen in production
                            repository.EnsureOutputVisible("Automation Interface");
                        }
                    }
                }

                this.BaseMenuClick(repository, location, menuName, itemName);

                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_MenuClick(new MenuInfo
                {
                    Location = location,
                    ItemName = itemName,
                    MenuName = menuName
                });
            }, nameof(EA_MenuClick));
        }

        public override string EA_Connect(Repository repository)
        {
            string message = base.EA_Connect(repository);
            RunSave(() =>
            {
                if (_eaEventSender != null)
                {
                    // Once a sender exists, the add-in's message replaces the base message, even
                    // when it is null.
                    message = _eaEventSender.EA_Connect();
                }
            }, nameof(EA_Connect));

            return message;
        }

        public override void EA_Disconnect()
        {
            // DisconnectAddin tells the add-in first and then the base. Both run inside one
            // RunSave, so a failure in the add-in call skips the base call.
            RunSave(DisconnectAddin, nameof(EA_Disconnect));
        }

        public override void EA_OnContextItemChanged(Repository repository, string guid, ObjectType objectType)
        {
            RunSave(() =>
            {
                this.BaseContextItemChanged(repository, guid, objectType);

                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnContextItemChanged(new ContextItem()
                {
                    Identifier = Identifier.Create(guid),
                    ObjectType = objectType
                });
            }, nameof(EA_OnContextItemChanged));
        }

        public override bool EA_OnContextItemDoubleClicked(Repository repository, string guid, ObjectType objectType)
        {
            bool result = base.EA_OnContextItemDoubleClicked(repository, guid, objectType);
            RunSave(() =>
            {
                if (_eaEventSender == null)
                {
                    return;
                }

                result = _eaEventSender.EA_OnContextItemDoubleClicked(new ContextItem()
                {
                    Identifier = Identifier.Create(guid),
                    ObjectType = objectType,
                });
            }, nameof(EA_OnContextItemDoubleClicked));
            return result;
        }

        public override void EA_OnNotifyContextItemModified(Repository repository, string guid, ObjectType objectType)
        {
            RunSave(() =>
            {
                this.BaseNotifyContextItemModified(repository, guid, objectType);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnNotifyContextItemModified(new ContextItem
                {
                    Identifier = Identifier.Create(guid),
                    ObjectType = objectType
                });
            }, nameof(EA_OnNotifyContextItemModified));
        }

        /// <summary>
        /// Called when the user clicks on an item in the EA Output tabs. Not called when item is double clicked.
        /// </summary>
        /// <param name="repository">the repository that is system wide</param>
        /// <param name="tabName">the tab the link is clicked in</param>
        /// <param name="lineText">the line text of the link that has been clicked</param>
        /// <param name="id">the ID of the line that has been clicked</param>
        public override void EA_OnOutputItemClicked(Repository repository, string tabName, string lineText, int id)
        {
            RunSave(() =>
            {
                this.BaseOutputItemClicked(repository, tabName, lineText, id);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnOutputItemClicked(new OutputItem
                {
                    TabName = tabName,
                    LineText = lineText,
                    Id = id
                });
            }, nameof(EA_OnOutputItemClicked));
        }

        /// <summary>
        /// Called after an item in the output window has been double clicked.
        /// </summary>
        /// <param name="repository">the repository that is system wide</param>
        /// <param name="tabName">the tab the link is clicked in </param>
        /// <param name="lineText">the line text of the link that has been clicked</param>
        /// <param name="id">the ID of the line that has been clicked</param>
        public override void EA_OnOutputItemDoubleClicked(Repository repository, string tabName, string lineText, int id)
        {
            RunSave(() =>
            {
                this.BaseOutputItemDoubleClicked(repository, tabName, lineText, id);

                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnOutputItemDoubleClicked(new OutputItem
                {
                    TabName = tabName,
                    LineText = lineText,
                    Id = id
                });
            }, nameof(EA_OnOutputItemDoubleClicked));
        }

        public override void EA_FileClose(Repository repository)
        {
            RunSave(() =>
            {
                this.BaseFileClose(repository);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_FileClose();
            }, nameof(EA_FileClose));
        }

        public override void EA_FileNew(Repository repository)
        {
            RunSave(() =>
            {
                this.BaseFileNew(repository);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_FileNew();
            }, nameof(EA_FileNew));
        }

        public override void EA_FileOpen(Repository repository)
        {
            RunSave(() =>
            {
                this.BaseFileOpen(repository);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_FileOpen();
            }, nameof(EA_FileOpen));
        }

        public override void EA_OnPostCloseDiagram(Repository repository, int diagramId)
        {
            RunSave(() =>
            {
                this.BasePostCloseDiagram(repository, diagramId);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnPostCloseDiagram(new ID(diagramId));
            }, nameof(EA_OnPostCloseDiagram));
        }

        public override void EA_OnPostInitialized(Repository repository)
        {
            RunSave(() =>
            {
                // The collected start-up log is written to EA's "Proxy" output tab. The tab is
                // brought to the front only when there are start errors.
                if (repository != null)
                {
                    _proxyLog.Info.Enqueue($"{(Environment.Is64BitProcess ? "WpfThreadHelper.Instance.RunAndWait repository is null." : "WinForm Dispatcher.Invoke repository is null.")}");
                    if (_proxyLog.StartErrors.Any())
                    {
                        repository.EnsureOutputVisible("Proxy");
                        repository.WriteOutput("Proxy", "Proxy Connection", 0);
                        foreach (var info in _proxyLog.Info)
                        {
                            repository.WriteOutput("Proxy", info, 0);
                        }

                        repository.WriteOutput("Proxy", "Errors", 0);
                        foreach (var exception in _proxyLog.StartErrors)
                        {
                            // The inner exception is preferred because it usually carries the
                            // actual cause from the start attempt.
                            if (exception.InnerException != null)
                            {
                                repository.WriteOutput("Proxy", exception.InnerException.ToString(), 0);
                            }
                            else
                            {
                                repository.WriteOutput("Proxy", exception.ToString(), 0);
                            }
                        }
                    }
                    else
                    {
                        // Without errors the info lines are written only if there are any, and the
                        // tab is not forced visible.
                        if (_proxyLog.Info.Any())
                        {
                            repository.WriteOutput("Proxy", "Proxy Connection", 0);
                            foreach (var info in _proxyLog.Info)
                            {
                                repository.WriteOutput("Proxy", info, 0);
                            }
                        }
                    }
                }

                this.BasePostInitialized(repository);

                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnPostInitialized();
            }, nameof(EA_OnPostInitialized));
        }

        public override void EA_OnPostOpenDiagram(Repository repository, int diagramId)
        {
            RunSave(() =>
            {
                this.BasePostOpenDiagram(repository, diagramId);
                if (_eaEventSender == null)
                {
                    return;
                }

                _eaEventSender.EA_OnPostOpenDiagram(new ID(diagramId));
            }, nameof(EA_OnPostOpenDiagram));
        }

        public override void EA_OnPreExitInstance(Repository repository)
        {
            RunSave(() =>
            {
                this.BasePreExitInstance(repository);

                if (_eaEventSender == null)
                {
                    return;
                }
                _eaEventSender.EA_OnPreExitInstance();
            }, nameof(EA_OnPreExitInstance));
        }

        public override object EA_OnInitializeTechnologies(Repository repository)
        {
            // An empty string is returned when there is no sender. If the add-in answers null,
            // null is returned.
            var shallResult = String.Empty;
            RunSave(() =>
            {
                this.BaseInitializeTechnologies(repository);

                if (_eaEventSender == null)
                {
                    return;
                }
                shallResult = _eaEventSender.EA_OnInitializeTechnologies();
            }, nameof(EA_OnInitializeTechnologies));
            return shallResult;
        }


        #endregion

        /// <summary>
        /// Just runs the passed code inside a Save context and saves any exception into the protocol so that it is available for information.
        /// </summary>
        /// <param name="action">The code to execute, which is saved.</param>
        /// <param name="fncName">An indicator to find the issue/code.</param>
        public void RunSave(Action action, string fncName)
        {
            // Failures are caught in two ways: through the callback given to RunOnAsyncContext and
            // through the catch block. Both are logged to the file and to the proxy info, and
            // neither is rethrown, so EA never receives an exception from a forwarded event.
            try
            {
                action.RunOnAsyncContext(x =>
                {
                    // Stops only under an attached debugger. Normal runs just log.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                    FileLogger.AddLogEntry(message: $"Function Call execution of {fncName} failed.", className: nameof(EAProxyBase), methodName: nameof(RunSave));
                    FileLogger.AddLogEntry(message: $"Function Call execution failed: {x}", className: nameof(EAProxyBase), methodName: nameof(RunSave));
                    _proxyLog.Info.Enqueue($"{fncName} failed.");
                    _proxyLog.Info.Enqueue(x.ToString());
                });
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                FileLogger.AddLogEntry(message: $"Function Call execution of {fncName} failed.", className: nameof(EAProxyBase), methodName: nameof(RunSave));
                FileLogger.AddLogEntry(message: $"Function Call execution failed: {ex}", className: nameof(EAProxyBase), methodName: nameof(RunSave));
                _proxyLog.Info.Enqueue($"{fncName} failed.");
                _proxyLog.Info.Enqueue($"{ex}");
            }
        }
        #region Without try clause

        /// <summary>
        /// DebuggerHidden keeps stepping from entering these one-line wrappers around the base
        /// calls, which run inside RunSave.
        /// </summary>
        [DebuggerHidden]
        private void BaseMenuClick(Repository repository, string location, string menuName, string itemName)
        {
            base.EA_MenuClick(repository, location, menuName, itemName);
        }

        private void DisconnectAddin()
        {
            // The add-in is told before the base disconnects.
            if (this._eaEventSender != null)
            {
                _eaEventSender.EA_Disconnect();
            }

            base.EA_Disconnect();
        }

        [DebuggerHidden]
        private void BaseContextItemChanged(Repository repository, string guid, ObjectType objectType)
        {
            base.EA_OnContextItemChanged(repository, guid, objectType);
        }

        [DebuggerHidden]
        private void BaseNotifyContextItemModified(Repository repository, string guid, ObjectType objectType)
        {
            base.EA_OnNotifyContextItemModified(repository, guid, objectType);
        }

        [DebuggerHidden]
        private void BaseOutputItemClicked(Repository repository, string tabName, string lineText, int id)
        {
            base.EA_OnOutputItemClicked(repository, tabName, lineText, id);
        }

        [DebuggerHidden]
        private void BaseOutputItemDoubleClicked(Repository repository, string tabName, string lineText, int id)
        {
            base.EA_OnOutputItemDoubleClicked(repository, tabName, lineText, id);
        }

        [DebuggerHidden]
        private void BaseFileClose(Repository repository)
        {
            base.EA_FileClose(repository);
        }

        [DebuggerHidden]
        private void BaseFileNew(Repository repository)
        {
            base.EA_FileNew(repository);
        }

        [DebuggerHidden]
        private void BaseFileOpen(Repository repository)
        {
            base.EA_FileOpen(repository);
        }

        [DebuggerHidden]
        private void BasePostCloseDiagram(Repository repository, int diagramId)
        {
            base.EA_OnPostCloseDiagram(repository, diagramId);
        }

        [DebuggerHidden]
        private void BasePostInitialized(Repository repository)
        {
            base.EA_OnPostInitialized(repository);
        }


        [DebuggerHidden]
        private void BasePostOpenDiagram(Repository repository, int diagramId)
        {
            base.EA_OnPostOpenDiagram(repository, diagramId);
        }

        [DebuggerHidden]
        private void BasePreExitInstance(Repository repository)
        {
            base.EA_OnPreExitInstance(repository);
        }

        [DebuggerHidden]
        private object BaseInitializeTechnologies(Repository repository)
        {
            return base.EA_OnInitializeTechnologies(repository);
        }
        #endregion
    }
}
