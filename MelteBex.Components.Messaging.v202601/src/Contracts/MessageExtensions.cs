using System;
using System.Text.Json;

namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public static class MessageExtensions
    {
        /// <summary>
        /// Never throws. A null message or any conversion or cast failure returns default(T).
        /// </summary>
        public static T ValueAs<T>(this Message message)
        {
            try
            {
                if (message == null)
                    return default(T);

                if (message.Type != MessageType.Error)
                {
                    // After a JSON round trip, an object-typed Value arrives as a JsonElement, so
                    // it is deserialized again into T rather than cast.
                    if (message?.Value is JsonElement jsonElement)
                    {
                        // In case the Value has been serialized and then deserialized (as written in the message string) the value will be in a JSonElement.
                        // In this case the value needs to be deserialized explicitly to T.
                        // Required for net core 3 + x
                        return JsonSerializer.Deserialize<T>(jsonElement.GetRawText());
                    }
                }

                // else: Cast to T
                return (T)message?.Value;
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// An Exception response turns the message type into Error. The Id and Target are copied so
        /// the requester can match the reply.
        /// </summary>
        public static Message RespondWith<T>(this Message message, T response)
        {
            var type = MessageType.Response;

            if (response is Exception)
            {
                type = MessageType.Error;
            }

            return new Message
            {
                Id = message.Id,
                Target = message.Target,
                Type = type,
                Value = response
            };
        }

        public static Message RespondEmpty(this Message message)
        {
            return new Message
            {
                Id = message.Id,
                Target = message.Target,
                Type = MessageType.Response,
                Value = null,
            };
        }
    }
}
