/*
 * Checks whether editor commands (closing a file, renaming, deleting, adding a library reference)
 * may proceed, and each check returns a ChangeValidInfo holding any errors or a cancel flag.
 * Initialize must run before ValidReference, which reads references from the stored link list.
 */
using System;
using System.Windows;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController {
	public class CommandValidator {
		/// <summary>
		/// Set only by Initialize and stays null until then.
		/// </summary>
		private MemberLinkList linkList;

        internal CommandValidator( ) {
		}

		internal void Initialize( MemberLinkList linkList ) {
			this.linkList = linkList;
        }

		public ChangeValidInfo ValidateCloseFile( IContentEditor controller ) {
			var doc = controller.Doc;
            var validInfo = new ChangeValidInfo();
			// With no open document there is nothing to save, so the result stays valid.
			if (doc == null) { return validInfo; }
			var saveController = controller.SaveController;
			if (saveController.HasChanged) {
				// Only a Cancelled answer marks the result; any other save outcome lets the close
				// go ahead.
				var result = saveController.SaveWithPrompt( MessageBoxButton.YesNoCancel, null );
				switch (result) {
					case SaveStatus.Cancelled:
						validInfo.Cancelled = true;
						break;
				}
			}
			return validInfo;
		}

		public ChangeValidInfo ValidRename( MemberContainer container, string newName ) {
			var validInfo = new ChangeValidInfo();
			// A non-null result means the name is rejected for this node type and is passed on as
			// the error.
			var error = NameManager.ValidName(newName, container.Member.ExplorerNodeType);
			if (error != null) {
				validInfo.Add(error);
				return validInfo;
			}
			return validInfo;
		}

		public ChangeValidInfo ValidDelete( MemberLink link, bool promptForChildDelete ) {
			var validInfo = new ChangeValidInfo();
			ValidItemDelete(link, validInfo, promptForChildDelete );
			return validInfo;
		}

		public ChangeValidInfo ValidReference(MemberContainer parent, LibraryKey location) {
			var validInfo = new ChangeValidInfo();
			var references = linkList.GetReferences(parent);
			foreach( var r in references ) {
				if( r.Child.Member is MathReference member ) {
					// The key must match exactly while file names compare case-insensitively, so
					// "Lib.dll" and "lib.DLL" count as the same reference.
					if( member.LibraryId.Key == location.Key && member.LibraryId.FileName.ToLower() == location.FileName.ToLower() ) {
						validInfo.Add(new ErrorMessage(string.Format("The reference \"{0}\" is already in the reference list", member.LibraryId.FileName)));
					}
				}

            }
			return validInfo;
		}

		private void ValidItemDelete(MemberLink link, ChangeValidInfo result, bool promptForChildDelete ) {
			switch (link.Child.MemberType) {
				case MemberType.Designer:
				case MemberType.Document:
					// Designer and document members throw here instead of adding an error; all
					// other member types leave the result untouched.
					throw new ApplicationException();
			}
		}

	}
}
