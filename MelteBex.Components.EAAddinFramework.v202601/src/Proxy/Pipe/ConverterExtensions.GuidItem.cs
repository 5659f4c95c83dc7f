using System;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Types;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy.Pipe
{
	public static partial class ConverterExtensions
	{
		/// <summary>
		/// Names any EA item by its GUID and type. With saveNew, the item that AddNew just made is
		/// saved first, since EA keeps a new item only after its Update; no item, or a failed save,
		/// gives an empty GuidItem.
		/// </summary>
		public static GuidItem EAToGuidItem(this object item, bool saveNew)
		{
			switch (item)
			{
				case EA.Element x: return ToGuidItem(saveNew, x.Update, () => x.ElementGUID, x.ObjectType);
				case EA.Package x: return ToGuidItem(saveNew, x.Update, () => x.PackageGUID, x.ObjectType);
				case EA.Diagram x: return ToGuidItem(saveNew, x.Update, () => x.DiagramGUID, x.ObjectType);
				case EA.Attribute x: return ToGuidItem(saveNew, x.Update, () => x.AttributeGUID, x.ObjectType);
				case EA.Method x: return ToGuidItem(saveNew, x.Update, () => x.MethodGUID, x.ObjectType);
				case EA.Parameter x: return ToGuidItem(saveNew, x.Update, () => x.ParameterGUID, x.ObjectType);
				case EA.Connector x: return ToGuidItem(saveNew, x.Update, () => x.ConnectorGUID, x.ObjectType);
				case EA.TaggedValue x: return ToGuidItem(saveNew, x.Update, () => x.PropertyGUID, x.ObjectType);
				case EA.MethodTag x: return ToGuidItem(saveNew, x.Update, () => x.TagGUID, x.ObjectType);
				case EA.AttributeTag x: return ToGuidItem(saveNew, x.Update, () => x.TagGUID, x.ObjectType);
				case EA.ConnectorTag x: return ToGuidItem(saveNew, x.Update, () => x.TagGUID, x.ObjectType);
				default: return new GuidItem();
			}
		}

		private static GuidItem ToGuidItem(bool saveNew, Func<bool> save, Func<string> guid, EA.ObjectType objectType)
		{
			if (saveNew && !save())
				return new GuidItem();

			return new GuidItem { Guid = guid(), ObjType = objectType.ToPipe() };
		}
	}
}
