/*
 * Supplies internal functions for the expression engine, each a FunctionBase subclass that passes
 * a NamesInternal name to its base. WPFBuiltInFunctions.GetFunctions lazily yields new instances
 * of eight functions. Each Execute shown here first checks the parameter count; on a mismatch it
 * records an ErrorMessage in the context and returns null. It then reads arguments with 1-based
 * Parameter indexes and builds a MathInfo through the context's TypeComparer and DataProvider,
 * MathCommon or GraphPlot.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using Zenlavik.DataController;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media.Animation;
using System.Linq;
using Zenlavik.Core;

namespace Zenlavik.WPF
{
    public static class WPFBuiltInFunctions
    {
        /// <summary>
        /// Every yield constructs a new instance, so a fresh set of function objects is built each
        /// time the sequence is enumerated.
        /// </summary>
        public static IEnumerable<IInternalFunction> GetFunctions()
        {
            yield return new BuildTextFunction();
            yield return new GetTypeDefinitionFunction();
            yield return new RenderGraphFunction(); 
            yield return new RenderingNamesFunction();
            yield return new AppendFunction();
            yield return new SubstringFunction();
            yield return new TextLengthFunction();
            yield return new ConvertURLToHyperlinkFunction();
        }
    }

    class BuildTextFunction : FunctionBase
    {
        public BuildTextFunction()
            : base(NamesInternal.BuildText)
        {
        }

        /// <summary>
        /// Lists one entry for each parameter that Execute checks, followed by one more entry: here
        /// two parameters, then Text.
        /// </summary>
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.ClassName);
            yield return new MathOnlyObj(NamesTypes.Text);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The BuildText function must have two parameters."));
                return null;
            }

            // Parameters are 1-based: with a count of two, Parameter(1) and Parameter(2) are the
            // two arguments.
            var arg1 = exprInfo.Parameter(1);
            var arg2 = exprInfo.Parameter(2);

            // The second argument becomes the single child of a stylesheet class object, while the
            // first argument contributes only the name text looked up from its NameID.
            var cssExpr = new MathOnlyObj(NamesStyleSheets.Class)
            {
                new MathOnlyObj(arg2)
            };

            var result = MathCommon.BuildText(MathCommon.NameList.GetName(arg1.NameID), cssExpr);
            // The built text goes through type inference with the context's comparer before it is
            // returned.
            return TypeInferencer.Inference(result, context.TypeComparer);
        }
    }

    class GetTypeDefinitionFunction : FunctionBase
    {
        public GetTypeDefinitionFunction()
            : base(NamesInternal.GetTypeDefinition)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Declaration);
            yield return new MathOnlyObj(NamesTypes.TypeDefinition);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The GetTypeDefinition function must have two parameters."));
                return null;
            }

            var arg1 = exprInfo.Parameter(1);

            // We are ignoring the second value
            return context.TypeComparer.GetTypeDefinition(arg1, details);
        }
    }

    /// <summary>
    /// Saves an image to a file
    /// </summary>
    partial class ImageToFile : FunctionBase
    {
        public ImageToFile()
            : base(NamesInternal.ImageToFile)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Text);
            yield return new MathOnlyObj(NamesTypes.Text);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The ImageToFile function must have two parameters."));
                return null;
            }

            var result = Predefined.LogicTrue;
            MathInfo image; // The image to save

            var arg1 = exprInfo.Parameter(1);
            // The first argument is used as is when it is an Image call with one parameter. A
            // Graph call with one parameter is rendered through GraphPlot.Graph with the context's
            // data provider. Anything else leaves image null.
            if (arg1.NameID == NamesText.Image && arg1.ParameterCount == 1)
                image = arg1;
            else if (arg1.NameID == NamesGraph.Graph && arg1.ParameterCount == 1)
                image = DataController.GraphPlot.Graph(arg1.Parameter(1), context.DataProvider);
            else
                image = null;

            BitmapSource imageSource = null;

            var imageText = GetImageText(image);
            var filePath = GetFilePath(exprInfo.Parameter(2));
            if (imageText != null)
                imageSource = ImageUtilities.Base64ToImage(imageText);

            if (imageSource != null)
            {
                // FileMode.Create replaces any existing file at the path, and the bitmap is
                // encoded as a single PNG frame.
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(imageSource));
                    encoder.Save(stream);
                }
            }

            // The result is LogicTrue on every path past the parameter check.
            return result;
        }

        private string GetImageText(MathInfo exprInfo)
        {
            return null;
        }
    }

    class RenderGraphFunction : FunctionBase
    {
        public RenderGraphFunction()
            : base(NamesInternal.RenderGraph)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Text);
            yield return new MathOnlyObj(NamesTypes.Text);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage(
                    $"The RenderGraph function must have one parameter."));
                return null;
            }

            // Rendering is delegated to GraphPlot.Graph with the single argument and the context's
            // data provider.
            return GraphPlot.Graph(exprInfo.Parameter(1), context.DataProvider);
        }

    }

    class RenderingNamesFunction : FunctionBase
    {
        public RenderingNamesFunction()
            : base(NamesInternal.RenderingNames)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Object);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage(
                    $"The RenderingNames function must have one parameter."));
                return null;
            }

            var arg1 = exprInfo.Parameter(1);

            // The cast throws InvalidCastException if the context's DataProvider is not an
            // IDataProvider.
            var provider = (IDataProvider) context.DataProvider;
            MathObjectDefinition definition = provider.GetObjectDefinition(arg1);
            // When no definition matches the argument directly, the first definition under the
            // same name whose type definition has the same parameter count is used. For a
            // three-parameter argument, a two-parameter definition is skipped and the first
            // three-parameter one is chosen.
            if (definition == null)
            {
                // Search list using object def parameter count
                var otypeList = provider.GetObjectDefinitionList(arg1.NameID);
                if (otypeList != null)
                    foreach (var d in otypeList.Items)
                        if (d.TypeDefinition.ParameterCount == arg1.ParameterCount)
                        {
                            definition = (MathObjectDefinition) d;
                            break;
                        }
            }

            var nmSet = new List<MathInfo>();
            if (definition != null)
            {
                // Look into rendering of the object
                foreach (var item in definition.ModuleItems)
                {
                    // Every rendering group of every module item of the definition is checked, and
                    // matches go into a plain list, so the same name can appear more than once.
                    foreach (var rendering in item.ObjectItem.Groups)
                    {
                        var rDefExpr = rendering.RenderingDefinitionExpr;

                        // Add the name of each rendering definition that fits the parameter count
                        if (rDefExpr.IsRenderingDefinition() && HasRendering(rendering, arg1.ParameterCount))
                        {
                            // The value collected is the first parameter of the rendering
                            // definition expression, after type inference with the provider's
                            // comparer.
                            var nm = TypeInferencer.Inference(rDefExpr.Parameter(1), provider.TypeComparer);
                            nmSet.Add(nm);
                        }
                    }
                }
            }
            // The names are returned as a List object ordered by their name text. When nothing was
            // found, including when no definition exists, null is returned without adding an
            // error.
            if (nmSet.Count > 0)
                return new MathInfo(NamesCode.List, nmSet.OrderBy(item => MathCommon.NameList.GetName(item.NameID)),
                    null, Predefined.TypeObject, context.TypeComparer);

            return null;
        }

        /// <summary>
        /// A group qualifies when its definition expression is RenderingDefinition1. It also
        /// qualifies when any item is a list object and the argument has more than one parameter,
        /// or when any item's parameter count equals the argument's. Example: for a one-parameter
        /// argument, items with two and three parameters plus a list object give false.
        /// </summary>
        private bool HasRendering(RenderingGroupDefinition group, int parameterCount)
        {
            if (group.RenderingDefinitionExpr.NameID == NamesObjectDefinition.RenderingDefinition1)
                return true;

            foreach (var d in group.Items)
            {
                if (d.IsListObject && parameterCount > 1)
                    return true;

                if (d.ParameterCount == parameterCount)
                    return true;
            }

            return false;
        }
    }
}
