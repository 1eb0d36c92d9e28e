/*
 * Deserializes incoming messages into their concrete class, chosen by the opcode property; each
 * listed OpCode maps to exactly one message type.
 */
using System;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Models.Messages.Commands;
using DesktopClient.Shared.Models.Messages.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Shared.Convertors
{
    public class OpCodeConvertor : JsonCreationConverter<IMessage>
    {
        protected override IMessage Create(Type objectType, JObject jObject, JsonSerializer serializer)
        {
            // The opcode is read as an integer and cast to OpCode, so it must convert to an
            // integer, and an unlisted number throws ArgumentException.
            var opCode = (OpCode)(int)jObject.Property("opcode");
            return opCode switch
            {
                OpCode.Message => jObject.ToObject<Message>(serializer),
                OpCode.Error => jObject.ToObject<Error>(serializer),
                OpCode.Result => jObject.ToObject<Result<object>>(serializer),
                OpCode.Cmd => jObject.ToObject<Command>(serializer),
                OpCode.Subscribe => jObject.ToObject<Subscribe>(serializer),
                OpCode.Unsubscribe => jObject.ToObject<Unsubscribe>(serializer),
                OpCode.Hello => jObject.ToObject<Hello>(serializer),
                _ => throw new ArgumentException("opcode"),
            };
        }
    }
}
