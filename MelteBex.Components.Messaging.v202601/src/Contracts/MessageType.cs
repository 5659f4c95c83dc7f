namespace MelteBex.Components.Messaging.v202601.Contracts
{
    /// <summary>
    /// Error responses carry an Exception as their Value.
    /// </summary>
    public enum MessageType
    {
        Request,
        Response,
        Error
    }
}
