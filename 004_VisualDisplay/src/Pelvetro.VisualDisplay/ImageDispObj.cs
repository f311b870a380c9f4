/*
 * Displays a bitmap decoded from base64 text in a rendering expression. ImageSize picks the
 * display size: both width and height from the properties, the missing one derived from the
 * image's aspect ratio, or the image's native size when neither is given. The decode runs
 * synchronously on the application's dispatcher, and when there is no current application it is
 * skipped, leaving Image null and the sizes 0. CalculateSize scales the image size, pads it by
 * ExtraSize and marks the object for repositioning. ToExpression returns a copy of the stored
 * rendering expression.
 */
using Pelvetro.Engine;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Pelvetro.VisualDisplay
{
    // Determines the display size of an image from the width and height properties
    // of a rendering expression and the aspect ratio of the image.
    internal class ImageSize
    {
        /// <summary>
        /// Null means the property was not given.
        /// </summary>
        public double? Width;
        public double? Height;

        /// <summary>
        /// Width and height are read only when the expression has exactly one parameter, and that
        /// parameter is an Image with exactly one parameter.
        /// </summary>
        public ImageSize(BitmapSource image, MathOnlyObj renderingExpr)
        {
            // get width and/or height from renderingExpr
            if (renderingExpr.ParameterCount == 1)
            {
                MathOnlyObj imageExpr = renderingExpr.Parameter(1);
                if (imageExpr.NameID == NamesText.Image && imageExpr.ParameterCount == 1)
                {
                    BuildImageProperties(imageExpr.Parameter(1));
                }
            }

            // here to make the program behave predictably
            double aspect = 1.0;

            if (image != null)
            {   // calculate aspect ratio
                // For a 200 by 100 image the aspect ratio is 2.
                aspect = image.Width / image.Height;
            }

            if ((!Width.HasValue) || (!Height.HasValue))
            {
                // With an aspect ratio of 2, a Width of 50 gives a Height of 25, and a Height of
                // 40 gives a Width of 80. When both are given, they are used as they are.
                if (Width.HasValue)
                {
                    // calculate height from width and aspect ratio
                    Height = Width.Value / aspect;
                }
                else if (Height.HasValue)
                {
                    // calculate width from height and aspect ratio
                    Width = Height.Value * aspect;
                }
                else
                {
                    // set to the native size of the image
                    Width = image.Width;
                    Height = image.Height;
                }
            }
        }

        /// <summary>
        /// Nested Properties lists are walked recursively, and a later Width or Height overwrites
        /// an earlier one.
        /// </summary>
        private void BuildImageProperties(MathOnlyObj imagePropExpr)
        {
            if (imagePropExpr.NameID == NamesProperties.Properties)
            {
                foreach (MathOnlyObj property in imagePropExpr)
                {
                    BuildImageProperties(property);
                }
            }
            else if (imagePropExpr.NameID == NamesProperties.Width && imagePropExpr.ParameterCount == 1)
            {
                Width = MathCommon.GetReal(imagePropExpr.Parameter(1));
            }
            else if (imagePropExpr.NameID == NamesProperties.Height && imagePropExpr.ParameterCount == 1)
            {
                Height = MathCommon.GetReal(imagePropExpr.Parameter(1));
            }
        }
    }

    public class ImageDispObj : MathDispObj
    {
        // the Scale setting (as result of a zoom) does not apply to the image itself, but to the imageprop's size
        public BitmapSource Image;
        /// <summary>
        /// An offset of 2 on each side matches the ExtraSize of 4 added to the object's size.
        /// </summary>
        public double XImagePos => 2;
        public double YImagePos => 2;
        public double XImageSize { get; private set; }
        public double YImageSize { get; private set; }
        private readonly MathOnlyObj imageExpr;

        public ImageDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter,
                            PaintObj parentObj)
        {
            ParentObj = parentObj;
            // A copy of the expression is kept for ToExpression.
            imageExpr = new MathOnlyObj(renderingExpr);
            // Invoke waits for BuildImage to finish before the style and properties are applied.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                BuildImage(renderingExpr);
            });
            styleSettings.Update(renderingExpr, classConverter);
            MathOnlyObj propertyExpr = renderingExpr.Parameter(2);
            FromRenderingDefinitionProperties(propertyExpr);
        }

        public ImageDispObj(ImageDispObj original)
        {
            // The clone shares the stored expression and the decoded bitmap with the original;
            // ToExpression copies the expression before handing it out.
            imageExpr = original.imageExpr;
            Application.Current?.Dispatcher.Invoke(() =>
            {
                CopyImage(original);
            });
        }

        private void BuildImage(MathOnlyObj renderingExpr)
        {
            string sourceString = GetImageText(renderingExpr);
            // When there is no source text or decoding yields nothing, a 10 by 10 placeholder size
            // is used.
            Image = sourceString != null ? ImageUtilities.Base64ToImage(sourceString) : null;
            if (Image != null)
            {
                ImageSize imageSize = new ImageSize(Image, renderingExpr);
                XImageSize = imageSize.Width.Value;
                YImageSize = imageSize.Height.Value;
            }
            else
            {
                XImageSize = 10;
                YImageSize = 10;
            }
        }

        /// <summary>
        /// Unwraps recursively: an image definition or an Image(x) leads to its first parameter; a
        /// Properties list leads to its first parameterless ImageContent; and an ImageContent
        /// returns the text of its properties. Anything else gives null.
        /// </summary>
        private string GetImageText(MathOnlyObj expr)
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
                foreach (MathOnlyObj property in expr)
                {
                    if (property.NameID == NamesProperties.ImageContent && property.ParameterCount == 0)
                    {
                        return GetImageText(property);
                    }
                }
            }
            else if (expr.NameID == NamesProperties.ImageContent && expr.ParameterCount == 0)
            {
                return expr.Properties.GetText();
            }
            return null;
        }

        private void CopyImage(ImageDispObj original)
        {
            Image = original.Image;
            XImageSize = original.XImageSize;
            YImageSize = original.YImageSize;
        }

        public override void Shutdown()
        {
            Image = null;
            base.Shutdown();
        }

        public const int ExtraSize = 4;

        public override void CalculateSize()
        {
            if (SizeChanged)
            {
                // With XImageSize 100 and Scale 1.5, xsize is 154. Math.Max keeps each side at
                // least 5 when the scaled image is tiny, while THYSize skips that clamp: a 40 high
                // image at 1.5 gives THYSize 32.
                double xsize = Math.Max(1, XImageSize * Scale) + ExtraSize;
                double ysize = Math.Max(1, YImageSize * Scale) + ExtraSize;
                defaultSize = new Size(xsize, ysize);
                XSize = defaultSize.Width;
                YSize = defaultSize.Height;
                THYSize = (YImageSize * Scale + ExtraSize) / 2;
                // Clearing Positioned forces a new layout at the new size.
                Positioned = false;
                SizeChanged = false;
            }
        }

        public override MathDispObj CloneMe()
        {
            return new ImageDispObj(this);
        }

        internal override MathOnlyObj ToExpression()
        {
            // Returns a copy so that callers cannot change the stored expression.
            return new MathOnlyObj(imageExpr);
        }

        internal override void Validate()
        {
        }
    }
}
