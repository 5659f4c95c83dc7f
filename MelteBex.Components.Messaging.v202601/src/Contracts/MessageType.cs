namespace MelteBex.Components.Messaging.v202601.Contracts
{
    /// <summary>
    /// Error responses carry an Exception as their Value, which the pipe carries as its text.
    /// </summary>
    public enum MessageType
    {
        Request,
        Response,
        Error
    }
}
