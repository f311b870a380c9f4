/*
 * Wraps the WPF system clipboard for the application's own data formats. FormatName maps each
 * PelvetroClipboardFormat value to the format string it is stored under. The read methods parse
 * stored XML back into engine objects. GetAllData reads every supported payload at once
 * (expression XML, image and text) and packs them into ClipboardItem and ClipboardList nodes. That
 * is the same tagged shape ClipboardExpressionList consumes when writing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    public static class PelvetroClipboard
    {
        // Note - Removing any of these will cause a breaking change.  Removed ones need to be restored in some form.
        private const string DataFormatPrefix = "Pelvetro.";
        /// <summary>
        /// Readers match payloads by these exact strings; within this class, FormatName is the
        /// accessor other code uses to obtain them.
        /// </summary>
        private const string DataFormat_MemberLink = "Pelvetro.MemberLink";
        private const string DataFormat_ExplorerTreeItem = "Pelvetro.ExplorerTreeItem";
        private const string DataFormat_RenderingEditorTreeItem = "Pelvetro.RETreeItem";
        private const string DataFormat_ExprMoveCmd = "Pelvetro.ExprMoveCmd";
        private const string DataFormat_DragHighlight = "Pelvetro.DragHighlight";
        private const string DataFormat_DragHighlightText = "Pelvetro.DragHighlightText";
        private const string DataFormat_DragInfoXml = "Pelvetro.DragInfoXml";
        private const string DataFormat_MathDispObj = "Pelvetro.MathDispObj";
        private const string DataFormat_Connect = "Pelvetro.Connect";
        private const string DataFormat_RefConnect = "Pelvetro.RefConnect";
        private const string DataFormat_AddLine = "Pelvetro.AddLine";
        private const string DataFormat_Expression = "Pelvetro.Expression";
        private const string DataFormat_DragExpressions = "Pelvetro.DragExpressions";
        private const string DataFormat_ObjectModuleNamespaceXml = "Pelvetro.ObjectModuleNamespaceXml";
        private const string DataFormat_ObjectModuleItemXml = "Pelvetro.ObjectModuleItemXml";

        // Restrictions
        public const int MaxExpressionCount = 20;

        //***** Format functions *****
        public static string FormatName(PelvetroClipboardFormat format)
        {
            // Text maps to the standard WPF text format rather than a prefixed name. Any value not
            // listed here, Image included, throws NotImplementedException.
            switch (format)
            {
                case PelvetroClipboardFormat.MemberLink:
                    return DataFormat_MemberLink;
                case PelvetroClipboardFormat.ExplorerTreeItem:
                    return DataFormat_ExplorerTreeItem;
                case PelvetroClipboardFormat.RenderingEditorTreeItem:
                    return DataFormat_RenderingEditorTreeItem;
                case PelvetroClipboardFormat.ExprMoveCmd:
                    return DataFormat_ExprMoveCmd;
                case PelvetroClipboardFormat.DragHighlight:
                    return DataFormat_DragHighlight;
                case PelvetroClipboardFormat.DragHighlightText:
                    return DataFormat_DragHighlightText;
                case PelvetroClipboardFormat.DragInfoXml:
                    return DataFormat_DragInfoXml;
                case PelvetroClipboardFormat.MathDispObj:
                    return DataFormat_MathDispObj;
                case PelvetroClipboardFormat.Connect:
                    return DataFormat_Connect;
                case PelvetroClipboardFormat.RefConnect:
                    return DataFormat_RefConnect;
                case PelvetroClipboardFormat.AddLine:
                    return DataFormat_AddLine;
                case PelvetroClipboardFormat.Expression:
                    return DataFormat_Expression;
                case PelvetroClipboardFormat.DragExpressions:
                    return DataFormat_DragExpressions;
                case PelvetroClipboardFormat.ObjectModuleNamespace:
                    return DataFormat_ObjectModuleNamespaceXml;
                case PelvetroClipboardFormat.ObjectModuleItem:
                    return DataFormat_ObjectModuleItemXml;
                case PelvetroClipboardFormat.Text:
                    return DataFormats.Text;
                default:
                    throw new System.NotImplementedException();
            }
        }

        //***** Other static functions *****
        public static bool ContainsData(PelvetroClipboardFormat format)
        {
            // Text and Image use the clipboard's built-in checks for those standard formats. Every
            // other value goes through FormatName, so a value it doesn't map throws here as well.
            switch (format)
            {
                case PelvetroClipboardFormat.Text:
                    return Clipboard.ContainsText();
                case PelvetroClipboardFormat.Image:
                    return Clipboard.ContainsImage();
                default:
                    return Clipboard.ContainsData(FormatName(format));
            }
        }
        public static string GetXml(PelvetroClipboardFormat format)
        {
            // Returns null when the format is absent; otherwise the stored data is cast to string.
            if (!ContainsData(format))
                return null;
            return (string)Clipboard.GetData(FormatName(format));
        }
        public static MathOnlyObj GetExpression()
        {
            // Only the Pelvetro.Expression format is checked, and null is returned when it is
            // absent.
            IDataObject data = Clipboard.GetDataObject();
            if (!data.GetDataPresent(DataFormat_Expression))
                return null;

            return BuildExpression(data);
        }
        public static MathOnlyObj BuildExpression(IDataObject data)
        {
            // Parses the stored XML, rebuilds the expression from its "MathOnlyObj" element, then
            // clears any highlight carried in the copied tree. XMLHelper.FileVersion is static and
            // stays at 2 after this call.
            XDocument xdoc = System.Xml.Linq.XDocument.Parse((string)data.GetData(DataFormat_Expression));
            XMLHelper.FileVersion = 2;
            MathOnlyObj expr = XMLHelper.BuildObject<MathOnlyObj>(XMLHelper.GetElement("MathOnlyObj", xdoc));
            expr.ClearHighlight();
            return expr;
        }
        public static ObjectModuleNamespace GetObjectModuleNamespace()
        {
            // Unlike expressions, these readers take the document's first node as the root
            // element, and they read without first checking that the format is present.
            XDocument xdoc = System.Xml.Linq.XDocument.Parse((string)Clipboard.GetData(PelvetroClipboard.DataFormat_ObjectModuleNamespaceXml));
            return XMLHelper.BuildObject<ObjectModuleNamespace>(xdoc.FirstNode as XElement);
        }
        public static ObjectModuleItem GetObjectModuleItem()
        {
            XDocument xdoc = System.Xml.Linq.XDocument.Parse((string)Clipboard.GetData(PelvetroClipboard.DataFormat_ObjectModuleItemXml));
            return XMLHelper.BuildObject<ObjectModuleItem>(xdoc.FirstNode as XElement);
        }
        /// <summary>
        /// Returns a ClipboardList with one ClipboardItem per available payload, each holding a tag
        /// and a payload, in the order Expression, Image, Text. Example: if the clipboard holds
        /// only text, the single ClipboardItem is returned instead of a list. If nothing is
        /// available, an empty ClipboardList comes back.
        /// </summary>
        public static MathOnlyObj GetAllData(ITypeComparer typeComparer)
        {
            ISymComparer eq = new CompareExecutableAndSettingsAndRegions(typeComparer);

            MathOnlyObj retVal = new MathOnlyObj(NamesClipboard.ClipboardList);

            IDataObject data = Clipboard.GetDataObject();

            if (data != null && (data.GetDataPresent(DataFormat_Expression)))
            {
                XDocument xdoc = System.Xml.Linq.XDocument.Parse((string)data.GetData(DataFormat_Expression));
                XMLHelper.FileVersion = 2;
                MathOnlyObj clipboardExpr = XMLHelper.BuildObject<MathOnlyObj>(XMLHelper.GetElement("MathOnlyObj", xdoc));

                MathOnlyObj parsedExpression = new MathOnlyObj(NamesClipboard.ClipboardItem);
                parsedExpression.Add(new MathOnlyObj(NamesClipboard.Expression));
                parsedExpression.Add(clipboardExpr);
                retVal.Add(parsedExpression);
            }

            BitmapSource bitmapSource = Clipboard.GetImage();
            if (bitmapSource != null)
            {
                // The bitmap is stored as a base64 image expression sized by the bitmap's width.
                MathOnlyObj clipboardImage = MathCommon.NewImage(ImageUtilities.ImageToBase64(bitmapSource), bitmapSource.Width);

                MathOnlyObj parsedImage = new MathOnlyObj(NamesClipboard.ClipboardItem);
                parsedImage.Add(new MathOnlyObj(NamesClipboard.Image));
                parsedImage.Add(clipboardImage);
                retVal.Add(parsedImage);
            }

            string rawData = Clipboard.GetText();
            // Characters XMLHelper treats as invalid XML are stripped before tokenizing. The null
            // and empty check that follows runs on the stripped string.
            rawData = RemoveInvalidXmlChars(rawData);

            if (rawData != null && rawData.Length > 0)
            {
                MathOnlyObj clipboardText = MathCommon.Tokenize(rawData);

                MathOnlyObj parsedText = new MathOnlyObj(NamesClipboard.ClipboardItem);
                parsedText.Add(new MathOnlyObj(NamesClipboard.Text));
                parsedText.Add(clipboardText);
                retVal.Add (parsedText);
            }

            // A list holding a single item is unwrapped to that ClipboardItem.
            if (retVal.ParameterCount == 1)
                retVal = retVal.Parameter(1);

            return retVal;
        }
        private static string RemoveInvalidXmlChars(string text)
        {
            // Remove an invalid XMLChars from the clipboard.  
            return XMLHelper.RemoveInvalidXmlChars(text);
        }
    }
}
