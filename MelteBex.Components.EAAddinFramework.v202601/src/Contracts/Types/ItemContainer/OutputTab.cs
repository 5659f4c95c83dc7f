namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Types.ItemContainer
{
    /// <summary>An output tab of EA's system output window, with a line of text and its id.</summary>
    public class OutputTab
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public int Id { get; set; }

        public static OutputTab WithName(string name)
        {
            return new OutputTab { Name = name };
        }

        public OutputTab WithText(string text)
        {
            Text = text;
            return this;
        }

        public OutputTab WithId(int id)
        {
            Id = id;
            return this;
        }
    }
}
