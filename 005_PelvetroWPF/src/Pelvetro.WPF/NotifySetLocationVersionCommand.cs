/*
 * Notification tagged NotifySetLocationVersion carrying a location key and a version string, both
 * stored exactly as passed in.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;


namespace Pelvetro.WPF
{
    public class NotifySetLocationVersion : NotifyCommand
    {
        public string LocationKey;
        public string Version;

        public NotifySetLocationVersion(string locationKey,string version) : base(ActionCommandType.NotifySetLocationVersion)
        {
            this.LocationKey = locationKey;
            this.Version = version;
        }
    }
}
