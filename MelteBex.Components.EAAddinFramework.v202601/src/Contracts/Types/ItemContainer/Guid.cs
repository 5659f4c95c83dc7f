namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ItemContainer
{
    /// <summary>A lookup by GUID string, with the options of the answer.</summary>
    public class Guid
    {
        public Guid()
        {
        }

        public Guid(string value) : this(value, AnswerOptions.Default)
        {
        }

        public Guid(string value, AnswerOptions options)
        {
            Value = value;
            Options = options;
        }

        public string Value { get; set; }
        public AnswerOptions Options { get; set; }
    }
}
