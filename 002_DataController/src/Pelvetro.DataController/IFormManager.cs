/*
 * UI shell contract for closing the window or its documents, setting the title from file info, and
 * showing forms, searches and dialogs. It also views or closes containers and saves or loads the
 * screen layout as a file or a string.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public interface IFormManager
    {
        void Close();
        void CloseDocuments(bool clear);
        void SetTitle(SymFileInfo fileInfo, bool changed = false);
        void ShowForm(string contentId);
        void ObjectBrowserSearch(string objectName);
        void ShowFindReplace(FindReplaceMode mode,MathOnlyObj findExpr);
        void ShowReferenceSearch(MathOnlyObj refSearchExpr);
        /// <summary>
        /// updateRendering defaults to true, so callers opt out explicitly.
        /// </summary>
        void ViewContainer(MemberContainer container, bool updateRendering = true);
        void CloseContainer(MemberContainer container);
        void ShowAboutBox();
        void ShowSendFeedback();
        void ShowLibraryLocationsDialog();
        void ShowOptionsDialog();
        void ShowDocumentOptionsDialog();
        void SaveScreenLayout(string fileName);
        void LoadScreenLayoutFromSetting(string screenLayout);
        string GetScreenLayoutString();
    }

}
