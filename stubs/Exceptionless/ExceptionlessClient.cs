// Stand-in for the Exceptionless client (NuGet package "Exceptionless"), which is not served here.
// The error-reporting service is not rebuilt: what the program submits is kept in a local log file,
// %LOCALAPPDATA%\Pelvetro\exceptionless.log, one entry a line.
using System;
using System.IO;

namespace Exceptionless
{
    /// <summary>
    /// Writes each submitted exception or message as one local log line, with a timestamp and the
    /// identity set through SetUserIdentity, under a lock; IO and access errors are dropped.
    /// </summary>
    public class ExceptionlessClient
    {
        private static readonly object logLock = new object();

        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public ExceptionlessConfiguration Configuration { get; } = new ExceptionlessConfiguration();

        private static readonly string logFileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pelvetro", "exceptionless.log");

        public void SubmitException(Exception exception)
        {
            Write("Error", exception.ToString());
        }

        public void SubmitLog(string message)
        {
            Write("Log", message);
        }

        private void Write(string type, string text)
        {
            var user = Configuration.UserIdentity == null ? string.Empty : $" [{Configuration.UserIdentity}]";
            var line = $"{DateTime.Now:O} {type}{user}: {text.Replace(Environment.NewLine, " | ")}{Environment.NewLine}";
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFileName));
                    File.AppendAllText(logFileName, line);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public class ExceptionlessConfiguration
    {
        public string UserIdentity { get; private set; }

        public void SetUserIdentity(string identity)
        {
            UserIdentity = identity;
        }
    }
}
