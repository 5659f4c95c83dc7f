/*
 * Applies pipe requests to an EA repository and turns EA objects back into pipe contract types. An
 * ObjUpdate is dispatched by its object kind to a typed Update, which finds the EA object by GUID
 * and asks NeedsUpdate whether anything differs. NeedsUpdate also syncs tagged values and
 * parameters as a side effect, through the generic collection Update, before it compares fields.
 * Only if it reports a change are the scalar fields copied and the EA object saved. Add requests
 * pick a parent by type, then a child collection by the new object's type, and save the parent
 * after a child is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository;
using Attribute = MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Attribute;
using Repository = MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.Repository;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy.Pipe
{
	public static partial class ConverterExtensions
	{
		#region Update
		/// <summary>
		/// Routes a whole-object update to the typed Update for whichever object the oneof carries,
		/// passing the sub-item options along. If the oneof is unset, is a kind not listed here, or
		/// either argument is null, the method returns false.
		/// </summary>
		public static bool Update(this ObjUpdate updObj, EA.Repository repo)
		{
			if (updObj != null && repo != null)
			{
				switch (updObj.Object.ObjCase)
				{
					case EAObject.ObjOneofCase.Attribute:
						return updObj.Object.Attribute.Update(repo, updObj.SubItemOptions);

					case EAObject.ObjOneofCase.Element:
						return updObj.Object.Element.Update(repo, updObj.SubItemOptions);

					case EAObject.ObjOneofCase.Diagram:
						return updObj.Object.Diagram.Update(repo, updObj.SubItemOptions);

					case EAObject.ObjOneofCase.Package:
						return updObj.Object.Package.Update(repo, updObj.SubItemOptions);

					case EAObject.ObjOneofCase.Method:
						return updObj.Object.Method.Update(repo, updObj.SubItemOptions);

					case EAObject.ObjOneofCase.Connector:
						return updObj.Object.Connector.Update(repo, updObj.SubItemOptions);
				}
			}
			return false;
		}

		/// <summary>
		/// Sets a single named property on the EA object found by GUID and saves it. The result is
		/// true only when the property was assigned and the object's Update succeeded; unsupported
		/// parent types and failed assignments return false.
		/// </summary>
		public static bool Update(this PropertyUpdate propUpd, EA.Repository repo)
		{
			if (propUpd != null && repo != null)
			{
				switch (propUpd.ParentObjType)
				{
					case ObjectType.Attribute:

						var attrib = repo.GetAttributeByGuid(propUpd.Guid);
						// The object is saved only after the reflective assignment succeeds, so an
						// unknown or read-only property name leaves the object unsaved.
						if (attrib.UpdateProperty(propUpd.Property, propUpd.Value))
							return attrib.Update();
						break;

					case ObjectType.Element:
						var elem = repo.GetElementByGuid(propUpd.Guid);
						if (elem.UpdateProperty(propUpd.Property, propUpd.Value))
							return elem.Update();
						break;

					case ObjectType.Diagram:
						// GetDiagramByGuid returns an untyped object, so the cast yields null for
						// anything that is not a diagram, and the null check guards that case.
						var diag = repo.GetDiagramByGuid(propUpd.Guid) as EA.Diagram;
						if ((diag != null) && (diag.UpdateProperty(propUpd.Property, propUpd.Value)))
							return diag.Update();
						break;

					case ObjectType.Package:
						var pkg = repo.GetPackageByGuid(propUpd.Guid);
						if (pkg.UpdateProperty(propUpd.Property, propUpd.Value))
							return pkg.Update();
						break;

					case ObjectType.Method:
						var meth = repo.GetMethodByGuid(propUpd.Guid);
						if (meth.UpdateProperty(propUpd.Property, propUpd.Value))
						    return meth.Update();
						break;

					case ObjectType.Connector:
						var conn = repo.GetConnectorByGuid(propUpd.Guid);
						if (conn.UpdateProperty(propUpd.Property, propUpd.Value) && conn.Update())
							return true;
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// Assigns a string to a public property by name through reflection. It returns false for a
		/// null object, an empty name, a name with no matching property, or a property without a
		/// setter.
		/// </summary>
		public static bool UpdateProperty(this object obj, string propName, string value)
		{
			if (obj != null && !string.IsNullOrEmpty(propName))
			{
				// GetProperty matches the exact, case-sensitive name, so "name" does not find
				// "Name".
				var prop = obj.GetType().GetProperty(propName);
				if (prop != null && prop.CanWrite)
				{
					// The property must accept a string value; the value is passed as given, with
					// no conversion.
					prop.SetValue(obj, value, null);
					return true;
				}
			}
			return false;
		}
		#endregion Update

		#region Add
		/// <summary>
		/// Creates a connector between two existing elements given by GUID and returns its
		/// identity. If either end cannot be resolved, or AddNew returns something other than a
		/// connector, the result is a fresh GuidItem.
		/// </summary>
		public static GuidItem Add(this AddConnector newItem, EA.Repository repo)
		{
			if (newItem != null && repo != null)
			{
				var fromElem = repo.GetElementByGuid(newItem.FromGuid);
				var toElem = repo.GetElementByGuid(newItem.ToGuid);
				if (fromElem != null && toElem != null)
				{
					// The connector is added to the source element's Connectors collection, so the
					// source element owns the new connector.
					var conn = fromElem.Connectors.AddNew(newItem.Name, newItem.Type) as EA.Connector;
					if (conn != null)
					{
						// The target element is set as the supplier and the source element as the
						// client, so FromGuid maps to ClientID and ToGuid maps to SupplierID.
						conn.SupplierID = toElem.ElementID;
						conn.ClientID = fromElem.ElementID;
						// Passing true makes EAToGuidItem save the connector, which stores the end
						// IDs set just above.
						return conn.EAToGuidItem(true);
					}
				}
			}
			return new GuidItem();
		}

		/// <summary>
		/// Picks the parent lookup from ParentObjType and passes the parent to the matching AddTo
		/// method. Other parent types, such as Diagram, fall through and return a fresh GuidItem.
		/// </summary>
		public static GuidItem Add(this Add newItem, EA.Repository repo)
		{
			if (newItem != null && repo != null)
			{
				switch (newItem.ParentObjType)
				{
					case ObjectType.Element:
						return AddToElement(newItem, repo.GetElementByGuid(newItem.ParentGuid));

					case ObjectType.Package:
						return AddToPackage(newItem, repo.GetPackageByGuid(newItem.ParentGuid));

					case ObjectType.Method:
						return AddToMethod(newItem, repo.GetMethodByGuid(newItem.ParentGuid));

					case ObjectType.Attribute:
						return AddToAttribute(newItem, repo.GetAttributeByGuid(newItem.ParentGuid));

					case ObjectType.Connector:
						return AddToConnector(newItem, repo.GetConnectorByGuid(newItem.ParentGuid));
				}
			}
			return new GuidItem();
		}

		/// <summary>
		/// Adds a child of NewObjType to an element. Six child kinds are accepted here: tagged
		/// value, attribute, method, connector, diagram and nested element.
		/// </summary>
		public static GuidItem AddToElement(Add newItem, EA.Element parent)
		{
			var item = new GuidItem();
			if (newItem != null && parent != null)
			{
				switch (newItem.NewObjType)
				{
					case ObjectType.Taggedvalue:
						item = parent.TaggedValues.Add<EA.TaggedValue>(newItem);
						break;

					case ObjectType.Attribute:
						item = parent.Attributes.Add<EA.Attribute>(newItem);
						break;

					case ObjectType.Method:
						item = parent.Methods.Add<EA.Method>(newItem);
						break;

					case ObjectType.Connector:
						item = parent.Connectors.Add<EA.Connector>(newItem);
						break;

					case ObjectType.Diagram:
						item = parent.Diagrams.Add<EA.Diagram>(newItem);
						break;

					case ObjectType.Element:
						item = parent.Elements.Add<EA.Element>(newItem);
						break;
				}

				// This is needed to correctly update EA's internal structures
				if (!item.IsEmpty)
					parent.Update();
			}

			// For a child type this switch does not handle, item is still the fresh GuidItem, so
			// the parent is not saved.
			return item;
		}

		/// <summary>
		/// Adds an element, diagram or sub-package to a package. Tagged values are sent to the
		/// package's own Element, because the package has no TaggedValues collection used here.
		/// </summary>
		public static GuidItem AddToPackage(Add newItem, EA.Package parent)
		{
			var item = new GuidItem();
			if (newItem != null && parent != null)
			{
				switch (newItem.NewObjType)
				{
					case ObjectType.Element:
						item = parent.Elements.Add<EA.Element>(newItem);
						break;

					case ObjectType.Diagram:
						item = parent.Diagrams.Add<EA.Diagram>(newItem);
						break;

					case ObjectType.Package:
						item = parent.Packages.Add<EA.Package>(newItem);
						break;

					case ObjectType.Taggedvalue:
						// This returns at once, so the package itself is not saved; AddToElement
						// saves the package's element instead.
						return AddToElement(newItem, parent.Element);
				}

				// This is needed to correctly update EA's internal structures
				if (!item.IsEmpty)
					parent.Update();
			}
			return item;
		}

		/// <summary>
		/// A method accepts only parameters and method tags. The tags go in as EA.MethodTag,
		/// because Add&lt;T&gt; casts to the concrete type that this collection returns.
		/// </summary>
		public static GuidItem AddToMethod(Add newItem, EA.Method parent)
		{
			var item = new GuidItem();
			if (newItem != null && parent != null)
			{
				switch (newItem.NewObjType)
				{
					case ObjectType.Parameter:
						item = parent.Parameters.Add<EA.Parameter>(newItem);
						break;

					case ObjectType.Taggedvalue:
						item = parent.TaggedValues.Add<EA.MethodTag>(newItem);
						break;
				}

				// This is needed to correctly update EA's internal structures
				if (!item.IsEmpty)
					parent.Update();
			}
			return item;
		}

		/// <summary>
		/// An attribute accepts only tagged values, which are created as EA.AttributeTag.
		/// </summary>
		public static GuidItem AddToAttribute(Add newItem, EA.Attribute parent)
		{
			var item = new GuidItem();
			if (newItem != null && parent != null)
			{
				switch (newItem.NewObjType)
				{
					case ObjectType.Taggedvalue:
						item = parent.TaggedValues.Add<EA.AttributeTag>(newItem);
						break;
				}

				// This is needed to correctly update EA's internal structures
				if (!item.IsEmpty)
					parent.Update();
			}
			return item;
		}

		/// <summary>
		/// A connector accepts only tagged values, which are created as EA.ConnectorTag.
		/// </summary>
		public static GuidItem AddToConnector(Add newItem, EA.Connector parent)
		{
			var item = new GuidItem();
			if (newItem != null && parent != null)
			{
				switch (newItem.NewObjType)
				{
					case ObjectType.Taggedvalue:
						item = parent.TaggedValues.Add<EA.ConnectorTag>(newItem);
						break;
					}

				// This is needed to correctly update EA's internal structures
				if (!item.IsEmpty)
					parent.Update();
			}
			return item;
		}

		/// <summary>
		/// T must be the concrete type that AddNew returns for this collection, otherwise the cast
		/// throws InvalidCastException. EAToGuidItem(true) saves the new item, since EA keeps it only
		/// after its Update.
		/// </summary>
		public static GuidItem Add<T>(this EA.Collection collection, Add newItem)
		{
			return ((T)collection.AddNew(newItem.Name, newItem.Type)).EAToGuidItem(true);
		}
		#endregion Add


		#region Update
		/// <summary>
		/// Finds the EA attribute by GUID and applies the incoming attribute to it. It returns
		/// false when either argument is null, when the lookup gives nothing, or when nothing
		/// differs.
		/// </summary>
		public static bool Update(this Attribute item, EA.Repository repo, ItemOptions subItemOptions = null)
		{
			if (item != null && repo != null)
			{
				var eaAttrib = repo.GetAttributeByGuid(item.Guid);
				return Update(item, eaAttrib, subItemOptions);
			}
			return false;
		}

		private static bool Update(this Attribute item, EA.Attribute eaItem, ItemOptions subItemOptions = null)
		{
			// NeedsUpdate is evaluated first and syncs tagged values as a side effect. The scalar
			// fields are written and saved only when something differs, so a false result can mean
			// either that nothing changed or that the lookup failed.
			if ((item != null) && (eaItem != null) && ((item.NeedsUpdate(eaItem, subItemOptions))))
			{
				eaItem.Alias = item.Alias;
				eaItem.ClassifierID = item.ClassifierID;
				eaItem.Default = item.Default;
				eaItem.Name = item.Name;
				eaItem.Notes = item.Notes;
				eaItem.Stereotype = item.Stereotype;
				eaItem.StereotypeEx = item.StereotypeEx;
				eaItem.Type = item.Type;
				eaItem.Visibility = item.Visibility;

				return eaItem.Update();
			}
			return false;
		}

		/// <summary>
		/// Finds the element by GUID and applies the incoming element's fields and tagged values to
		/// it.
		/// </summary>
		public static bool Update(this Element item, EA.Repository repo, ItemOptions subItemOptions = null)
		{
			if (item != null && repo != null)
			{
				var eaItem = repo.GetElementByGuid(item.Guid);
				return Update(item, eaItem, subItemOptions);
			}
			return false;
		}

		private static bool Update(this Element item, EA.Element eaItem, ItemOptions subItemOptions = null)
		{
			if ((item != null) && (eaItem != null) && (item.NeedsUpdate(eaItem, subItemOptions)))
			{
				eaItem.Alias = item.Alias;
				eaItem.ClassifierID = item.ClassifierID;
				eaItem.Name = item.Name;
				eaItem.Notes = item.Notes;
				eaItem.MetaType = item.MetaType;
				// Writing PackageID and ParentID can move the element to another package or
				// parent, because the incoming values replace the stored ones.
				eaItem.PackageID = item.PackageID;
				eaItem.ParentID = item.ParentID;
				eaItem.Status = item.Status;
				eaItem.Stereotype = item.Stereotype;
				eaItem.StereotypeEx = item.StereotypeEx;
				eaItem.Subtype = item.Subtype;
				eaItem.Type = item.Type;

				return eaItem.Update();
			}
			return false;
		}

		/// <summary>
		/// Diagram updates look the diagram up by GUID. They never touch tagged values, because
		/// NeedsUpdate for diagrams ignores the sub-item options.
		/// </summary>
		public static bool Update(this Diagram item, EA.Repository repo, ItemOptions subItemOptions = null)
		{
			if (item != null && repo != null)
			{
				var eaItem = repo.GetDiagramByGuid(item.Guid) as EA.Diagram;
				return Update(item, eaItem, subItemOptions);
			}
			return false;
		}

		private static bool Update(this Diagram item, EA.Diagram eaItem, ItemOptions subItemOptions = null)
		{
			if ((item != null) && (eaItem != null) && (item.NeedsUpdate(eaItem, subItemOptions)))
			{
				eaItem.Name = item.Name;
				eaItem.Notes = item.Notes;
				eaItem.MetaType = item.MetaType;
				eaItem.PackageID = item.PackageID;
				eaItem.ParentID = item.ParentID;
				eaItem.Stereotype = item.Stereotype;
				eaItem.StereotypeEx = item.StereotypeEx;

				return eaItem.Update();
			}
			return false;
		}

		public static bool Update(this Repository.Package item, EA.Repository repo, ItemOptions subItemOptions = null)
		{
			if (item != null && repo != null)
			{
				var eaItem = repo.GetPackageByGuid(item.Guid);
				return Update(item, eaItem, subItemOptions);
			}
			return false;
		}

		/// <summary>
		/// Only Name and ParentID are written, so changing ParentID moves the package under another
		/// parent.
		/// </summary>
		private static bool Update(this Repository.Package item, EA.Package eaItem, ItemOptions subItemOptions = null)
		{
			if ((item != null) && (eaItem != null) && (item.NeedsUpdate(eaItem, subItemOptions)))
			{
				eaItem.Name = item.Name;
				eaItem.ParentID = item.ParentID;

				return eaItem.Update();
			}
			return false;
		}

		/// <summary>
		/// Finds the method by GUID. Its update syncs both tagged values and parameters before the
		/// method's own fields are compared.
		/// </summary>
		public static bool Update(this Method item, EA.Repository repo, ItemOptions subItemOptions = null)
		{
			if (item != null && repo != null)
			{
				var eaItem = repo.GetMethodByGuid(item.Guid);
				return Update(item, eaItem, subItemOptions);
			}
			return false;
		}

		private static bool Update(this Method item, EA.Method eaItem, ItemOptions subItemOptions = null)
		{
			if ((item != null) && (eaItem != null) && (item.NeedsUpdate(eaItem, subItemOptions)))
			{
				eaItem.Alias = item.Alias;
				eaItem.Behavior = item.Behavior;
				eaItem.Code = item.Code;
				eaItem.ClassifierID = item.ClassifierID;
				eaItem.Name = item.Name;
				eaItem.Notes = item.Notes;
				eaItem.ReturnType = item.ReturnType;
				eaItem.Stereotype = item.Stereotype;
				eaItem.StereotypeEx = item.StereotypeEx;
				eaItem.Visibility = item.Visibility;

				return eaItem.Update();
			}
			return false;
		}

		public static bool Update(this Connector item, EA.Repository repo, ItemOptions subItemOptions = null)
		{
			if (item != null && repo != null)
			{
				var eaItem = repo.GetConnectorByGuid(item.Guid);
				return Update(item, eaItem, subItemOptions);
			}
			return false;
		}

		/// <summary>
		/// Writing ClientID and SupplierID can re-point either end of the connector.
		/// </summary>
		private static bool Update(this Connector item, EA.Connector eaItem, ItemOptions subItemOptions = null)
		{
			if ((item != null) && (eaItem != null) && (item.NeedsUpdate(eaItem, subItemOptions)))
			{
				eaItem.Alias = item.Alias;
				eaItem.ClientID = item.ClientID;
				eaItem.DiagramID = item.DiagramID;
				eaItem.MetaType = item.MetaType;
				eaItem.Name = item.Name;
				eaItem.Notes = item.Notes;
				eaItem.SequenceNo = item.SequenceNo;
				eaItem.Stereotype = item.Stereotype;
				eaItem.StereotypeEx = item.StereotypeEx;
				eaItem.Subtype = item.Subtype;
				eaItem.SupplierID = item.SupplierID;
				eaItem.Type = item.Type;

				return eaItem.Update();
			}
			return false;
		}

		/// <summary>
		/// Reports whether the attribute needs saving, and syncs its tagged values along the way.
		/// </summary>
		public static bool NeedsUpdate(this Attribute item, EA.Attribute eaItem, ItemOptions subItemOptions)
		{
			if (item != null && eaItem != null)
			{
				// The tag sync is stored in a variable before the comparison so that it always
				// runs. If it were moved to the end of the || chain, short-circuiting would skip
				// the sync whenever any scalar field differed.
				var res = eaItem.Update(item.TaggedValues, subItemOptions);
				// The result is true if any of these nine fields differs or if the tag sync
				// changed anything; string fields compare by value, since != on strings compares
				// their contents.
				return (
						eaItem.Alias != item.Alias ||
						eaItem.ClassifierID != item.ClassifierID ||
						eaItem.Default != item.Default ||
						eaItem.Name != item.Name ||
						eaItem.Notes != item.Notes ||
						eaItem.Stereotype != item.Stereotype ||
						eaItem.StereotypeEx != item.StereotypeEx ||
						eaItem.Type != item.Type ||
						eaItem.Visibility != item.Visibility
					) || res;
			}
			return false;
		}

		public static bool NeedsUpdate(this Element item, EA.Element eaItem, ItemOptions subItemOptions)
		{
			if (item != null && eaItem != null)
			{
				// As with attributes, the tag sync runs first and runs every time, whatever the
				// scalar comparison below finds.
				var res = eaItem.Update(item.TaggedValues, subItemOptions);
				return (
						eaItem.Alias != item.Alias ||
						eaItem.ClassifierID != item.ClassifierID ||
						eaItem.Name != item.Name ||
						eaItem.Notes != item.Notes ||
						eaItem.MetaType != item.MetaType ||
						eaItem.ParentID != item.ParentID ||
						eaItem.PackageID != item.PackageID ||
						eaItem.Status != item.Status ||
						eaItem.Stereotype != item.Stereotype ||
						eaItem.StereotypeEx != item.StereotypeEx ||
						eaItem.Subtype != item.Subtype ||
						eaItem.Type != item.Type
					) || res;
			}
			return false;
		}

		/// <summary>
		/// Compares only the diagram's own fields, and subItemOptions plays no part here.
		/// </summary>
		public static bool NeedsUpdate(this Diagram item, EA.Diagram eaItem, ItemOptions subItemOptions)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Name != item.Name ||
						eaItem.Notes != item.Notes ||
						eaItem.MetaType != item.MetaType ||
						eaItem.ParentID != item.ParentID ||
						eaItem.Stereotype != item.Stereotype ||
						eaItem.PackageID != item.PackageID ||
						eaItem.StereotypeEx != item.StereotypeEx
					);
			}
			return false;
		}

		/// <summary>
		/// Only the name and the parent are compared, so changes to other package fields do not
		/// trigger a save.
		/// </summary>
		public static bool NeedsUpdate(this Repository.Package item, EA.Package eaItem, ItemOptions subItemOptions)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Name != item.Name ||
						eaItem.ParentID != item.ParentID
					);
			}
			return false;
		}

		public static bool NeedsUpdate(this Method item, EA.Method eaItem, ItemOptions subItemOptions)
		{
			if (item != null && eaItem != null)
			{
				// Both syncs run before the comparison and are stored separately, so each runs
				// even when the other or a scalar field has already shown a change.
				var resTV = eaItem.Update(item.TaggedValues, subItemOptions);
				var resP = eaItem.Update(item.Parameters, subItemOptions);
				return (
						eaItem.Alias != item.Alias ||
						eaItem.Behavior != item.Behavior ||
						eaItem.Code != item.Code ||
						eaItem.ClassifierID != item.ClassifierID ||
						eaItem.Name != item.Name ||
						eaItem.Notes != item.Notes ||
						eaItem.ReturnType != item.ReturnType ||
						eaItem.Stereotype != item.Stereotype ||
						eaItem.StereotypeEx != item.StereotypeEx ||
						eaItem.Visibility != item.Visibility
					) || resTV || resP;
			}
			return false;
		}

		public static bool NeedsUpdate(this Connector item, EA.Connector eaItem, ItemOptions subItemOptions)
		{
			if (item != null && eaItem != null)
			{
                var res = eaItem.Update(item.TaggedValues, subItemOptions);
                return (
						eaItem.Alias != item.Alias ||
						eaItem.ClientID != item.ClientID ||
						eaItem.DiagramID != item.DiagramID ||
						eaItem.MetaType != item.MetaType ||
						eaItem.Name != item.Name ||
						eaItem.Notes != item.Notes ||
						eaItem.SequenceNo != item.SequenceNo ||
						eaItem.Stereotype != item.Stereotype ||
						eaItem.StereotypeEx != item.StereotypeEx ||
						eaItem.Subtype != item.Subtype ||
						eaItem.SupplierID != item.SupplierID ||
						eaItem.Type != item.Type
					) || res;
			}
			return false;
		}

		/// <summary>
		/// Decides whether an attribute tag differs in name, value or notes. This overload and the
		/// three tag overloads below have the same shape, so the generic Update can bind
		/// NeedsUpdate as a method group for each concrete tag type.
		/// </summary>
		public static bool NeedsUpdate(EA.AttributeTag eaItem, TaggedValue item)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Name != item.Name ||
						eaItem.Value != item.Value ||
						eaItem.Notes != item.Notes
					);
			}
			return false;
		}

		public static bool NeedsUpdate(EA.MethodTag eaItem, TaggedValue item)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Name != item.Name ||
						eaItem.Value != item.Value ||
						eaItem.Notes != item.Notes
					);
			}
			return false;
		}

		public static bool NeedsUpdate(EA.ConnectorTag eaItem, TaggedValue item)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Name != item.Name ||
						eaItem.Value != item.Value ||
						eaItem.Notes != item.Notes
					);
			}
			return false;
		}

		/// <summary>
		/// Element tagged values use the EA.TaggedValue type, which is compared on the same three
		/// fields as the other tag kinds.
		/// </summary>
		public static bool NeedsUpdate(EA.TaggedValue eaItem, TaggedValue item)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Name != item.Name ||
						eaItem.Value != item.Value ||
						eaItem.Notes != item.Notes
					);
			}
			return false;
		}

		/// <summary>
		/// A parameter counts as changed if any of ten fields differs. These are the same fields
		/// that the parameter update lambda writes.
		/// </summary>
		public static bool NeedsUpdate(EA.Parameter eaItem, Parameter item)
		{
			if (item != null && eaItem != null)
			{
				return (
						eaItem.Alias != item.Alias ||
						eaItem.ClassifierID != item.ClassifierID ||
						eaItem.Default != item.Default ||
						eaItem.IsConst != item.IsConst ||
						eaItem.Kind != item.Kind ||
						eaItem.Name != item.Name ||
						eaItem.Notes != item.Notes ||
						eaItem.Stereotype != item.Stereotype ||
						eaItem.StereotypeEx != item.StereotypeEx ||
						eaItem.Type != item.Type
					);
			}
			return false;
		}

		/// <summary>
		/// Reconciles an EA collection against incoming items using four callbacks: addNew creates
		/// an item, compare matches one, needsUpdate detects a change, and update writes and saves.
		/// It returns true if anything was deleted, created or saved.
		/// </summary>
		public static bool Update<T, U>(this EA.Collection collection, IEnumerable<U> tags,
				Func<EA.Collection, U, T> addNew,
				Func<T, U, bool> compare,
				Func<T, U, bool> needsUpdate,
				Func<T, U, bool> update,
				ItemOptions subItemOptions)
		{
			if (collection != null && tags != null)
			{
				bool res = false;

				// With RemoveMissing set, every EA item that matches no incoming entry is deleted
				// before any adds or updates take place.
				if ((subItemOptions != null) && (subItemOptions.RemoveMissing))
				{
					// Each item is paired with its index, and the list is sorted from the highest
					// index down. For example, if items 0 and 2 are unmatched, item 2 is deleted
					// before item 0; deleting 0 first would shift the old item 2 to index 1.
					var toDel = collection.OfType<T>().Select((T x, int i) => new Pair<T, int>(x, i)).Where(val => !tags.Any(x => compare(val.Left, x))).OrderByDescending(k => k.Right).ToList();
					foreach (var item in toDel)
					{
						// Collection.Delete takes a short index, so the int position is narrowed.
						collection.Delete((short)item.Right);
						res = true;
					}
				}

				// Each incoming entry is matched, created or updated in turn, and every match is
				// rescanned against the current collection.
				foreach (var tagInput in tags)
				{
					bool found = false;
					// Only the first EA item that satisfies compare is used, so duplicates by name
					// or GUID beyond it are left untouched.
					T tag = collection.OfType<T>().FirstOrDefault(x => compare(x, tagInput));

					if ((subItemOptions != null) && (subItemOptions.AddNew))
					{
						// Here found means "just created". A new item skips the change test and is
						// always written by update.
						if (tag == null)
						{
							found = true;
							tag = addNew(collection, tagInput);
						}
					}

					// When AddNew is off and nothing matched, tag is null. The typed NeedsUpdate
					// overloads return false for null, so the entry is skipped instead of being
					// created.
					if (!found && !needsUpdate(tag, tagInput))
						continue;
					// |= keeps the result true once any item reports a successful save.
					res |= update(tag, tagInput);
				}

				return res;
			}
			return false;
		}

	#region In Other
		/// <summary>
		/// Reconciles an attribute's tags with the incoming list. Matching is done by GUID, or by
		/// name when the input has no GUID.
		/// </summary>
		public static bool Update(this EA.Attribute eaItem, IEnumerable<TaggedValue> tags, ItemOptions subItemOptions)
		{
			if (eaItem != null && tags != null)
			{
				return eaItem.TaggedValues.Update(tags,
					(EA.Collection collection, TaggedValue tag) =>	// addNew
					{
						// The tag is created with an empty type. Its new GUID and ID are written
						// back into the incoming TaggedValue, so the caller's object holds the EA
						// identity afterwards.
						var res = collection.AddNew(tag.Name, string.Empty) as EA.AttributeTag;
						tag.Guid = res.TagGUID;
						tag.Id = res.TagID;
						return res;
					},
					(EA.AttributeTag source, TaggedValue input) =>	// compare
					{
						// A non-empty input GUID must match exactly. Otherwise the first tag whose
						// name matches is used; for example, an input with an empty Guid and the
						// Name "Author" binds to the first tag called Author.
						if (!string.IsNullOrEmpty(input.Guid))
						{
							return (source.TagGUID == input.Guid);
						}
						return (source.Name == input.Name);
					},
					NeedsUpdate,
					(EA.AttributeTag source, TaggedValue input) =>	// update
					{
						source.Name = input.Name;
						source.Value = input.Value;
						source.Notes = input.Notes;

						return source.Update();
					}, subItemOptions);
			}
			return false;
		}

		/// <summary>
		/// Works like the attribute version but on connector tags, which expose TagGUID and TagID.
		/// </summary>
		public static bool Update(this EA.Connector eaItem, IEnumerable<TaggedValue> tags, ItemOptions subItemOptions)
		{
			if (eaItem != null && tags != null)
			{
				return eaItem.TaggedValues.Update(tags,
					(EA.Collection collection, TaggedValue tag) =>	// addNew
					{
						var res = collection.AddNew(tag.Name, string.Empty) as EA.ConnectorTag;
						tag.Guid = res.TagGUID;
						tag.Id = res.TagID;
						return res;
					},
					(EA.ConnectorTag source, TaggedValue input) =>	// compare
					{
						if (!string.IsNullOrEmpty(input.Guid))
						{
							return (source.TagGUID == input.Guid);
						}
						return (source.Name == input.Name);
					},
					NeedsUpdate,
					(EA.ConnectorTag source, TaggedValue input) =>	// update
					{
						source.Name = input.Name;
						source.Value = input.Value;
						source.Notes = input.Notes;

						return source.Update();
					}, subItemOptions);
			}
			return false;
		}

		/// <summary>
		/// Works like the attribute version but on method tags. The ID and GUID are written back in
		/// the opposite order, which has no effect on the result.
		/// </summary>
		public static bool Update(this EA.Method eaItem, IEnumerable<TaggedValue> tags, ItemOptions subItemOptions)
		{
			if (eaItem != null && tags != null)
			{
				return eaItem.TaggedValues.Update(tags,
					(EA.Collection collection, TaggedValue tag) =>	// addNew
					{
						var res = collection.AddNew(tag.Name, string.Empty) as EA.MethodTag;
						tag.Id = res.TagID;
						tag.Guid = res.TagGUID;
						return res;
					},
					(EA.MethodTag source, TaggedValue input) =>	// compare
					{
						if (!string.IsNullOrEmpty(input.Guid))
						{
							return (source.TagGUID == input.Guid);
						}
						return (source.Name == input.Name);
					},
					NeedsUpdate,
					(EA.MethodTag source, TaggedValue input) =>	// update
					{
						source.Name = input.Name;
						source.Value = input.Value;
						source.Notes = input.Notes;

						return source.Update();
					}, subItemOptions);
			}
			return false;
		}

		/// <summary>
		/// Element tags are EA.TaggedValue objects, which carry their identity in PropertyID and
		/// PropertyGUID instead of TagID and TagGUID.
		/// </summary>
		public static bool Update(this EA.Element eaItem, IEnumerable<TaggedValue> tags, ItemOptions subItemOptions)
		{
			if (eaItem != null && tags != null)
			{
				return eaItem.TaggedValues.Update(tags,
					(EA.Collection collection, TaggedValue tag) =>	// addNew
					{
						var res = collection.AddNew(tag.Name, string.Empty) as EA.TaggedValue;
						tag.Id = res.PropertyID;
						tag.Guid = res.PropertyGUID;
						return res;
					},
					(EA.TaggedValue source, TaggedValue input) =>	// compare
					{
						if (!string.IsNullOrEmpty(input.Guid))
						{
							return (source.PropertyGUID == input.Guid);
						}
						return (source.Name == input.Name);
					},
					NeedsUpdate,
					(EA.TaggedValue source, TaggedValue input) =>	// update
					{
						source.Name = input.Name;
						source.Value = input.Value;
						source.Notes = input.Notes;

						return source.Update();
					}, subItemOptions);
			}
			return false;
		}

		/// <summary>
		/// Reconciles a method's parameters with the incoming list, using the same create, match
		/// and update steps as for tags.
		/// </summary>
		public static bool Update(this EA.Method eaItem, IEnumerable<Parameter> param, ItemOptions subItemOptions)
		{
			if (eaItem != null && param != null)
			{
				return eaItem.Parameters.Update(param,
					(EA.Collection collection, Parameter parameter) =>	// addNew
					{
						// Unlike the tag versions, nothing is written back to the incoming
						// Parameter after it is created.
						return collection.AddNew(parameter.Name, string.Empty) as EA.Parameter;
					},
					(EA.Parameter source, Parameter input) =>   // compare
					{
						// Parameters match by GUID alone, with no fallback to the name.
						return (source.ParameterGUID == input.Guid);
					},
					NeedsUpdate,
					(EA.Parameter source, Parameter input) =>	// update
					{
						source.Alias = input.Alias;
						source.ClassifierID = input.ClassifierID;
						source.Default = input.Default;
						source.IsConst = input.IsConst;
						source.Kind = input.Kind;
						source.Name = input.Name;
						source.Notes = input.Notes;
						source.Stereotype = input.Stereotype;
						source.StereotypeEx = input.StereotypeEx;
						source.Type = input.Type;

						return source.Update();
					}, subItemOptions);
			}
			return false;
		}
		#endregion In Other


		#region Converter
		/// <summary>
		/// A plain numeric cast, so the contract enum must use the same numeric values as
		/// EA.ObjectType for each member.
		/// </summary>
		public static ObjectType ToPipe(this EA.ObjectType objectType)
		{
			return (ObjectType)objectType;
		}

		/// <summary>
		/// A null tag gives an empty TaggedValue instead of null, so callers can map collections
		/// without checking each item. Each tag converter stamps its own ObjType, so a receiver can
		/// tell which EA tag kind an entry came from.
		/// </summary>
		public static TaggedValue ToPipe(this EA.TaggedValue tag)
		{
			if (tag == null)
				return new TaggedValue();

			return new TaggedValue() { 
				Id = tag.PropertyID,
				Guid = tag.PropertyGUID, 
				FQName = tag.FQName, 
				Name = tag.Name, 
				Notes = tag.Notes, 
				Value = tag.Value, 
				ObjType = Contracts.Types.ObjectType.Taggedvalue };
		}

		public static TaggedValue ToPipe(this EA.MethodTag tag)
		{
			if (tag == null)
				return new TaggedValue();

			return new TaggedValue(){ 
				Id = tag.TagID, 
				Guid = tag.TagGUID, 
				FQName = tag.FQName, 
				Name = tag.Name, 
				Notes = tag.Notes, 
				Value = tag.Value, 
				ObjType = Contracts.Types.ObjectType.Methodtag };
		}

		public static TaggedValue ToPipe(this EA.AttributeTag tag)
		{
			if (tag == null)
				return new TaggedValue();

			return new TaggedValue() { 
				Id = tag.TagID,
				Guid = tag.TagGUID, 
				FQName = tag.FQName, 
				Name = tag.Name, 
				Notes = tag.Notes, 
				Value = tag.Value,
				ObjType = Contracts.Types.ObjectType.Attributetag };
		}

		public static TaggedValue ToPipe(this EA.ConnectorTag tag)
		{
			if (tag == null)
				return new TaggedValue();

			return new TaggedValue() { 
				Id = tag.TagID,
				Guid = tag.TagGUID, 
				FQName = tag.FQName, 
				Name = tag.Name, 
				Notes = tag.Notes, 
				Value = tag.Value, 
				ObjType = Contracts.Types.ObjectType.Connectortag };
		}

		/// <summary>
		/// Parameter tags carry no ID or notes, and their name comes from the Tag property instead
		/// of Name.
		/// </summary>
		public static TaggedValue ToPipe(this EA.ParamTag tag)
		{
			if (tag == null)
				return new TaggedValue();

			return new TaggedValue() { 
				Guid = tag.PropertyGUID, 
				FQName = tag.FQName,
				Name = tag.Tag,
				Value = tag.Value,
				ObjType = Contracts.Types.ObjectType.Paramtag };
		}

		/// <summary>
		/// Copies the parameter's fields and appends its ParamTag entries as tagged values.
		/// </summary>
		public static Parameter ToPipe(this EA.Parameter param)
		{
			if (param == null)
				return new Parameter();

			var res = new Parameter()
			{
				Guid = param.ParameterGUID,
				Alias = param.Alias,
				ClassifierID = param.ClassifierID,
				Default = param.Default,
				IsConst = param.IsConst,
				Kind = param.Kind,
				Name = param.Name,
				Notes = param.Notes,
				ObjType = param.ObjectType.ToPipe(),
				OperationID = param.OperationID,
				Stereotype = param.Stereotype,
				StereotypeEx = param.StereotypeEx,
				Type = param.Type,
			};
            res.AddTaggedValues(param.TaggedValues.OfType<EA.ParamTag>().Select(x => x.ToPipe()));

            return res;
		}

		/// <summary>
		/// Maps a package to the contract type. Lists of child GUIDs for elements, packages and
		/// diagrams are added only when the options ask for collections.
		/// </summary>
		public static Repository.Package ToPipe(this EA.Package item, AnswerOptions options)
		{
			if (item == null)
				return new Repository.Package();

			var res = new Repository.Package()
			{
				Name = item.Name,
				ObjType = item.ObjectType.ToPipe(),
				Id = item.PackageID,
				Guid = item.PackageGUID,
				ParentID = item.ParentID,
			};

			// The package's element is looked up only when ParentID is non-zero; with a ParentID
			// of 0, Element stays unset.
			if (res.ParentID != 0)
				res.Element = item.Element.EAToGuidItem(false);

			res.IsModel = item.IsModel;
			// ToUniversalTime treats an Unspecified-kind time as local. ToString then uses the
			// current culture's default format, so the text depends on the machine's locale.
			res.UTCCreated = item.Created.ToUniversalTime().ToString();
			res.UTCModified = item.Modified.ToUniversalTime().ToString();

            // A null options object counts as "no collections", which gives the lighter answer.
            if ((options != null) && (options.IncludeCollections))
			{
				res.Elements = CollectionMapper.ToGuidItems<EA.Element>(item.Elements.OfType<EA.Element>(), x => x.ElementGUID, x => x.ObjectType.ToPipe());
				res.Packages = CollectionMapper.ToGuidItems<EA.Package>(item.Packages.OfType<EA.Package>(), x => x.PackageGUID, x => x.ObjectType.ToPipe());
				res.Diagrams = CollectionMapper.ToGuidItems<EA.Diagram>(item.Diagrams.OfType<EA.Diagram>(), x => x.DiagramGUID, x => x.ObjectType.ToPipe());
			}
			return res;
		}

		/// <summary>
		/// Maps a diagram. With collections requested, it also lists the connector IDs of its links
		/// and the element IDs of its objects, as numeric IDs rather than GUIDs.
		/// </summary>
		public static Diagram ToPipe(this EA.Diagram item, AnswerOptions options)
		{
			if (item == null)
				return new Diagram();

			var res = new Diagram() {
				StereotypeEx = item.StereotypeEx,
				Notes = item.Notes,
				Guid = item.DiagramGUID,
				UTCModifiedDate = item.ModifiedDate.ToUniversalTime().ToString(),
				UTCCreatedDate = item.CreatedDate.ToUniversalTime().ToString(),
				Type = item.Type,
				Id = item.DiagramID,
				PackageID = item.PackageID,
				Stereotype = item.Stereotype,
				Name = item.Name,
				ParentID = item.ParentID,
				ObjType = item.ObjectType.ToPipe(),
				MetaType = item.MetaType
			};

            if ((options != null) && (options.IncludeCollections))
			{
				res.DiagramLinks = item.DiagramLinks.OfType<EA.DiagramLink>().Select(x => x.ConnectorID).ToList();
				res.DiagramObjects = item.DiagramObjects.OfType<EA.DiagramObject>().Select(x => x.ElementID).ToList();
			}
			return res;
		}

		/// <summary>
		/// Maps an element and its tagged values. The child lists for elements, attributes,
		/// connectors, diagrams and methods are added only when collections are requested.
		/// </summary>
		public static Element ToPipe(this EA.Element item, AnswerOptions options)
		{
			if (item == null)
				return new Element();

			var res = new Element() {
				StereotypeEx = item.StereotypeEx,
				Name = item.Name,
				Locked = item.Locked,
				Subtype = item.Subtype,
				Guid = item.ElementGUID,
				Id = item.ElementID,
				Stereotype = item.Stereotype,
				ClassifierID = item.ClassifierID,
				MetaType = item.MetaType,
				Notes = item.Notes,
				PackageID = item.PackageID,
				ObjType = item.ObjectType.ToPipe(),
				Alias = item.Alias,
				ParentID = item.ParentID,
				Status = item.Status,
			};

            res.AddTaggedValues(item.TaggedValues.OfType<EA.TaggedValue>().Select(x => x.ToPipe()));

            res.IsComposite = item.IsComposite;
			res.UTCModified = item.Modified.ToUniversalTime().ToString();
			res.Type = item.Type;
            res.UTCCreated = item.Created.ToUniversalTime().ToString();
			// CompositeDiagram is untyped. When it is not a diagram, the GUID falls back to an
			// empty string rather than null.
			res.CompositeDiagram = (item.CompositeDiagram as EA.Diagram)?.DiagramGUID ?? string.Empty;
            if ((options != null) && (options.IncludeCollections))
			{
				res.Elements = CollectionMapper.ToGuidItems<EA.Element>(item.Elements.OfType<EA.Element>(), x => x.ElementGUID, x => x.ObjectType.ToPipe());
				res.Attributes = CollectionMapper.ToGuidItems<EA.Attribute>(item.Attributes.OfType<EA.Attribute>(), x => x.AttributeGUID, x => x.ObjectType.ToPipe());
				res.Connectors = CollectionMapper.ToGuidItems<EA.Connector>(item.Connectors.OfType<EA.Connector>(), x => x.ConnectorGUID, x => x.ObjectType.ToPipe());
				res.Diagrams = CollectionMapper.ToGuidItems<EA.Diagram>(item.Diagrams.OfType<EA.Diagram>(), x => x.DiagramGUID, x => x.ObjectType.ToPipe());
				res.Methods = CollectionMapper.ToGuidItems<EA.Method>(item.Methods.OfType<EA.Method>(), x => x.MethodGUID, x => x.ObjectType.ToPipe());
			}

			return res;
		}

		/// <summary>
		/// Maps a connector and its tags. There is no options parameter, so no child collections
		/// are produced.
		/// </summary>
		public static Connector ToPipe(this EA.Connector item)
		{
			if (item == null)
				return new Connector();

			var res = new Connector(){ 
				Guid = item.ConnectorGUID,
				Id = item.ConnectorID,
				Alias = item.Alias,
				ClientID = item.ClientID,
				DiagramID = item.DiagramID,
				MetaType = item.MetaType,
				Name = item.Name,
				Notes = item.Notes,
				ObjType = item.ObjectType.ToPipe(),
				SequenceNo = item.SequenceNo,
				Stereotype = item.Stereotype,
				StereotypeEx = item.StereotypeEx,
				Subtype = item.Subtype,
				SupplierID = item.SupplierID,
				Type = item.Type
			};
			res.AddTaggedValues(item.TaggedValues.OfType<EA.ConnectorTag>().Select(x => x.ToPipe()));
			return res;

		}

		/// <summary>
		/// Maps an attribute together with its attribute tags.
		/// </summary>
		public static Attribute ToPipe(this EA.Attribute item)
		{
			if (item == null)
				return new Attribute();

			var res = new Attribute {
				Name = item.Name,
				ParentID = item.ParentID,
				Guid = item.AttributeGUID,
				ObjType = item.ObjectType.ToPipe(),
				Stereotype = item.Stereotype,
				Notes = item.Notes,
				Alias = item.Alias,
				Default = item.Default,
				StereotypeEx = item.StereotypeEx,
				ClassifierID = item.ClassifierID,
				Type = item.Type,
				Id = item.AttributeID
			};
			res.AddTaggedValues(item.TaggedValues.OfType<EA.AttributeTag>().Select(x => x.ToPipe()));
			res.Visibility = item.Visibility;

			return res;
		}

		/// <summary>
		/// Maps a method. Its parameters are always fully converted, including their tags, whatever
		/// options the caller used elsewhere.
		/// </summary>
		public static Method ToPipe(this EA.Method item)
		{
			if (item == null)
				return new Method();

			var res = new Method() {
				Alias = item.Alias,
				ClassifierID = item.ClassifierID,
				Notes = item.Notes,
				Guid = item.MethodGUID,
				ObjType = item.ObjectType.ToPipe(),
				Name = item.Name,
				Code = item.Code,
				Behavior = item.Behavior,
				Id = item.MethodID
			};

			res.Parameters = item.Parameters.OfType<EA.Parameter>().Select(x=> x.ToPipe()).ToList();

			res.ReturnType = item.ReturnType;
			res.StereotypeEx = item.StereotypeEx;
			res.Stereotype = item.Stereotype;
			res.ParentID = item.ParentID;
			res.AddTaggedValues(item.TaggedValues.OfType<EA.MethodTag>().Select(x=> x.ToPipe()));
			res.Visibility = item.Visibility;

			return res;
		}

	#endregion Converter
		#endregion Update
	}
}
