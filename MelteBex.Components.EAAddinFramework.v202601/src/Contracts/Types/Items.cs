/*
 * Defines the data that crosses between proxy and add-in: EA items as property bags, the
 * references that name them (GuidItem, IdItem, ID) and the requests that read or change them.
 * IdentifiableObj gives every item an id, GUID, name and type, TaggedObj adds tagged values, and
 * EAObject wraps one of six item kinds for answers whose kind is not known in advance.
 * AnswerOptions and ItemOptions travel inside lookups and updates to steer how much the other side
 * reads or writes. Apart from Pair and CollectionMapper, the types are mutable property bags with
 * small helpers at most.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types
{
    /// <summary>An item that can name itself by GUID and type.</summary>
    public interface IIdentifiableObj
    {
        GuidItem ToGuidItem();
    }

    /// <summary>What every item that travels to the add-in carries: its id, GUID, name and type.</summary>
    public abstract class IdentifiableObj : IIdentifiableObj
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public ObjectType ObjType { get; set; }

        /// <summary>
        /// Copies only Guid and ObjType; Id and Name are left out, so the result names the item but
        /// carries nothing for an id lookup.
        /// </summary>
        public GuidItem ToGuidItem()
        {
            return new GuidItem { Guid = Guid, ObjType = ObjType };
        }
    }

    /// <summary>An item that carries tagged values.</summary>
    public abstract class TaggedObj : IdentifiableObj
    {
        /// <summary>
        /// Starts as an empty list, so AddTaggedValues and readers need no null check unless a
        /// caller replaces it with null.
        /// </summary>
        public List<TaggedValue> TaggedValues { get; set; } = new List<TaggedValue>();

        /// <summary>
        /// Appends to the existing list without removing duplicates; passing null makes
        /// List.AddRange throw ArgumentNullException.
        /// </summary>
        public void AddTaggedValues(IEnumerable<TaggedValue> tags)
        {
            TaggedValues.AddRange(tags);
        }
    }

    /// <summary>
    /// TaggedValue derives from IdentifiableObj, not TaggedObj, so a tagged value carries no tagged
    /// values of its own.
    /// </summary>
    public class TaggedValue : IdentifiableObj
    {
        public string FQName { get; set; }
        public string Notes { get; set; }
        public string Value { get; set; }
    }

    public class Attribute : TaggedObj
    {
        public int ParentID { get; set; }
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public string Visibility { get; set; }
        public int ClassifierID { get; set; }
    }

    public class Element : TaggedObj
    {
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string MetaType { get; set; }
        public string Status { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public int Subtype { get; set; }
        public int ClassifierID { get; set; }
        public int PackageID { get; set; }
        public int ParentID { get; set; }
        public bool Locked { get; set; }
        public bool IsComposite { get; set; }
        public string CompositeDiagram { get; set; }
        public string UTCCreated { get; set; }
        public string UTCModified { get; set; }
        /// <summary>
        /// These child lists, unlike TaggedValues, have no initializer, so they stay null until
        /// whoever builds the Element sets them.
        /// </summary>
        public List<GuidItem> Elements { get; set; }
        public List<GuidItem> Attributes { get; set; }
        public List<GuidItem> Connectors { get; set; }
        public List<GuidItem> Diagrams { get; set; }
        public List<GuidItem> Methods { get; set; }
    }

    public class Diagram : IdentifiableObj
    {
        public string Notes { get; set; }
        public string Type { get; set; }
        public string MetaType { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public int PackageID { get; set; }
        public int ParentID { get; set; }
        public string UTCCreatedDate { get; set; }
        public string UTCModifiedDate { get; set; }
        /// <summary>
        /// Unlike Element's children, these are plain int ids, not GuidItems.
        /// </summary>
        public List<int> DiagramLinks { get; set; }
        public List<int> DiagramObjects { get; set; }
    }

    public class Method : TaggedObj
    {
        public int ParentID { get; set; }
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string ReturnType { get; set; }
        public string Behavior { get; set; }
        public string Code { get; set; }
        public string ClassifierID { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public string Visibility { get; set; }
        /// <summary>
        /// Starts empty like TaggedValues, unlike Element's child lists.
        /// </summary>
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    public class Parameter : TaggedObj
    {
        public int OperationID { get; set; }
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
        public string Kind { get; set; }
        public bool IsConst { get; set; }
        public string ClassifierID { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
    }

    public class Connector : TaggedObj
    {
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string Subtype { get; set; }
        public string MetaType { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public int ClientID { get; set; }
        public int SupplierID { get; set; }
        public int DiagramID { get; set; }
        public int SequenceNo { get; set; }
    }

    /// <summary>An item named by GUID and type; empty when it names nothing.</summary>
    public class GuidItem
    {
        public string Guid { get; set; }
        public ObjectType ObjType { get; set; }
        /// <summary>
        /// True for both null and an empty string; a GUID made only of spaces counts as not empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Guid);
    }

    /// <summary>An item named by id and type.</summary>
    public class IdItem
    {
        public int Id { get; set; }
        public ObjectType ObjType { get; set; }
    }

    /// <summary>A lookup by id, with the options of the answer.</summary>
    public class ID
    {
        /// <summary>
        /// Leaves Options null; the other two constructors always set it, the int one to a fresh
        /// default.
        /// </summary>
        public ID()
        {
        }

        public ID(int id) : this(id, AnswerOptions.Default)
        {
        }

        public ID(int id, AnswerOptions options)
        {
            Id = id;
            Options = options;
        }

        public int Id { get; set; }
        public AnswerOptions Options { get; set; }
    }

    /// <summary>Whether an answer lists the item's children (as GUID items).</summary>
    public class AnswerOptions
    {
        public bool IncludeCollections { get; set; }

        /// <summary>
        /// Returns a new instance on every read, so changing one default's IncludeCollections never
        /// affects another; the default has IncludeCollections false.
        /// </summary>
        public static AnswerOptions Default => new AnswerOptions();

        /// <summary>
        /// WithCollection(true) is the way to ask for child lists; like Default, it builds a new
        /// instance each call.
        /// </summary>
        public static AnswerOptions WithCollection(bool includeCollections)
        {
            return new AnswerOptions { IncludeCollections = includeCollections };
        }
    }

    /// <summary>How an update treats sub items: add the new ones, remove the missing ones.</summary>
    public class ItemOptions
    {
        public bool AddNew { get; set; }
        public bool RemoveMissing { get; set; }
    }

    /// <summary>One of the six item kinds; ObjCase tells which is set, None when empty.</summary>
    public class EAObject
    {
        /// <summary>
        /// None comes first, so it is the enum's default value of zero.
        /// </summary>
        public enum ObjOneofCase
        {
            None,
            Attribute,
            Element,
            Diagram,
            Package,
            Method,
            Connector
        }

        public Attribute Attribute { get; set; }
        public Element Element { get; set; }
        public Diagram Diagram { get; set; }
        public Repository.Package Package { get; set; }
        public Method Method { get; set; }
        public Connector Connector { get; set; }

        /// <summary>
        /// Checks the properties in a fixed order and reports the first one set, so if several are
        /// set the earlier one wins: with Element and Package both filled, ObjCase is Element. None
        /// means every property is null.
        /// </summary>
        public ObjOneofCase ObjCase =>
            Attribute != null ? ObjOneofCase.Attribute :
            Element != null ? ObjOneofCase.Element :
            Diagram != null ? ObjOneofCase.Diagram :
            Package != null ? ObjOneofCase.Package :
            Method != null ? ObjOneofCase.Method :
            Connector != null ? ObjOneofCase.Connector :
            ObjOneofCase.None;
    }

    /// <summary>An item to write into EA, with the options for its sub items.</summary>
    public class ObjUpdate
    {
        public EAObject Object { get; set; }
        public ItemOptions SubItemOptions { get; set; }
    }

    /// <summary>One string property of the item with this GUID, set to Value.</summary>
    public class PropertyUpdate
    {
        public ObjectType ParentObjType { get; set; }
        public string Guid { get; set; }
        public string Property { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A new child of type NewObjType under the item ParentGuid.</summary>
    public class Add
    {
        public ObjectType ParentObjType { get; set; }
        public string ParentGuid { get; set; }
        public ObjectType NewObjType { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    /// <summary>A new connector from one element to another.</summary>
    public class AddConnector
    {
        public string FromGuid { get; set; }
        public string ToGuid { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Pairs two values fixed at construction; both properties are get-only.
    /// </summary>
    public class Pair<T, U>
    {
        public Pair(T left, U right)
        {
            Left = left;
            Right = right;
        }

        public T Left { get; }
        public U Right { get; }
    }

    public static class CollectionMapper
    {
        /// <summary>
        /// Maps each item through the two selectors into a GuidItem and builds the list at once
        /// with ToList, so the selectors run immediately, once per item. For three inputs it
        /// returns three GuidItems in input order; a null items sequence makes Select throw
        /// ArgumentNullException.
        /// </summary>
        public static List<GuidItem> ToGuidItems<T>(IEnumerable<T> items, Func<T, string> guid, Func<T, ObjectType> objType)
        {
            return items.Select(x => new GuidItem { Guid = guid(x), ObjType = objType(x) }).ToList();
        }
    }
}
