/*
 * Enumerates clipboard data kinds, covering links, expressions, drag payloads, tree items, object
 * module entries, text and images.
 */
namespace Pelvetro.DataController
{
	public enum PelvetroClipboardFormat
	{
		MemberLink,
		ExprMoveCmd,
		DragHighlight,
		DragHighlightText,
		MathDispObj,
		Connect,
		RefConnect,
		AddLine,
		DragExpressions,
		Expression,
		ExplorerTreeItem,
		RenderingEditorTreeItem,
		ObjectModuleItem,
		ObjectModuleNamespace,
		DragInfoXml,
		Text,
		Image
	}
}
