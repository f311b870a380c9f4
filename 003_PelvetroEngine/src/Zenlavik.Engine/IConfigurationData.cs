/*
 * Exposes configuration values and two settable toggles, records the current file, and resolves or
 * validates library versions, returning either an identifier or a list of error messages.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public interface IConfigurationData
    {
        string InitialDocumentPath { get; }
        long MaxCacheSize { get; }

        bool DefaultTypeInferencing { get; set; }
        bool EnableTypeErrorFix { get; set; }
        
        void SetCurrentFile(SymFileInfo fileInfo);

        LibraryIdentifier GetLibraryIdentifier(LibraryKey locationId, LocationVersionList versions);
        IEnumerable<IErrorMessage> ValidateVersions(LocationVersionList versions);
    }
}
