using System.Runtime.CompilerServices;
using MelteBex.Components.Messaging.v202601.Contracts;

namespace MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe
{
    /// <summary>
    /// A client of the other process: each call sends one request whose target is the calling
    /// member's name and whose value is its argument.
    /// </summary>
    public abstract class RequesterBase
    {
        protected RequesterBase(IMessageRequester messageRequester)
        {
            MessageRequester = messageRequester;
        }

        public IMessageRequester MessageRequester { get; }

        protected T Request<T>(object value = null, [CallerMemberName] string target = null)
        {
            return MessageRequester.Request<T>(target, value);
        }

        protected void Notify(object value = null, [CallerMemberName] string target = null)
        {
            MessageRequester.Request(target, value);
        }
    }
}
