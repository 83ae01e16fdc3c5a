/*
 * Defines a contract for sending a subject and message from an optional sender to one or more
 * receiver IDs, with overloads that add a dictionary of extra values.
 */
using System;
using System.Collections.Generic;

namespace BRARORIA.KM.Core.Message
{
    public interface IMessageCenter
    {
        void Send(Guid? sender, Guid recerver, string subject, string message);
        void Send(Guid? sender, Guid[] recervers, string subject, string message);
        void Send(Guid? sender, Guid recerver, string subject, string message, IDictionary<string, object> extends);
        void Send(Guid? sender, Guid[] recervers, string subject, string message, IDictionary<string, object> extends);
    }
}
