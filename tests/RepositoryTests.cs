/*
 * Runs the IRepository client over a real named pipe: RepositoryRequester sends each call through
 * a MessageRequester to the MessageControl built on an EAComBase host, which answers from a
 * TestModel. The constructor connects the host to the model repository before MessageControl is
 * made, and Dispose stops serving after each test. Tests cover lookups with and without
 * collections, unknown items, selection and diagram state, output tabs, updates and adds, and a
 * property that is not a string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository;
using MelteBex.Components.EAAddinFramework.v202601.Proxy;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe;
using Xunit;

namespace Tests
{
    /// <summary>RepositoryExtensions through the add-in's client, over a real pipe, to MessageControl.</summary>
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// A plain EAComBase; the tests use only its base behaviour.
        /// </summary>
        private class Host : EAComBase
        {
        }

        private readonly TestModel _m = new TestModel();
        private readonly MessageControl _control;
        private readonly IRepository _client;

        public RepositoryTests()
        {
            var host = new Host();
            host.EA_Connect(_m.Repository);
            _control = new MessageControl(host);
            // The 5 s timeout bounds each client call.
            _client = new RepositoryRequester(new MessageRequester(_control.Messaging.Address, TimeSpan.FromSeconds(5)));
        }

        /// <summary>
        /// Disposing the messaging stops serving the pipe after each test.
        /// </summary>
        public void Dispose() => _control.Messaging.Dispose();

        [Fact]
        public void LookupsAnswerTheItems()
        {
            var a = _client.GetElementById(_m.A.ElementID);
            Assert.Equal(("A", _m.A.ElementGUID), (a.Name, a.Guid));
            // Without the collections flag Attributes stays null; with it, B's empty list comes
            // back with Count 0, not null.
            Assert.Null(a.Attributes);
            var b = _client.GetElementByGuid(_m.B.ElementGUID, true);
            Assert.Equal(("B", 0), (b.Name, b.Attributes.Count));
            Assert.Equal(2, _client.GetPackageByGuid(_m.Package.PackageGUID, true).Elements.Count);

            var diagram = _client.GetDiagramById(_m.Diagram.DiagramID, true);
            // Diagram objects answer element IDs and links answer connector IDs, in the order
            // TestModel added them.
            Assert.Equal(new[] { _m.A.ElementID, _m.B.ElementID }, diagram.DiagramObjects);
            Assert.Equal(new[] { _m.Connector.ConnectorID }, diagram.DiagramLinks);

            Assert.Equal("size", _client.GetAttributeByGuid(_m.Attribute.AttributeGUID).Name);
            Assert.Equal("count", _client.GetMethodById(_m.Method.MethodID).Parameters.Single().Name);
            Assert.Equal(_m.B.ElementID, _client.GetConnectorByGuid(_m.Connector.ConnectorGUID).SupplierID);
        }

        [Fact]
        public void UnknownGuidAnswersAnEmptyItem()
        {
            // An unknown Guid answers a non-null element with a null Guid, and GetObjFor answers
            // an object with no case set.
            var element = _client.GetElementByGuid("{unknown}");
            Assert.NotNull(element);
            Assert.Null(element.Guid);
            Assert.Equal(EAObject.ObjOneofCase.None, _client.GetObjFor(new GuidItem { Guid = "{unknown}", ObjType = ObjectType.Element }).ObjCase);
        }

        [Fact]
        public void SelectionContextAndDiagramsFollowTheModel()
        {
            _client.ShowInProjectView(_client.GetPackageByGuid(_m.Package.PackageGUID));
            Assert.Equal(_m.Package.PackageGUID, _client.GetTreeSelectedPackage().Guid);

            // Showing an element instead of a package clears the selected package but makes A the
            // selected object and context item.
            _client.ShowInProjectView(new GuidItem { Guid = _m.A.ElementGUID, ObjType = ObjectType.Element });
            Assert.Null(_client.GetTreeSelectedPackage().Guid);
            Assert.Equal(_m.A.ElementGUID, _client.GetTreeSelectedObject().Element.Guid);
            Assert.Equal(_m.A.ElementGUID, _client.GetContextItem().Element.Guid);

            _client.OpenDiagram(_m.Diagram.DiagramID);
            Assert.Equal(_m.Diagram.DiagramGUID, _client.GetCurrentDiagram().Guid);
            // Adding a diagram object marks the diagram unsaved until SaveDiagram.
            _m.Diagram.DiagramObjects.AddNew("", "");
            Assert.True(_client.AnyUnsavedDiagram());
            _client.SaveDiagram(_m.Diagram.DiagramID);
            Assert.False(_client.AnyUnsavedDiagram());
            _client.CloseDiagram(_m.Diagram.DiagramID);
            // After closing, the current diagram comes back as an empty item.
            Assert.Null(_client.GetCurrentDiagram().Guid);

            Assert.Equal("size", _client.GetObjFor(new GuidItem { Guid = _m.Attribute.AttributeGUID, ObjType = ObjectType.Attribute }).Attribute.Name);
            // Items can be fetched by Guid or by numeric ID; the answer's case tells which kind
            // came back.
            var connector = _client.GetObjFor(new IdItem { Id = _m.Connector.ConnectorID, ObjType = ObjectType.Connector });
            Assert.Equal((EAObject.ObjOneofCase.Connector, "uses"), (connector.ObjCase, connector.Connector.Name));
        }

        [Fact]
        public void OutputReachesEAsTab()
        {
            var lines = TestModel.Output(() =>
            {
                _client.EnsureOutputVisible("Tab");
                _client.WriteOutput("Tab", "text", 5);
                _client.ClearOutput("Tab");
            });
            // Each step reaches EA's tab in order: shown, the text with its ID 5, then cleared.
            Assert.Equal(new[] { "Tab: (tab shown)", "Tab: text [5]", "Tab: (tab cleared)" }, lines);
        }

        [Fact]
        public void UpdatesAndAddsChangeTheModel()
        {
            var element = _client.GetElementByGuid(_m.A.ElementGUID);
            element.Name = "A2";
            element.TaggedValues.Add(new TaggedValue { Name = "Added", Value = "x" });
            // Only AddNew is set, and that is enough for the added tag to be written along with
            // the new name.
            Assert.True(_client.Update(new ObjUpdate { Object = new EAObject { Element = element }, SubItemOptions = new ItemOptions { AddNew = true } }));
            Assert.Equal("A2", _m.A.Name);
            Assert.Contains(_m.A.TaggedValues.OfType<EA.TaggedValue>(), t => t.Name == "Added" && t.Value == "x");

            var added = _client.Add(new Add { ParentObjType = ObjectType.Element, ParentGuid = _m.A.ElementGUID, NewObjType = ObjectType.Attribute, Name = "weight", Type = "double" });
            // The Guid the add answers can be looked up straight away.
            Assert.Equal("weight", _client.GetAttributeByGuid(added.Guid).Name);

            // From B to A, so A comes back as supplier.
            var connector = _client.AddConnector(new AddConnector { FromGuid = _m.B.ElementGUID, ToGuid = _m.A.ElementGUID, Name = "back" });
            Assert.Equal(_m.A.ElementID, _client.GetConnectorByGuid(connector.Guid).SupplierID);

            Assert.True(_client.UpdateProperty(new PropertyUpdate { ParentObjType = ObjectType.Element, Guid = _m.A.ElementGUID, Property = "Alias", Value = "a" }));
            Assert.Equal("a", _m.A.Alias);
        }

        [Fact]
        public async Task NonStringPropertyUpdateAnswersWithoutChange()
        {
            // Locked is not a string property; Task.Run and the 5 s race make a hang fail the test
            // instead of blocking it.
            var answer = Task.Run(() => _client.UpdateProperty(new PropertyUpdate { ParentObjType = ObjectType.Element, Guid = _m.A.ElementGUID, Property = "Locked", Value = "yes" }), TestContext.Current.CancellationToken);
            Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(5), TestContext.Current.CancellationToken)));
            // The call answers false and the element stays unlocked.
            Assert.False(await answer);
            Assert.False(_m.A.Locked);
        }
    }
}
