/*
 * Accepts submitted exceptions and event text, and holds a settable data provider.
 */
using System;

namespace Pelvetro.DataController
{
    public interface IExceptionHandler
    {
        IDataProvider DataProvider { get; set; }
        void SubmitException(Exception ex);
        void SubmitEvent(string eventStr);
    }
}
