/*
 * Envelope for one exchange: a request gets a new GUID Id, replies copy that Id and Target, and
 * the whole message travels as JSON text.
 */
using System;
using System.Text.Json;
namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public class Message
    {
        public string Id { get; set; }

        public MessageType Type { get; set; }

        public string Target { get; set; }

        public object Value { get; set; }

        public static Message Empty(string target)
        {
            return Request(target, null);
        }

        public static Message Request(string target, object value)
        {
            Message msg = new Message();
            // This fresh Id is what MessageRequester compares against the reply to detect a
            // mismatched response.
            msg.Id = Guid.NewGuid().ToString();
            msg.Target = target;
            msg.Type = MessageType.Request;
            msg.Value = value;

            return msg;
        }

        /// <summary>
        /// Yields the Exception only while Value still holds one, as on a reply built by
        /// RespondWith; after a JSON round trip Value is text inside a JsonElement, so ValueAs
        /// returns null.
        /// </summary>
        public Exception GetError()
        {
            return this.ValueAs<Exception>();
        }

        public override string ToString()
        {
            return string.Format("({0}){1} - {2}: {3}", Id, Target, Type, Value);
        }

        /// <summary>
        /// An Exception Value is written as its text, because System.Text.Json cannot write an
        /// Exception (it refuses its TargetSite).
        /// </summary>
        public string Serialize()
        {
            if (Value is Exception error)
                return JsonSerializer.Serialize(new Message { Id = Id, Type = Type, Target = Target, Value = error.ToString() });

            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Value comes back as a JsonElement because the property is typed object, and ValueAs
        /// turns it into the wanted type.
        /// </summary>
        public static Message Deserialize(string json)
        {
            return JsonSerializer.Deserialize<Message>(json);
        }
    }
}
