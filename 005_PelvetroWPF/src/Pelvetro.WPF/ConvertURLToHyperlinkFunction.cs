/*
 * Turns a single text argument holding an absolute URL into a Hyperlink expression. The call
 * blocks while the page at that URL is downloaded and its title element is read, and the result is
 * type-inferred. A non-text argument, or text that does not parse as an absolute URI, gives null
 * with no error. An exception raised while the result is being built is reported to the context,
 * and the method again returns null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

class ConvertURLToHyperlinkFunction : FunctionBase
{
    public ConvertURLToHyperlinkFunction() :
        base(NamesInternal.ConvertURLToHyperlink)
    {
    }
    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Object);
    }

    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(
                new ErrorMessage(
                "The ConvertURLToReference function must have one parameter.")

            );
            return null;
        }
        try
        {
            MathInfo expr = exprInfo.Parameter(1);
            // Only an argument whose head is the text name is considered. Any other argument skips
            // to the final null return.
            if (expr.NameID == NamesText.Text)
            {
                if (Uri.TryCreate(expr.GetText(),
                    UriKind.Absolute, out Uri refUri))
                {
                    // Task.Run starts the async method without the caller's synchronization
                    // context. The blocking Wait therefore does not wait on a continuation that
                    // needs the thread it is blocking.
                    Task<string> title = Task.Run(()=>GetTitleFromUrl(refUri));
                    title.Wait();
                    MathOnlyObj titleExpr = MathCommon.NewText(title.Result);
                    MathOnlyObj refExpr = MathCommon.NewText(refUri.ToString());

                    // The Hyperlink children are ordered with the title first and the URI text
                    // second. Consumers that read the children by position depend on this order.
                    return TypeInferencer.Inference(new MathOnlyObj(NamesCore.Hyperlink)
                        {
                            titleExpr, refExpr
                        },
                        context.TypeComparer);
                }
            }

        }
        catch (Exception e)
        {
            // Any exception that escapes from this point is reported as an error, and the method
            // falls through to return null.
            context.AddError(new ErrorMessage("Error in ConvertURLToHyperlink: "+e.Message));
        }

        return null;
    }
    /// <summary>
    /// Never throws. If the request or parse fails, or the page has no title element, it returns
    /// "(?)", so the hyperlink is still built with that placeholder as its title.
    /// </summary>
    private static async Task<string> GetTitleFromUrl(Uri url)
    {
        try
        {
            using (HttpClient client = new HttpClient())
            {
                var htmlContent = await client.GetStringAsync(url);
                var doc = new HtmlDocument();
                doc.LoadHtml(htmlContent);
                // The XPath "//title" picks the first title element anywhere in the document, not
                // just inside the head.
                var titleNode = doc.DocumentNode.SelectSingleNode("//title");
                return titleNode != null ? titleNode.InnerText : "(?)";
            }
        }
        catch (Exception)
        {
            return "(?)";
        }
    }
}
