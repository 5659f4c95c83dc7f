/*
 * Implements every IEAAddin event with a neutral answer, so a subclass overrides only the events
 * it handles. Each event that receives a repository passes it to Keep first, which records it in
 * Repository and raises RepositoryUpdated only when it is non-null and a different reference from
 * the one held. EA_Disconnect receives no repository and leaves the held one in place. Keep is
 * private, so an override that skips the base call no longer updates Repository for that event.
 */
using System;
using EA;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy
{
    /// <summary>
    /// The base of an EA add-in: every EA event with a neutral answer (no menu, not handled, no
    /// message). It keeps the repository that EA hands to the events and raises RepositoryUpdated
    /// when it changes.
    /// </summary>
    public abstract class EAComBase : IEAAddin
    {
        /// <summary>
        /// Initialized with an empty delegate, so raising it never needs a null check, even with no
        /// subscribers.
        /// </summary>
        public event EventHandler RepositoryUpdated = delegate { };

        /// <summary>The repository that EA handed over last.</summary>
        public Repository Repository { get; private set; }

        private void Keep(Repository repository)
        {
            // A null repository is ignored and the same reference twice is no change, so handlers
            // run once per actual switch of repository.
            if (repository == null || repository == Repository)
                return;

            Repository = repository;
            RepositoryUpdated(this, EventArgs.Empty);
        }

        public virtual string EA_Connect(Repository repository)
        {
            Keep(repository);
            return string.Empty;
        }

        public virtual void EA_Disconnect()
        {
        }

        /// <summary>
        /// Returns null, so no menu is offered until a subclass overrides this.
        /// </summary>
        public virtual object EA_GetMenuItems(Repository repository, string location, string menuName)
        {
            Keep(repository);
            return null;
        }

        /// <summary>
        /// isEnabled and isChecked are left exactly as EA passed them.
        /// </summary>
        public virtual void EA_GetMenuState(Repository repository, string location, string menuName, string itemName, ref bool isEnabled, ref bool isChecked)
        {
            Keep(repository);
        }

        public virtual string EA_GetRibbonCategory(Repository repository)
        {
            Keep(repository);
            return null;
        }

        public virtual void EA_MenuClick(Repository repository, string location, string menuName, string itemName) => Keep(repository);

        public virtual void EA_OnContextItemChanged(Repository repository, string guid, ObjectType objectType) => Keep(repository);

        /// <summary>
        /// False reports the double-click as not handled.
        /// </summary>
        public virtual bool EA_OnContextItemDoubleClicked(Repository repository, string guid, ObjectType objectType)
        {
            Keep(repository);
            return false;
        }

        public virtual void EA_OnNotifyContextItemModified(Repository repository, string guid, ObjectType objectType) => Keep(repository);

        public virtual void EA_OnOutputItemClicked(Repository repository, string tabName, string lineText, int id) => Keep(repository);

        public virtual void EA_OnOutputItemDoubleClicked(Repository repository, string tabName, string lineText, int id) => Keep(repository);

        public virtual void EA_FileClose(Repository repository) => Keep(repository);

        public virtual void EA_FileNew(Repository repository) => Keep(repository);

        public virtual void EA_FileOpen(Repository repository) => Keep(repository);

        public virtual void EA_OnPostCloseDiagram(Repository repository, int diagramId) => Keep(repository);

        public virtual void EA_OnPostOpenDiagram(Repository repository, int diagramId) => Keep(repository);

        public virtual void EA_OnPostInitialized(Repository repository) => Keep(repository);

        public virtual void EA_OnPreExitInstance(Repository repository) => Keep(repository);

        public virtual object EA_OnInitializeTechnologies(Repository repository)
        {
            Keep(repository);
            return null;
        }
    }
}
