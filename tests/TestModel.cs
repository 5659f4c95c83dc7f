using System;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// A small model in the EA stand-in: a package with two elements, A (a tagged value, an
    /// attribute, a method with a parameter) and B, a connector A to B, a diagram showing both and
    /// a sub package.
    /// </summary>
    public class TestModel
    {
        public EA.Repository Repository { get; } = new EA.Repository();
        public EA.Package Package { get; }
        public EA.Element A { get; }
        public EA.Element B { get; }
        public EA.TaggedValue Tag { get; }
        public EA.Attribute Attribute { get; }
        public EA.Method Method { get; }
        public EA.Connector Connector { get; }
        public EA.Diagram Diagram { get; }

        public TestModel()
        {
            var model = (EA.Package)Repository.Models.AddNew("Model", "");
            Package = (EA.Package)model.Packages.AddNew("Package", "");
            Package.Packages.AddNew("Sub", "");
            A = (EA.Element)Package.Elements.AddNew("A", "Class");
            B = (EA.Element)Package.Elements.AddNew("B", "Class");
            Tag = (EA.TaggedValue)A.TaggedValues.AddNew("Tag", "1");
            Attribute = (EA.Attribute)A.Attributes.AddNew("size", "int");
            Method = (EA.Method)A.Methods.AddNew("Run", "void");
            Method.Parameters.AddNew("count", "int");
            Connector = (EA.Connector)A.Connectors.AddNew("uses", "Dependency");
            Connector.SupplierID = B.ElementID;
            Diagram = (EA.Diagram)Package.Diagrams.AddNew("Overview", "Logical");
            ((EA.DiagramObject)Diagram.DiagramObjects.AddNew("", "")).ElementID = A.ElementID;
            ((EA.DiagramObject)Diagram.DiagramObjects.AddNew("", "")).ElementID = B.ElementID;
            ((EA.DiagramLink)Diagram.DiagramLinks.AddNew("", "")).ConnectorID = Connector.ConnectorID;
        }

        /// <summary>The lines that the action writes to standard output (where the stand-in writes EA's output tabs).</summary>
        public static string[] Output(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(writer));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return writer.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
        }
    }
}
