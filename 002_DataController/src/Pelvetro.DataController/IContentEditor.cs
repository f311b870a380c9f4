/*
 * Editor contract over the open document. It covers opening, creating and closing files, loading
 * libraries, adding and deleting container and reference links, renaming, notation updates and
 * builds. It also gives access to the command validator, index manager and save controller.
 */
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    public interface IContentEditor : IDataProvider, IObjectDataProvider
    {
        CommandValidator CommandValidator { get; }
        IndexManager IndexManager { get; }
        SaveController SaveController { get; }
        void OpenFile(string fileName);
        void NewFile(string fileName);
        void CloseFile();
        void LoadLibraries(List<MemberLink> newLibraries);
        /// <summary>
        /// Returns the link created for the member added under the parent.
        /// </summary>
        MemberLink AddContainer(MemberContainer parent, Member member);
        void DeleteLink(MemberLink link);
        void ChangeName(MemberContainer container, string newName);
        MemberLink AddReference(MemberContainer parent, LibraryKey locationId);
        void DeleteReference(MemberLink referenceLink);
        void RenameNotation(MemberContainer container, string newName);
        void UpdateAssignedNotation(MemberContainer container, int notationNameId);
        void BuildCode(BuildType whichBuild);
    }
}
