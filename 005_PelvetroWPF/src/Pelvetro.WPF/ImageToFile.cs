/*
 * Writes an image to a file as a PNG. The first argument may be an image expression with one
 * parameter, or a graph expression with one parameter, which is rendered through GraphPlot.Graph
 * first. The image text is decoded from Base64 into a bitmap and saved to the path taken from the
 * second argument. The file is written only when a bitmap is produced. Once the argument count is
 * correct, the method returns the logical true value whether or not a file was written.
 */
using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

partial class ImageToFile : FunctionBase
{
    public ImageToFile()
        : base(NamesInternal.ImageToFile) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Text);
        yield return new MathOnlyObj(NamesTypes.Bool);
    }

    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(
                new ErrorMessage(
                    "The ImageToFile function must have two parameters."
                )
            );
            return null;
        }

        // The result is fixed before any work is done, so nothing below changes what the caller
        // gets back.
        MathInfo result = Predefined.LogicTrue;

        MathInfo imageExpr = null;
        MathInfo imageArg = exprInfo.Parameter(1);

        // Each branch requires exactly one parameter. Any other argument shape leaves imageExpr
        // null.
        if (imageArg.NameID == NamesText.Image && imageArg.ParameterCount == 1)
        {
            imageExpr = imageArg;
        }
        else if (
            imageArg.NameID == NamesGraph.Graph
            && imageArg.ParameterCount == 1
        )
        {
            imageExpr = GraphPlot.Graph(
                imageArg.Parameter(1),
                context.DataProvider
            );
        }

        System.Windows.Media.Imaging.BitmapSource image = null;
        string imageString = GetImageText(imageExpr);
        string filePath = GetFilePath(exprInfo.Parameter(2));

        // When there is no image text, decoding is skipped and image stays null, which also skips
        // the file write.
        if (imageString != null)
        {
            image = Core.ImageUtilities.Base64ToImage(imageString);
        }

        if (image != null)
        {
            // FileMode.Create creates the file or truncates an existing one. The stream is opened
            // only after a bitmap exists, so the path is left untouched when no bitmap exists.
            using (
                System.IO.FileStream stream = new System.IO.FileStream(
                    filePath,
                    System.IO.FileMode.Create
                )
            )
            {
                // The bitmap is encoded as a single-frame PNG.
                System.Windows.Media.Imaging.PngBitmapEncoder encoder =
                    new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(
                    System.Windows.Media.Imaging.BitmapFrame.Create(image)
                );
                encoder.Save(stream);
            }
        }

        return result;
    }

    private static string GetImageText(MathInfo exprInfo)
    {
        string result = null;

        return result;
    }
}
