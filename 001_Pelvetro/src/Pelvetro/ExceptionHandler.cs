using System;
using Exceptionless;

namespace Pelvetro
{
    /// <summary>
    /// The program's exception handler: hands the errors and events that the document controller submits
    /// on to the error-reporting client, and names this install to it.
    /// </summary>
    public class ExceptionHandler : IExceptionHandler
    {
        public IDataProvider DataProvider { get; set; }

        public void SubmitException(Exception ex)
        {
            ExceptionlessClient.Default.SubmitException(ex);
        }

        public void SubmitEvent(string eventStr)
        {
            ExceptionlessClient.Default.SubmitLog(eventStr);
        }

        public void SetIdentity()
        {
            if (UICommon.Configuration != null)
            {
                ExceptionlessClient.Default.Configuration.SetUserIdentity(UICommon.Configuration.ID);
            }
        }
    }
}
