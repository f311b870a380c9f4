/*
 * Checks that the document's copy exporter and paste importer still appear in the lists available
 * from the data provider, and resets each missing one to "Default" with a message. Because
 * Validate is an iterator, each reset runs only after the caller takes the matching message and
 * asks for the next.
 */
using System.Collections.Generic;
using System.Linq;

using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    public class DocumentSettingsValidator : IBuildValidator
    {
        private readonly IDataProvider dataProvider;

        public DocumentSettingsValidator(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }

        public IEnumerable<IErrorMessage> Validate()
        {
            DocumentSettings settings = dataProvider.Doc.Settings;
            if (!DocumentSettings.GetExporters(dataProvider).Contains(settings.CopyExporter))
            {
                string message = "The exporter \"{0}\" was not found in the list of exporters, it has been set to \"{1}\".  This is usually caused by changes in references.";
                message = string.Format(message, settings.CopyExporter, "Default");
                yield return new ErrorMessage(message);
                // Skipped if the caller stops enumerating at the message above, which leaves the
                // setting unchanged.
                settings.CopyExporter = "Default";
            }

            if (!DocumentSettings.GetImporters(dataProvider).Contains(settings.PasteImporter))
            {
                string message = "The importer \"{0}\" was not found in the list of importers, it has been set to \"{1}\".  This is usually caused by changes in reference(s).";
                message = string.Format(message, settings.PasteImporter, "Default");
                yield return new ErrorMessage(message);
                settings.PasteImporter = "Default";
            }

        }
    }
}
