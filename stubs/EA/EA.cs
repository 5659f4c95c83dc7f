// Stand-in for Enterprise Architect's COM interop assembly (Interop.EA). EA is a host program
// that cannot run here: this keeps a model in memory, with EA's own names and types, and holds
// only the members that this repository's code calls. Output-tab members print "tab: text" lines
// to standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EA
{
    public enum ObjectType
    {
        otNone = 0,
        otElement = 4,
        otPackage = 5,
        otConnector = 7,
        otDiagram = 8,
        otTaggedValue = 12,
        otAttribute = 23,
        otMethod = 24,
        otParameter = 25,
        otAttributeTag = 34,
        otMethodTag = 36,
        otConnectorTag = 38,
        otParamTag = 56
    }

    /// <summary>The part that every stored item shares: its id, GUID, type and save.</summary>
    public abstract class ModelItem
    {
        internal int Id;
        internal readonly string Guid = "{" + System.Guid.NewGuid().ToString().ToUpperInvariant() + "}";

        protected ModelItem(Repository repository, ObjectType objectType)
        {
            Repository = repository;
            ObjectType = objectType;
        }

        internal Repository Repository { get; }

        public ObjectType ObjectType { get; }

        /// <summary>
        /// Always reports success and stores nothing, since each item already lives in memory from
        /// AddNew on. EA's Update writes the item to the repository and returns false when that
        /// save fails, with the reason given by the item's GetLastError.
        /// </summary>
        public bool Update()
        {
            return true;
        }
    }

    public class Collection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();
        private readonly Repository _repository;
        private readonly Func<string, string, object> _create;

        internal Collection(Repository repository, Func<string, string, object> create)
        {
            _repository = repository;
            _create = create;
        }

        /// <summary>Makes the collection's item type, with a fresh id and GUID, and registers it.</summary>
        public object AddNew(string name, string type)
        {
            // The item can be found by id and GUID straight away, before any Update. Ids count up
            // from 1 separately per item class and are never reused. In the example model the root
            // package gets PackageID 1. The Shop package's own element is registered first, as
            // ElementID 1, and then Shop itself gets PackageID 2. After that, Order gets ElementID
            // 2 and Customer gets ElementID 3.
            var item = _create(name, type);
            _repository.Register(item as ModelItem);
            _items.Add(item);
            return item;
        }

        public void Delete(short index)
        {
            // Only the item itself leaves the registry, so its child elements, attributes, tags
            // and diagrams stay findable by id and GUID. In EA, deleting an element or package
            // also removes what it contains.
            _repository.Unregister(_items[index] as ModelItem);
            _items.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class Repository
    {
        private readonly List<ModelItem> _items = new List<ModelItem>();
        private readonly Dictionary<Type, int> _lastIds = new Dictionary<Type, int>();
        private readonly HashSet<int> _unsavedDiagrams = new HashSet<int>();
        private object _selected;
        private Diagram _currentDiagram;

        public Repository()
        {
            Models = new Collection(this, (name, type) => new Package(this, name, null));
        }

        public Collection Models { get; }

        internal void Register(ModelItem item)
        {
            if (item == null)
                return;
            _lastIds.TryGetValue(item.GetType(), out var last);
            item.Id = _lastIds[item.GetType()] = last + 1;
            _items.Add(item);
        }

        internal void Unregister(ModelItem item)
        {
            _items.Remove(item);
        }

        private T Find<T>(Func<T, bool> match) where T : ModelItem
        {
            return _items.OfType<T>().FirstOrDefault(match);
        }

        /// <summary>
        /// An unknown id gives null in this stub, whereas EA's GetElementByID and GetPackageByID
        /// throw instead.
        /// </summary>
        public Element GetElementByID(int id) => Find<Element>(x => x.Id == id);
        public Package GetPackageByID(int id) => Find<Package>(x => x.Id == id);
        public Diagram GetDiagramByID(int id) => Find<Diagram>(x => x.Id == id);
        public Attribute GetAttributeByID(int id) => Find<Attribute>(x => x.Id == id);
        public Method GetMethodByID(int id) => Find<Method>(x => x.Id == id);
        public Connector GetConnectorByID(int id) => Find<Connector>(x => x.Id == id);

        public Element GetElementByGuid(string guid) => Find<Element>(x => x.Guid == guid);
        public Package GetPackageByGuid(string guid) => Find<Package>(x => x.Guid == guid);
        public object GetDiagramByGuid(string guid) => Find<Diagram>(x => x.Guid == guid);
        public Attribute GetAttributeByGuid(string guid) => Find<Attribute>(x => x.Guid == guid);
        public Method GetMethodByGuid(string guid) => Find<Method>(x => x.Guid == guid);
        public Connector GetConnectorByGuid(string guid) => Find<Connector>(x => x.Guid == guid);

        /// <summary>Selects the item in the project browser.</summary>
        public void ShowInProjectView(object item)
        {
            _selected = item;
        }

        public Package GetTreeSelectedPackage() => _selected as Package;

        public object GetTreeSelectedObject() => _selected;

        public ObjectType GetContextItem(out object item)
        {
            item = _selected;
            return (_selected as ModelItem)?.ObjectType ?? ObjectType.otNone;
        }

        public Diagram GetCurrentDiagram() => _currentDiagram;

        public void OpenDiagram(int diagramID)
        {
            _currentDiagram = GetDiagramByID(diagramID);
        }

        public void CloseDiagram(int diagramID)
        {
            _unsavedDiagrams.Remove(diagramID);
            if (_currentDiagram?.DiagramID == diagramID)
                _currentDiagram = null;
        }

        /// <summary>A diagram counts as unsaved when its contents changed while it was open.</summary>
        internal void DiagramChanged(Diagram diagram)
        {
            if (diagram == _currentDiagram)
                _unsavedDiagrams.Add(diagram.DiagramID);
        }

        public bool AnyUnsavedDiagram() => _unsavedDiagrams.Any();

        public void SaveDiagram(int diagramID) => _unsavedDiagrams.Remove(diagramID);

        /// <summary>Discards the diagram's unsaved changes.</summary>
        public void ReloadDiagram(int diagramID) => _unsavedDiagrams.Remove(diagramID);

        /// <summary>Reloads a package in the model view; the model here is always current.</summary>
        public void RefreshModelView(int packageID)
        {
        }

        public void CreateOutputTab(string name) => Console.WriteLine($"{name}: (tab created)");

        public void EnsureOutputVisible(string name) => Console.WriteLine($"{name}: (tab shown)");

        /// <summary>
        /// The id is only printed in brackets here. In EA it is the value handed back to add-ins
        /// through EA_OnOutputItemDoubleClicked when the user double-clicks that line.
        /// </summary>
        public void WriteOutput(string name, string text, int id) => Console.WriteLine($"{name}: {text} [{id}]");

        public void ClearOutput(string name) => Console.WriteLine($"{name}: (tab cleared)");
    }

    public class Package : ModelItem
    {
        internal Package(Repository repository, string name, Package parent) : base(repository, ObjectType.otPackage)
        {
            Name = name;
            IsModel = parent == null;
            ParentID = parent?.PackageID ?? 0;
            if (parent != null)
            {
                Element = new Element(repository, name, "Package", parent.PackageID, 0);
                repository.Register(Element);
            }
            Packages = new Collection(repository, (n, t) => new Package(repository, n, this));
            Elements = new Collection(repository, (n, t) => new Element(repository, n, t, PackageID, 0));
            Diagrams = new Collection(repository, (n, t) => new Diagram(repository, n, t, PackageID, 0));
        }

        public int PackageID => Id;
        public string PackageGUID => Guid;
        public string Name { get; set; }
        public int ParentID { get; set; }
        public bool IsModel { get; }
        public Element Element { get; }
        /// <summary>
        /// Both dates are fixed when the object is built, and Modified never changes afterwards. EA
        /// takes these values from the repository.
        /// </summary>
        public DateTime Created { get; } = DateTime.Now;
        public DateTime Modified { get; } = DateTime.Now;
        public Collection Packages { get; }
        public Collection Elements { get; }
        public Collection Diagrams { get; }
    }

    public class Element : ModelItem
    {
        internal Element(Repository repository, string name, string type, int packageID, int parentID) : base(repository, ObjectType.otElement)
        {
            Name = name;
            Type = type;
            PackageID = packageID;
            ParentID = parentID;
            Elements = new Collection(repository, (n, t) => new Element(repository, n, t, PackageID, ElementID));
            Attributes = new Collection(repository, (n, t) => new Attribute(repository, n, t, ElementID));
            Methods = new Collection(repository, (n, t) => new Method(repository, n, t, ElementID));
            Connectors = new Collection(repository, (n, t) => new Connector(repository, n, t) { ClientID = ElementID });
            Diagrams = new Collection(repository, (n, t) => new Diagram(repository, n, t, PackageID, ElementID));
            TaggedValues = new Collection(repository, (n, t) => new TaggedValue(repository, n, t, ElementID));
        }

        public int ElementID => Id;
        public string ElementGUID => Guid;
        public string Name { get; set; }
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
        public object CompositeDiagram { get; set; }
        public DateTime Created { get; } = DateTime.Now;
        public DateTime Modified { get; } = DateTime.Now;
        public Collection Elements { get; }
        public Collection Attributes { get; }
        public Collection Methods { get; }
        public Collection Connectors { get; }
        public Collection Diagrams { get; }
        public Collection TaggedValues { get; }
    }

    public class Diagram : ModelItem
    {
        internal Diagram(Repository repository, string name, string type, int packageID, int parentID) : base(repository, ObjectType.otDiagram)
        {
            Name = name;
            Type = type;
            PackageID = packageID;
            ParentID = parentID;
            DiagramObjects = new Collection(repository, (n, t) => Changed(new DiagramObject()));
            DiagramLinks = new Collection(repository, (n, t) => Changed(new DiagramLink()));
        }

        private object Changed(object item)
        {
            Repository.DiagramChanged(this);
            return item;
        }

        public int DiagramID => Id;
        public string DiagramGUID => Guid;
        public string Name { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string MetaType { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public int PackageID { get; set; }
        public int ParentID { get; set; }
        public DateTime CreatedDate { get; } = DateTime.Now;
        public DateTime ModifiedDate { get; } = DateTime.Now;
        public Collection DiagramObjects { get; }
        public Collection DiagramLinks { get; }
    }

    public class DiagramObject
    {
        public int ElementID { get; set; }
    }

    public class DiagramLink
    {
        public int ConnectorID { get; set; }
    }

    public class Attribute : ModelItem
    {
        internal Attribute(Repository repository, string name, string type, int parentID) : base(repository, ObjectType.otAttribute)
        {
            Name = name;
            Type = type;
            ParentID = parentID;
            TaggedValues = new Collection(repository, (n, t) => new AttributeTag(repository, n, t));
        }

        public int AttributeID => Id;
        public string AttributeGUID => Guid;
        public int ParentID { get; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public string Visibility { get; set; }
        public int ClassifierID { get; set; }
        public Collection TaggedValues { get; }
    }

    public class Method : ModelItem
    {
        internal Method(Repository repository, string name, string returnType, int parentID) : base(repository, ObjectType.otMethod)
        {
            Name = name;
            ReturnType = returnType;
            ParentID = parentID;
            Parameters = new Collection(repository, (n, t) => new Parameter(repository, n, t, MethodID));
            TaggedValues = new Collection(repository, (n, t) => new MethodTag(repository, n, t));
        }

        public int MethodID => Id;
        public string MethodGUID => Guid;
        public int ParentID { get; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string ReturnType { get; set; }
        public string Behavior { get; set; }
        public string Code { get; set; }
        public string ClassifierID { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public string Visibility { get; set; }
        public Collection Parameters { get; }
        public Collection TaggedValues { get; }
    }

    public class Parameter : ModelItem
    {
        internal Parameter(Repository repository, string name, string type, int operationID) : base(repository, ObjectType.otParameter)
        {
            Name = name;
            Type = type;
            OperationID = operationID;
            TaggedValues = new Collection(repository, (n, t) => new ParamTag(repository, n, t));
        }

        public string ParameterGUID => Guid;
        public int OperationID { get; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Notes { get; set; }
        public string Type { get; set; }
        public string Default { get; set; }
        public string Kind { get; set; }
        public bool IsConst { get; set; }
        public string ClassifierID { get; set; }
        public string Stereotype { get; set; }
        public string StereotypeEx { get; set; }
        public Collection TaggedValues { get; }
    }

    public class Connector : ModelItem
    {
        internal Connector(Repository repository, string name, string type) : base(repository, ObjectType.otConnector)
        {
            Name = name;
            Type = type;
            TaggedValues = new Collection(repository, (n, t) => new ConnectorTag(repository, n, t));
        }

        public int ConnectorID => Id;
        public string ConnectorGUID => Guid;
        public string Name { get; set; }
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
        public Collection TaggedValues { get; }
    }

    /// <summary>What the tag kinds share: EA's AddNew(name, value) sets both.</summary>
    public abstract class Tag : ModelItem
    {
        protected Tag(Repository repository, ObjectType objectType, string name, string value) : base(repository, objectType)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        /// <summary>
        /// The value is kept whole at any length. EA keeps at most 255 characters in Value and
        /// stores a longer value as &lt;memo&gt;, with the text in Notes.
        /// </summary>
        public string Value { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Always just the name. EA's FQName qualifies a tag that comes from a profile with its
        /// profile and stereotype names.
        /// </summary>
        public string FQName => Name;
    }

    public class TaggedValue : Tag
    {
        internal TaggedValue(Repository repository, string name, string value, int elementID) : base(repository, ObjectType.otTaggedValue, name, value)
        {
            ElementID = elementID;
        }

        public int PropertyID => Id;
        public string PropertyGUID => Guid;
        public int ElementID { get; }
    }

    public class AttributeTag : Tag
    {
        internal AttributeTag(Repository repository, string name, string value) : base(repository, ObjectType.otAttributeTag, name, value)
        {
        }

        public int TagID => Id;
        public string TagGUID => Guid;
    }

    public class MethodTag : Tag
    {
        internal MethodTag(Repository repository, string name, string value) : base(repository, ObjectType.otMethodTag, name, value)
        {
        }

        public int TagID => Id;
        public string TagGUID => Guid;
    }

    public class ConnectorTag : Tag
    {
        internal ConnectorTag(Repository repository, string name, string value) : base(repository, ObjectType.otConnectorTag, name, value)
        {
        }

        public int TagID => Id;
        public string TagGUID => Guid;
    }

    public class ParamTag : Tag
    {
        internal ParamTag(Repository repository, string name, string value) : base(repository, ObjectType.otParamTag, name, value)
        {
        }

        public string Tag => Name;
        public string PropertyGUID => Guid;
    }
}
