using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Checks that the libraries a document references stand in the configured library locations.
    /// The build runs it (MathCommon.LocationValidator); the locations dialog uses ValidateReference on
    /// the members of a library or document file.
    /// </summary>
    public class LocationValidator : IBuildValidator
    {
        private readonly IContentEditor controller;

        public LocationValidator(IContentEditor controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Yields nothing when no document is open or it has no root link. Otherwise each reference
        /// of the root's child is checked.
        /// </summary>
        public IEnumerable<IErrorMessage> Validate()
        {
            if (controller.Doc == null)
                yield break;
            MemberLink doc = controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);
            if (doc == null)
                yield break;
            foreach (MemberLink link in controller.Doc.ActiveLinkList.GetReferences(doc.Child))
            {
                // The document's ToString gives the name used in the messages.
                foreach (string error in ValidateReference(link.Child.Member, controller.Doc.ToString()))
                    yield return new ErrorMessage(error);
            }
        }

        /// <summary>
        /// The errors of a reference to a library whose location is not among the configured locations.
        /// Members that are not library references have none.
        /// </summary>
        public static IEnumerable<string> ValidateReference(Member member, string libraryName)
        {
            var errors = new List<string>();
            // Only MathReference members are checked. With no configuration loaded, nothing is
            // reported.
            if (member is MathReference reference && UICommon.Configuration != null
                && UICommon.Configuration.PelvetroLocations.GetLocation(reference.LibraryId.Key) == null)
            {
                errors.Add(string.Format("{0}: the library {1} is referenced from the location {2}, which is not in the list of library locations.",
                    libraryName, reference.FileName, reference.LibraryId.Key));
            }
            // Always a new list, empty when there are no errors; never null.
            return errors;
        }
    }
}
