using System.IO;
using System.Xml.Linq;
using Pelvetro.WPF;

namespace Pelvetro.Tests
{
    // The rules below File > New / Open example and the library locations: the configuration read back from its xml keeps
    // the locations and the publisher's address, from which the default references and the example files are built.
    public class FileAndLocationTests
    {
        [Fact]
        public void LocationsAndThePublisherAddressAreReadBackFromTheConfigurationXml()
        {
            XMLHelper.AddObjectLookup(new RegisteredTypeList());   // as the main window does at start
            var configuration = new ConfigurationData { PublisherAddress = "http://127.0.0.1:5181/" };
            configuration.PelvetroLocations.Add(SymLocation.CreateLocalLocation("Own location", Path.GetTempPath()));

            // This reads back from the XML's text, as the setting stores it.
            var readBack = ConfigurationData.LoadFromSetting(new XDocument(configuration.ToXml()).ToString(), null);

            Assert.Contains(readBack.PelvetroLocations.Items, location => location.LocationName == "Own location");
            Assert.All(readBack.DefaultReferences, key => Assert.Equal(new Uri("http://127.0.0.1:5181/Libraries"), key.LocationUri));
            Assert.All(readBack.ExampleFiles, file => Assert.Equal("http://127.0.0.1:5181/Documents", file.URL));
        }
    }
}
