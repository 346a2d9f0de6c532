/*
 * Marks a public static method as the handler that RegisterHandlers maps to Command.
 */
using System;

namespace REDLib.Networking.Messages
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MessageHandlerAttribute : Attribute
    {
        public NETCOMMAND Command { get; }

        public MessageHandlerAttribute(NETCOMMAND command)
        {
            Command = command;
        }
    }
}
