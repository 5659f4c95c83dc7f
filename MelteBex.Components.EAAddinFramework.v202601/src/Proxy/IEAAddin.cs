/*
 * Declares the events EA calls on an add-in as a dispatch-only COM interface, so callers reach
 * each member by its name rather than by a vtable slot; the EA_ names must therefore stay exactly
 * as they are. Every event except EA_Disconnect passes the current repository.
 */
using System.Runtime.InteropServices;
using EA;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy
{
    /// <summary>
    /// The EA_* events through which EA calls an add-in. An add-in class that hides its class
    /// interface (ClassInterfaceType.None) is reached through this one.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B7B3C0E-2B5D-4C53-9E1A-7E4C1F0A9D21")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEAAddin
    {
        string EA_Connect(Repository repository);
        void EA_Disconnect();
        /// <summary>
        /// Returns object so an implementation can answer with either a single string or an array
        /// of strings.
        /// </summary>
        object EA_GetMenuItems(Repository repository, string location, string menuName);
        /// <summary>
        /// The ref flags arrive with the current state, and whatever the add-in leaves in them goes
        /// back to the caller.
        /// </summary>
        void EA_GetMenuState(Repository repository, string location, string menuName, string itemName, ref bool isEnabled, ref bool isChecked);
        string EA_GetRibbonCategory(Repository repository);
        void EA_MenuClick(Repository repository, string location, string menuName, string itemName);
        void EA_OnContextItemChanged(Repository repository, string guid, ObjectType objectType);
        bool EA_OnContextItemDoubleClicked(Repository repository, string guid, ObjectType objectType);
        void EA_OnNotifyContextItemModified(Repository repository, string guid, ObjectType objectType);
        void EA_OnOutputItemClicked(Repository repository, string tabName, string lineText, int id);
        void EA_OnOutputItemDoubleClicked(Repository repository, string tabName, string lineText, int id);
        void EA_FileClose(Repository repository);
        void EA_FileNew(Repository repository);
        void EA_FileOpen(Repository repository);
        void EA_OnPostCloseDiagram(Repository repository, int diagramId);
        void EA_OnPostOpenDiagram(Repository repository, int diagramId);
        void EA_OnPostInitialized(Repository repository);
        void EA_OnPreExitInstance(Repository repository);
        object EA_OnInitializeTechnologies(Repository repository);
    }
}
