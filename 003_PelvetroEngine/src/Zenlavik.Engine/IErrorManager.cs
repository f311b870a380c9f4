/*
 * Pairs an error sink that accepts one or many messages with the message contract: its text,
 * severity level, source, and a document that can be set afterwards.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public interface IErrorManager
    {
        void Add(IErrorMessage error);
        void AddRange(IEnumerable<IErrorMessage> errors);
    }

    public interface IErrorMessage
    {
        string Text { get; }

        ErrorMessageLevel MessageLevel { get; }

        string Source { get; }

        string Document { get; set; }

    }

}
