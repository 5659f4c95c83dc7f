/*
 * Forwards each EA event to the other process as one message through the shared IMessageRequester.
 * Through RequesterBase, the target of every message is the calling method's name, such as
 * "EA_GetMenuItems", and the value is the method's argument. Methods with a result use Request<T>
 * and return what comes back; the others use Notify and return nothing to the caller.
 * ProxyStateUpdate and RepoConnection carry the proxy's state and its repository address rather
 * than an EA event.
 */
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.Messaging.v202601.Contracts;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe
{
    /// <summary>
    /// Carries EA's events from the proxy to the add-in process, one request per event, and hands
    /// back the add-in's answer.
    /// </summary>
    public class EAEventSender : RequesterBase
    {
        /// <summary>
        /// The process id is stored as given and exposed through AddinProcessId; nothing here
        /// checks its value.
        /// </summary>
        public EAEventSender(IMessageRequester messageRequester, int addinProcessId) : base(messageRequester)
        {
            AddinProcessId = addinProcessId;
        }

        public int AddinProcessId { get; }

        public void ProxyStateUpdate(ProxyState state) => Notify(state);

        public void RepoConnection(ConnectionInfo connectionInfo) => Notify(connectionInfo);

        /// <summary>
        /// Renaming any method here changes the target string it sends, because the name is taken
        /// from the caller by CallerMemberName.
        /// </summary>
        public string EA_Connect() => Request<string>();

        public void EA_Disconnect() => Notify();

        public MenuItems EA_GetMenuItems(MenuInfo menuInfo) => Request<MenuItems>(menuInfo);

        public MenuState EA_GetMenuState(MenuStateInfo menuStateInfo) => Request<MenuState>(menuStateInfo);

        public string EA_GetRibbonCategory() => Request<string>();

        public void EA_MenuClick(MenuInfo menuInfo) => Notify(menuInfo);

        public void EA_OnContextItemChanged(ContextItem item) => Notify(item);

        public bool EA_OnContextItemDoubleClicked(ContextItem item) => Request<bool>(item);

        public void EA_OnNotifyContextItemModified(ContextItem item) => Notify(item);

        public void EA_OnOutputItemClicked(OutputItem item) => Notify(item);

        public void EA_OnOutputItemDoubleClicked(OutputItem item) => Notify(item);

        public void EA_FileClose() => Notify();

        public void EA_FileNew() => Notify();

        public void EA_FileOpen() => Notify();

        public void EA_OnPostCloseDiagram(ID diagramId) => Notify(diagramId);

        public void EA_OnPostOpenDiagram(ID diagramId) => Notify(diagramId);

        public void EA_OnPostInitialized() => Notify();

        public void EA_OnPreExitInstance() => Notify();

        public string EA_OnInitializeTechnologies() => Request<string>();
    }
}
