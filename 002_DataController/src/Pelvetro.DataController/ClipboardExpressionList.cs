/*
 * Collects expressions queued for copying and turns them into a WPF DataObject. The DataObject can
 * carry up to three payloads: serialized expression XML, plain text and a bitmap. Queued entries
 * are ClipboardItem pairs of a format tag and a payload, or ClipboardList nodes that nest such
 * pairs; GetFormatItems walks them to pull out every payload for one tag. BuildDataObject
 * assembles the formats through GetClipboardExpr and then empties the queue, so each batch of
 * AddClipboardExpression calls is written out once. GetBitmapSource also turns graph or image
 * expressions into bitmaps for other callers.
 */
using Pelvetro.Engine;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Pelvetro.DataController
{
    public class ClipboardExpressionList
    {
        private readonly IDataProvider dataProvider;
        /// <summary>
        /// Queue of entries waiting to be written; AddClipboardExpression fills it, and Clear or
        /// every BuildDataObject call empties it.
        /// </summary>
        private readonly List<MathOnlyObj> toClipboard = new List<MathOnlyObj>();
        public ClipboardExpressionList(IDataProvider dataProvider)
        { 
            this.dataProvider = dataProvider;
        }
        /// <summary>
        /// A graph is first type-inferred and plotted, and the plot result is then searched for
        /// embedded base64 image text; an image expression is searched directly. The result is null
        /// for any other expression, or when no image text is found.
        /// </summary>
        public static BitmapSource GetBitmapSource(MathOnlyObj expr, IObjectDataProvider dataProvider)
        {
            if (expr.NameID == NamesGraph.Graph)
            {
                MathInfo info = TypeInferencer.Inference(expr, dataProvider.TypeComparer);

                MathOnlyObj graphCopyResult = new MathOnlyObj(GraphPlot.Graph(info, dataProvider));

                string imageText = GetImageText(graphCopyResult);
                if (imageText != null)
                    return ImageUtilities.Base64ToImage(imageText);
            }
            else if (expr.NameID == NamesText.Image)
            {
                string imageText = GetImageText(expr);
                if (imageText != null)
                    return ImageUtilities.Base64ToImage(imageText);
            }

            return null;
        }
        /// <summary>
        /// Descends recursively to the image content. An image rendering definition or a
        /// one-argument image continues with parameter 1, and a property list continues with its
        /// first zero-argument ImageContent entry. Such an entry yields its properties text; any
        /// other shape gives null.
        /// </summary>
        private static string GetImageText(MathOnlyObj expr)
        {
            if (NamesRenderingDefinition.IsImage(expr))
            {
                return GetImageText(expr.Parameter(1));
            }
            else if (expr.NameID == NamesText.Image && expr.ParameterCount == 1)
            {
                return GetImageText(expr.Parameter(1));
            }
            else if (expr.NameID == NamesProperties.Properties)
            {
                foreach (MathOnlyObj nxt in expr)
                {
                    if (nxt.NameID == NamesProperties.ImageContent && nxt.ParameterCount == 0)
                        return GetImageText(nxt);
                }
            }
            else if (expr.NameID == NamesProperties.ImageContent && expr.ParameterCount == 0)
            {
                return expr.Properties.GetText();
            }

            return null;
        }
        public bool HasClipboardData
        {
            get { return toClipboard.Count > 0; }
        }
        public void AddClipboardExpression(MathOnlyObj expr)
        {
            // A ClipboardList is unpacked one level so its children are queued individually; any
            // lists nested in those children are walked later by GetFormatItems.
            if (expr.NameID == NamesClipboard.ClipboardList)
            {
                foreach (MathOnlyObj nxt in expr)
                    toClipboard.Add(nxt);
            }
            else
            {
                toClipboard.Add(expr);
            }
        }
        public void Clear()
        {
            toClipboard.Clear();
        }
        /// <summary>
        /// Maps a format key to the payload built for it. It returns null rather than an empty
        /// dictionary when no queued entry supplies any format, and BuildDataObject treats that as
        /// nothing to copy.
        /// </summary>
        private Dictionary<string, MathOnlyObj> GetClipboardExpr()
        {
            Dictionary<string, MathOnlyObj> ret = new Dictionary<string, MathOnlyObj>();

            // The multi-item list is tried first, and BuildExpressionList gives null for zero or
            // one expression; only then is the single first expression used, so "Expression" is
            // added at most once.
            MathOnlyObj exprList = BuildExpressionList();
            if (exprList != null)
                ret.Add("Expression", exprList);
            else
            {
                MathOnlyObj expr = BuildExpression();
                if (expr != null)
                    ret.Add("Expression", expr);
            }

            MathOnlyObj textExpr = BuildTextExpr();
            if (textExpr != null)
                ret.Add("Text", textExpr);

            MathOnlyObj imageExpr = BuildImageExpr();
            if (imageExpr != null)
                ret.Add("Image", imageExpr);

            // Check if empty
            if (ret.Count > 0)
                return ret;

            return null;
        }
        /// <summary>
        /// Gathers the Expression payloads of all queued entries into one content list. Example:
        /// two queued items each carrying an Expression give a list of two, while one item gives
        /// null, so the caller falls back to BuildExpression.
        /// </summary>
        private MathOnlyObj BuildExpressionList()
        {
            MathOnlyObj exprList = new MathOnlyObj(NamesRegions.ContentList);
            foreach (MathOnlyObj nxt in toClipboard)
            {
                foreach (MathOnlyObj item in GetFormatItems(NamesClipboard.Expression, nxt))
                    exprList.Add(item);
            }
            if (exprList.ParameterCount <= 1)
                return null;
            return exprList;

        }
        private MathOnlyObj BuildExpression()
        {
            foreach (MathOnlyObj nxt in toClipboard)
            {
                MathOnlyObj ret = GetFormatItems(NamesClipboard.Expression, nxt).FirstOrDefault();
                if (ret != null)
                    return ret;
            }
            return null;
        }
        /// <summary>
        /// Only the first Image payload found in queue order is used; later images are ignored.
        /// </summary>
        private MathOnlyObj BuildImageExpr()
        {
            foreach (MathOnlyObj nxt in toClipboard)
            {
                MathOnlyObj ret = GetFormatItems(NamesClipboard.Image, nxt).FirstOrDefault();
                if (ret != null)
                    return ret;
            }
            return null;
        }
        /// <summary>
        /// Text payloads from all entries are combined into one list. With exactly one, that
        /// payload is returned unwrapped, and with none the result is null.
        /// </summary>
        private MathOnlyObj BuildTextExpr()
        {
            MathOnlyObj exprList = new MathOnlyObj(NamesRegions.ContentList);

            foreach (MathOnlyObj nxt in toClipboard)
            {
                foreach (MathOnlyObj item in GetFormatItems(NamesClipboard.Text, nxt))
                    exprList.Add(item);
            }

            if (exprList.ParameterCount > 1)
                return exprList;
            else if (exprList.ParameterCount == 1)
                return exprList.Parameter(1);
            else
                return null;
        }
        /// <summary>
        /// Lazily yields each payload whose tag matches format. A ClipboardItem counts only with
        /// exactly two parameters (tag, then payload), and a ClipboardList needs at least one child
        /// and is searched recursively in order. Any other shape yields nothing.
        /// </summary>
        private static IEnumerable<MathOnlyObj> GetFormatItems(int format, MathOnlyObj clipboardExpr)
        {
            if (clipboardExpr.NameID == NamesClipboard.ClipboardItem && clipboardExpr.ParameterCount == 2)
            {
                if (clipboardExpr.Parameter(1).NameID == format)
                    yield return clipboardExpr.Parameter(2);
            }
            else if (clipboardExpr.NameID == NamesClipboard.ClipboardList && clipboardExpr.ParameterCount > 0)
            {
                foreach (MathOnlyObj nxt in clipboardExpr)
                {
                    foreach (MathOnlyObj item in GetFormatItems(format, nxt))
                        yield return item;
                }
            }
        }
        public DataObject BuildDataObject()
        {
            Dictionary<string, MathOnlyObj> items = GetClipboardExpr();
            if (items == null)
            {
                // The queue is cleared even when nothing was built, so entries that produced no
                // format don't carry over into the next copy.
                toClipboard.Clear();
                return null;
            }

            DataObject data = new DataObject();
            foreach (string format in items.Keys)
            {
                MathOnlyObj expr = items[format];
                // A one-element ClipboardList wrapper is unwrapped before conversion.
                if (expr.NameID == NamesClipboard.ClipboardList && expr.ParameterCount == 1)
                    expr = expr.Parameter(1);

                switch (format)
                {
                    case "Expression":
                        // ItemList nodes anywhere in the tree are renamed to ContentList before
                        // flattening and XML serialization. The string is stored under the
                        // Pelvetro.Expression format that PelvetroClipboard reads back.
                        ConvertItemListsToContentLists(expr);
                        expr.Flatten(dataProvider.TypeComparer, false);
                        string exprCopyText = expr.ToXml().ToString();
                        data.SetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Expression), exprCopyText);
                        break;
                    case "ExpressionList":
                        throw new System.NotImplementedException();
                    case "Text":
                        string textCopyText = expr.ToText();
                        // ToText can give null, in which case no text format is set.
                        if (textCopyText != null)
                            data.SetText(textCopyText);
                        break;
                    case "Image":
                        BitmapSource copyImage = GetBitmapSource(expr, dataProvider);
                        if (copyImage != null)
                            data.SetImage(copyImage);
                        break;
                    default:
                        string otherCopyText = expr.ToText();
                        // Any other key is used directly as the clipboard format name, with the
                        // expression's text as data.
                        data.SetData(format, otherCopyText);
                        break;
                }
            }

            // Clearing after a build makes each batch one-shot; callers must add expressions again
            // before building another DataObject.
            toClipboard.Clear();

            return data;
        }
        /// <summary>
        /// Renames in place, depth-first, covering the root and every descendant.
        /// </summary>
        private void ConvertItemListsToContentLists(MathOnlyObj expr)
        {
            if (expr.NameID == NamesActiveDotRegions.ItemList)
                expr.Rename(NamesActiveDotRegions.ContentList);

            foreach (MathOnlyObj nxt in expr)
                ConvertItemListsToContentLists(nxt);
        }
    }
}
