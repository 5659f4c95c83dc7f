/*
 * Helpers for HandleRequest handlers: each runs an action on the request's value and wraps the
 * outcome as a reply with the request's Id, turning a thrown exception into an Error reply instead
 * of letting it escape.
 */
using System;

namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public static class RequestHandlingExtensions
    {
        public static Message HandleRequestWith<T, U>(this Message request, Func<T, U> action)
        {
            try
            {
                // A value that ValueAs cannot convert reaches the action as default(T) rather than
                // failing.
                return request.RespondWith(action(request.ValueAs<T>()));
            }
            catch (Exception ex)
            {
                return request.RespondWith(ex);
            }
        }

        public static Message HandleRequestWith<T>(this Message request, Func<T> action)
        {
            try
            {
                return request.RespondWith(action());
            }
            catch (Exception ex)
            {
                return request.RespondWith(ex);
            }
        }

        public static Message HandleRequestWith<T>(this Message request, Action<T> action)
        {
            // Actions without a result reply with a null Value of type Response.
            return request.HandleRequestWith<object>(() =>
            {
                action(request.ValueAs<T>());
                return null;
            });
        }

        public static Message HandleRequestWith(this Message request, Action action)
        {
            return request.HandleRequestWith<object>(() =>
            {
                action();
                return null;
            });
        }
    }
}
