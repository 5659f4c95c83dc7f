/*
 * Exercises the pipe converters directly on a TestModel, with no pipe or process involved: ToPipe
 * turns EA items into pipe objects, Update and PropertyUpdate write pipe objects back, and Add and
 * AddConnector create new items and answer their identity. AnswerOptions decides whether child
 * collections are filled, and ItemOptions decides how tagged values are synced on update.
 */
using System.Collections.Generic;
using System.Linq;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Proxy.Pipe;
using Xunit;

namespace Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test edits its own fresh model.
        /// </summary>
        private readonly TestModel _m = new TestModel();

        [Fact]
        public void PackageListsItsChildrenOnlyWithCollections()
        {
            // Default options leave child collections null, while the package's own element is
            // still converted.
            var plain = _m.Package.ToPipe(AnswerOptions.Default);
            Assert.Equal(_m.Package.PackageGUID, plain.Guid);
            Assert.Equal(ObjectType.Package, plain.ObjType);
            Assert.Equal(_m.Package.Element.ElementGUID, plain.Element.Guid);
            Assert.Null(plain.Elements);

            var full = _m.Package.ToPipe(AnswerOptions.WithCollection(true));
            Assert.Equal(new[] { _m.A.ElementGUID, _m.B.ElementGUID }, full.Elements.Select(x => x.Guid));
            // Pipe packages are matched back by Guid to check that the one sub package is Sub.
            Assert.Equal("Sub", _m.Repository.GetPackageByGuid(full.Packages.Single().Guid).Name);
            Assert.Equal(_m.Diagram.DiagramGUID, full.Diagrams.Single().Guid);
        }

        [Fact]
        public void ElementCarriesTagsAttributesMethodsParametersAndConnectors()
        {
            var element = _m.A.ToPipe(AnswerOptions.WithCollection(true));
            var tag = element.TaggedValues.Single();
            Assert.Equal(("Tag", "1", _m.Tag.PropertyGUID, _m.Tag.PropertyID), (tag.Name, tag.Value, tag.Guid, tag.Id));
            Assert.Equal(_m.Attribute.AttributeGUID, element.Attributes.Single().Guid);
            Assert.Equal(ObjectType.Method, element.Methods.Single().ObjType);
            Assert.Equal(_m.Connector.ConnectorGUID, element.Connectors.Single().Guid);

            var method = _m.Method.ToPipe();
            Assert.Equal(("count", "int"), (method.Parameters.Single().Name, method.Parameters.Single().Type));

            var connector = _m.Connector.ToPipe();
            // ClientID is A and SupplierID is B because TestModel adds the connector to A and then
            // sets its supplier to B.
            Assert.Equal((_m.A.ElementID, _m.B.ElementID, ObjectType.Connector), (connector.ClientID, connector.SupplierID, connector.ObjType));
        }

        [Fact]
        public void ElementUpdateWritesFieldsAndSyncsTags()
        {
            // A now holds Tag, Second, Third and Fourth, four tags in all.
            _m.A.TaggedValues.AddNew("Second", "2");
            _m.A.TaggedValues.AddNew("Third", "3");
            _m.A.TaggedValues.AddNew("Fourth", "4");
            var element = _m.A.ToPipe(AnswerOptions.Default);
            var update = new ObjUpdate { Object = new EAObject { Element = element }, SubItemOptions = new ItemOptions { AddNew = true, RemoveMissing = true } };

            // Writing back an unchanged snapshot reports false: nothing was changed.
            Assert.False(update.Update(_m.Repository));

            element.Name = "A2";
            // With AddNew and RemoveMissing: Tag is matched by Guid and renamed, Third has no Guid
            // and is matched by name to get a new value, New is added, and Second and Fourth are
            // dropped, leaving Renamed=1, Third=three, New=n.
            element.TaggedValues = new List<TaggedValue>
            {
                new TaggedValue { Guid = _m.Tag.PropertyGUID, Name = "Renamed", Value = "1" },
                new TaggedValue { Name = "Third", Value = "three" },
                new TaggedValue { Name = "New", Value = "n" },
            };
            Assert.True(update.Update(_m.Repository));

            Assert.Equal("A2", _m.A.Name);
            Assert.Equal(new[] { "Renamed=1", "Third=three", "New=n" }, _m.A.TaggedValues.OfType<EA.TaggedValue>().Select(t => t.Name + "=" + t.Value));
            // The renamed tag keeps its PropertyGUID, so a Guid match edits the tag in place
            // rather than replacing it.
            Assert.Equal(_m.Tag.PropertyGUID, _m.A.TaggedValues.OfType<EA.TaggedValue>().First().PropertyGUID);
        }

        [Fact]
        public void PropertyUpdateSetsOnlyKnownStringProperties()
        {
            var update = new PropertyUpdate { ParentObjType = ObjectType.Element, Guid = _m.A.ElementGUID, Property = "Notes", Value = "noted" };
            Assert.True(update.Update(_m.Repository));
            Assert.Equal("noted", _m.A.Notes);

            // A property name the update does not know reports false instead of throwing.
            update.Property = "Unknown";
            Assert.False(update.Update(_m.Repository));
        }

        [Fact]
        public void AddAnswersTheNewItem()
        {
            var element = new Add { ParentObjType = ObjectType.Package, ParentGuid = _m.Package.PackageGUID, NewObjType = ObjectType.Element, Name = "C", Type = "Class" }.Add(_m.Repository);
            Assert.Equal(ObjectType.Element, element.ObjType);
            Assert.Equal("C", _m.Repository.GetElementByGuid(element.Guid).Name);

            var tag = AddTag(ObjectType.Element, _m.B.ElementGUID);
            Assert.Equal("T=v", _m.B.TaggedValues.OfType<EA.TaggedValue>().Where(t => t.PropertyGUID == tag.Guid).Select(t => t.Name + "=" + t.Value).Single());

            var methodTag = AddTag(ObjectType.Method, _m.Method.MethodGUID);
            // Tags on methods, attributes and connectors answer their own tag object types, and
            // the answered Guid is the newest tag's TagGUID.
            Assert.Equal((ObjectType.Methodtag, methodTag.Guid), (methodTag.ObjType, _m.Method.TaggedValues.OfType<EA.MethodTag>().Last().TagGUID));
            var attributeTag = AddTag(ObjectType.Attribute, _m.Attribute.AttributeGUID);
            Assert.Equal((ObjectType.Attributetag, attributeTag.Guid), (attributeTag.ObjType, _m.Attribute.TaggedValues.OfType<EA.AttributeTag>().Last().TagGUID));
            var connectorTag = AddTag(ObjectType.Connector, _m.Connector.ConnectorGUID);
            Assert.Equal((ObjectType.Connectortag, connectorTag.Guid), (connectorTag.ObjType, _m.Connector.TaggedValues.OfType<EA.ConnectorTag>().Last().TagGUID));

            // The From element becomes ClientID and the To element SupplierID, so B to A gives B
            // as client.
            var connector = new AddConnector { FromGuid = _m.B.ElementGUID, ToGuid = _m.A.ElementGUID, Name = "back", Type = "Association" }.Add(_m.Repository);
            var found = _m.Repository.GetConnectorByGuid(connector.Guid);
            Assert.Equal((_m.B.ElementID, _m.A.ElementID, "back"), (found.ClientID, found.SupplierID, found.Name));

            // A parent Guid that resolves to nothing answers an empty item instead of throwing.
            Assert.True(new Add { ParentObjType = ObjectType.Element, ParentGuid = "{missing}", NewObjType = ObjectType.Attribute }.Add(_m.Repository).IsEmpty);
        }

        /// <summary>
        /// Type carries the tag's value, as the T=v check shows.
        /// </summary>
        private GuidItem AddTag(ObjectType parentType, string parentGuid)
        {
            return new Add { ParentObjType = parentType, ParentGuid = parentGuid, NewObjType = ObjectType.Taggedvalue, Name = "T", Type = "v" }.Add(_m.Repository);
        }
    }
}
