using System.Xml.Linq;
using Pelvetro.WPF;

namespace Pelvetro.Tests
{
    // The rules below File > New / Open example and the library locations: the publisher's address, publishing a location.
    public class FileAndLocationTests
    {
        [Fact]
        public void DefaultReferencesAndExamplesAreBuiltFromThePublisherAddressReadBack()
        {
            XMLHelper.AddObjectLookup(new RegisteredTypeList());   // as the main window does at start
            var configuration = new ConfigurationData { PublisherAddress = "http://127.0.0.1:5181/" };

            var readBack = ConfigurationData.LoadFromSetting(new XDocument(configuration.ToXml()).ToString(), null);

            Assert.All(readBack.DefaultReferences, key => Assert.Equal(new Uri("http://127.0.0.1:5181/Libraries"), key.LocationUri));
            Assert.All(readBack.ExampleFiles, file => Assert.Equal("http://127.0.0.1:5181/Documents", file.URL));
        }
    }
}
