/*
 * Implements IRepository by sending each call as a message whose target is the member's name and
 * whose value is the single argument. MessageControl on the other side switches on
 * nameof(IRepository.X), so these method names must stay equal to the interface's; a target it
 * does not know gets an empty response. Queries use Request<T> and return the answer; commands
 * such as OpenDiagram or WriteOutput use Notify and return nothing. The argument objects carry the
 * options, so the caller decides per call whether child collections are asked for.
 */
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ItemContainer;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository;
using MelteBex.Components.Messaging.v202601.Contracts;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe
{
    /// <summary>
    /// The add-in's IRepository: every member is one request to the proxy's MessageControl, built
    /// on the address that the add-in receives in RepoConnection.
    /// </summary>
    public class RepositoryRequester : RequesterBase, IRepository
    {
        public RepositoryRequester(IMessageRequester messageRequester) : base(messageRequester)
        {
        }

        public Package GetTreeSelectedPackage(AnswerOptions options) => Request<Package>(options);
        public EAObject GetTreeSelectedObject(AnswerOptions options) => Request<EAObject>(options);
        public EAObject GetContextItem(AnswerOptions options) => Request<EAObject>(options);
        public Diagram GetCurrentDiagram(AnswerOptions options) => Request<Diagram>(options);

        public Element GetElementById(ID id) => Request<Element>(id);
        public Package GetPackageById(ID id) => Request<Package>(id);
        public Diagram GetDiagramById(ID id) => Request<Diagram>(id);
        /// <summary>
        /// MessageControl converts attributes, methods and connectors without options, so
        /// id.Options has no effect on these three answers; the same holds for their GUID lookups
        /// below.
        /// </summary>
        public Attribute GetAttributeById(ID id) => Request<Attribute>(id);
        public Method GetMethodById(ID id) => Request<Method>(id);
        public Connector GetConnectorById(ID id) => Request<Connector>(id);

        public Element GetElementByGuid(Guid guid) => Request<Element>(guid);
        public Package GetPackageByGuid(Guid guid) => Request<Package>(guid);
        public Diagram GetDiagramByGuid(Guid guid) => Request<Diagram>(guid);
        public Attribute GetAttributeByGuid(Guid guid) => Request<Attribute>(guid);
        public Method GetMethodByGuid(Guid guid) => Request<Method>(guid);
        public Connector GetConnectorByGuid(Guid guid) => Request<Connector>(guid);

        /// <summary>
        /// The other side answers both object lookups with AnswerOptions.Default, so child
        /// collections are never included; an ObjType it does not handle comes back as an EAObject
        /// whose ObjCase is None.
        /// </summary>
        public EAObject GetObjForGuid(GuidItem item) => Request<EAObject>(item);
        public EAObject GetObjForId(IdItem item) => Request<EAObject>(item);

        public void OpenDiagram(ID id) => Notify(id);
        public void CloseDiagram(ID id) => Notify(id);
        public void ReloadDiagram(ID id) => Notify(id);
        public void SaveDiagram(ID id) => Notify(id);
        public void ReloadPackage(ID id) => Notify(id);
        public bool AnyUnsavedDiagram() => Request<bool>();
        public void ShowInProjectView(GuidItem item) => Notify(item);

        public void CreateOutputTab(OutputTab tab) => Notify(tab);
        public void EnsureOutputVisible(OutputTab tab) => Notify(tab);
        public void WriteOutput(OutputTab tab) => Notify(tab);
        public void ClearOutput(OutputTab tab) => Notify(tab);

        public bool Update(ObjUpdate update) => Request<bool>(update);
        public bool UpdateProperty(PropertyUpdate update) => Request<bool>(update);
        public GuidItem Add(Add add) => Request<GuidItem>(add);
        public GuidItem AddConnector(AddConnector add) => Request<GuidItem>(add);
    }
}
