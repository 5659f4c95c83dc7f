namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types
{
    /// <summary>
    /// The kinds of EA items that travel to the add-in. The numbers equal EA.ObjectType's, because
    /// ConverterExtensions casts one into the other.
    /// </summary>
    public enum ObjectType
    {
        None = 0,
        Element = 4,
        Package = 5,
        Connector = 7,
        Diagram = 8,
        Taggedvalue = 12,
        Attribute = 23,
        Method = 24,
        Parameter = 25,
        Attributetag = 34,
        Methodtag = 36,
        Connectortag = 38,
        Paramtag = 56
    }
}
