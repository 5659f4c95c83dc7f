/*
 * Answers the add-in's repository requests inside the proxy process. The constructor creates a
 * MessageResponder on Constants.Pipeline_Repository and hooks its HandleRequest event; each
 * request is routed by Answer on its Target, its value is read as the matching contract type, the
 * EA call is made on the repository the proxy holds at that moment, and the result is converted
 * with ToPipe. Find and ToEAObject serve the requests whose item kind is only known at run time. A
 * target with no case gets an empty response.
 */
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ItemContainer;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository;
using MelteBex.Components.EAAddinFramework.v202601.Proxy.Pipe;
using MelteBex.Components.Messaging.v202601;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy
{
    /// <summary>
    /// Serves EA's repository to the add-in: one request per IRepository member, the target being
    /// the member's name. Each answer reads the proxy's repository at request time.
    /// </summary>
    public class MessageControl
    {
        private readonly EAComBase _proxy;

        public MessageControl(EAComBase proxy)
        {
            _proxy = proxy;
            Messaging = new MessageResponder(Constants.Pipeline_Repository);
            // The repository is read from the proxy on every request rather than captured here, so
            // answers follow any later change made through EAComBase's Keep; before EA hands a
            // repository over, repo is null.
            Messaging.HandleRequest += (sender, e) => e.Response = Answer(e.Request, _proxy.Repository);
        }

        public MessageResponder Messaging { get; }

        private static Message Answer(Message request, EA.Repository repo)
        {
            // The case labels use nameof on IRepository, and RepositoryRequester sends its own
            // member names as targets, so the two stay matched only while those names agree.
            switch (request.Target)
            {
                case nameof(IRepository.GetTreeSelectedPackage):
                    return request.HandleRequestWith<AnswerOptions, Package>(o => repo.GetTreeSelectedPackage().ToPipe(o));
                case nameof(IRepository.GetTreeSelectedObject):
                    return request.HandleRequestWith<AnswerOptions, EAObject>(o => ToEAObject(repo.GetTreeSelectedObject(), o));
                case nameof(IRepository.GetContextItem):
                    return request.HandleRequestWith<AnswerOptions, EAObject>(o =>
                    {
                        // The item comes back through the out parameter, and ToEAObject works out
                        // its kind by type tests.
                        repo.GetContextItem(out var item);
                        return ToEAObject(item, o);
                    });
                case nameof(IRepository.GetCurrentDiagram):
                    return request.HandleRequestWith<AnswerOptions, Diagram>(o => repo.GetCurrentDiagram().ToPipe(o));

                case nameof(IRepository.GetElementById):
                    return request.HandleRequestWith<ID, Element>(id => repo.GetElementByID(id.Id).ToPipe(id.Options));
                case nameof(IRepository.GetPackageById):
                    return request.HandleRequestWith<ID, Package>(id => repo.GetPackageByID(id.Id).ToPipe(id.Options));
                case nameof(IRepository.GetDiagramById):
                    return request.HandleRequestWith<ID, Diagram>(id => repo.GetDiagramByID(id.Id).ToPipe(id.Options));
                case nameof(IRepository.GetAttributeById):
                    // Attributes, methods and connectors are converted without options, so
                    // id.Options has no effect for them; the GUID cases below do the same.
                    return request.HandleRequestWith<ID, Attribute>(id => repo.GetAttributeByID(id.Id).ToPipe());
                case nameof(IRepository.GetMethodById):
                    return request.HandleRequestWith<ID, Method>(id => repo.GetMethodByID(id.Id).ToPipe());
                case nameof(IRepository.GetConnectorById):
                    return request.HandleRequestWith<ID, Connector>(id => repo.GetConnectorByID(id.Id).ToPipe());

                case nameof(IRepository.GetElementByGuid):
                    return request.HandleRequestWith<Guid, Element>(g => repo.GetElementByGuid(g.Value).ToPipe(g.Options));
                case nameof(IRepository.GetPackageByGuid):
                    return request.HandleRequestWith<Guid, Package>(g => repo.GetPackageByGuid(g.Value).ToPipe(g.Options));
                case nameof(IRepository.GetDiagramByGuid):
                    // as turns a result that is not an EA.Diagram into null before ToPipe.
                    return request.HandleRequestWith<Guid, Diagram>(g => (repo.GetDiagramByGuid(g.Value) as EA.Diagram).ToPipe(g.Options));
                case nameof(IRepository.GetAttributeByGuid):
                    return request.HandleRequestWith<Guid, Attribute>(g => repo.GetAttributeByGuid(g.Value).ToPipe());
                case nameof(IRepository.GetMethodByGuid):
                    return request.HandleRequestWith<Guid, Method>(g => repo.GetMethodByGuid(g.Value).ToPipe());
                case nameof(IRepository.GetConnectorByGuid):
                    return request.HandleRequestWith<Guid, Connector>(g => repo.GetConnectorByGuid(g.Value).ToPipe());

                case nameof(IRepository.GetObjForGuid):
                    // Object lookups always answer with AnswerOptions.Default, so no child
                    // collections are included whatever the add-in asked for. Passing 0 as id
                    // keeps Find on the GUID branch as long as the GUID is not null.
                    return request.HandleRequestWith<GuidItem, EAObject>(item => ToEAObject(Find(repo, item.ObjType, item.Guid, 0), AnswerOptions.Default));
                case nameof(IRepository.GetObjForId):
                    // A null GUID sends Find down the id branch.
                    return request.HandleRequestWith<IdItem, EAObject>(item => ToEAObject(Find(repo, item.ObjType, null, item.Id), AnswerOptions.Default));

                case nameof(IRepository.OpenDiagram):
                    return request.HandleRequestWith<ID>(id => repo.OpenDiagram(id.Id));
                case nameof(IRepository.CloseDiagram):
                    return request.HandleRequestWith<ID>(id => repo.CloseDiagram(id.Id));
                case nameof(IRepository.ReloadDiagram):
                    return request.HandleRequestWith<ID>(id => repo.ReloadDiagram(id.Id));
                case nameof(IRepository.SaveDiagram):
                    return request.HandleRequestWith<ID>(id => repo.SaveDiagram(id.Id));
                case nameof(IRepository.ReloadPackage):
                    // ReloadPackage is served by RefreshModelView on the package id.
                    return request.HandleRequestWith<ID>(id => repo.RefreshModelView(id.Id));
                case nameof(IRepository.AnyUnsavedDiagram):
                    return request.HandleRequestWith<bool>(() => repo.AnyUnsavedDiagram());
                case nameof(IRepository.ShowInProjectView):
                    // The item is looked up by GUID first; for an ObjType that Find does not
                    // handle, null is what reaches ShowInProjectView.
                    return request.HandleRequestWith<GuidItem>(item => repo.ShowInProjectView(Find(repo, item.ObjType, item.Guid, 0)));

                case nameof(IRepository.CreateOutputTab):
                    return request.HandleRequestWith<OutputTab>(tab => repo.CreateOutputTab(tab.Name));
                case nameof(IRepository.EnsureOutputVisible):
                    return request.HandleRequestWith<OutputTab>(tab => repo.EnsureOutputVisible(tab.Name));
                case nameof(IRepository.WriteOutput):
                    // WriteOutput is the only output request that uses Text and Id; the others
                    // read only Name.
                    return request.HandleRequestWith<OutputTab>(tab => repo.WriteOutput(tab.Name, tab.Text, tab.Id));
                case nameof(IRepository.ClearOutput):
                    return request.HandleRequestWith<OutputTab>(tab => repo.ClearOutput(tab.Name));

                case nameof(IRepository.Update):
                    // Writing is delegated to Update and Add called on the request objects with
                    // the live repository; the bool or GuidItem they return is the answer.
                    return request.HandleRequestWith<ObjUpdate, bool>(update => update.Update(repo));
                case nameof(IRepository.UpdateProperty):
                    return request.HandleRequestWith<PropertyUpdate, bool>(update => update.Update(repo));
                case nameof(IRepository.Add):
                    return request.HandleRequestWith<Add, GuidItem>(add => add.Add(repo));
                case nameof(IRepository.AddConnector):
                    return request.HandleRequestWith<AddConnector, GuidItem>(add => add.Add(repo));

                default:
                    // A target that no case matches, for example from a requester whose member
                    // names differ, still gets an answer, only an empty one.
                    return request.RespondEmpty();
            }
        }

        /// <summary>The item of this type, by GUID, or by id when no GUID is given.</summary>
        private static object Find(EA.Repository repo, ObjectType objectType, string guid, int id)
        {
            // Only the six item kinds are handled; Taggedvalue, Parameter, the tag kinds and None
            // all give null. A non-null GUID wins over the id, and an empty string counts as a
            // GUID, not as absent.
            switch (objectType)
            {
                case ObjectType.Element: return guid != null ? repo.GetElementByGuid(guid) : repo.GetElementByID(id);
                case ObjectType.Package: return guid != null ? repo.GetPackageByGuid(guid) : repo.GetPackageByID(id);
                case ObjectType.Diagram: return guid != null ? repo.GetDiagramByGuid(guid) : repo.GetDiagramByID(id);
                case ObjectType.Attribute: return guid != null ? repo.GetAttributeByGuid(guid) : repo.GetAttributeByID(id);
                case ObjectType.Method: return guid != null ? repo.GetMethodByGuid(guid) : repo.GetMethodByID(id);
                case ObjectType.Connector: return guid != null ? repo.GetConnectorByGuid(guid) : repo.GetConnectorByID(id);
                default: return null;
            }
        }

        private static EAObject ToEAObject(object item, AnswerOptions options)
        {
            // Null or any other object falls to the default and yields an EAObject whose ObjCase
            // is None; only elements, packages and diagrams pass the options on.
            switch (item)
            {
                case EA.Element x: return new EAObject { Element = x.ToPipe(options) };
                case EA.Package x: return new EAObject { Package = x.ToPipe(options) };
                case EA.Diagram x: return new EAObject { Diagram = x.ToPipe(options) };
                case EA.Attribute x: return new EAObject { Attribute = x.ToPipe() };
                case EA.Method x: return new EAObject { Method = x.ToPipe() };
                case EA.Connector x: return new EAObject { Connector = x.ToPipe() };
                default: return new EAObject();
            }
        }
    }
}
