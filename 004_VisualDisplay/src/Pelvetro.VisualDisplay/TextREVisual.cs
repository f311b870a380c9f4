/*
 * Visual for an editable text box. It positions itself at the object's top-left corner, with a
 * scale applied before the translation. Each render lets the text object draw itself at the local
 * origin and then draws its adorners over it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Draw Element to draw source text boxes
	/// </summary>
	public class TextREVisual : REVisualBase
    {
        public TextREVisual(EditableTextDispBase textObj) : base(textObj)
        {
        }

        protected override void InitializeTransform()
        {
            EditableTextDispBase textObj = displayObject as EditableTextDispBase;
            if (textObj != null)
            {
                translate = new TranslateTransform(textObj.GetCornerX(DispBoxCorner.TL),
                    textObj.GetCornerY(DispBoxCorner.TL));
                // The first transform uses RelativeScale, and Render later replaces the factor
                // with the object's Scale.
                scale = new ScaleTransform(textObj.RelativeScale, textObj.RelativeScale);
                TransformGroup transfm = new TransformGroup();

                transfm.Children.Add(scale);
                transfm.Children.Add(translate);
                Transform = transfm;
            }
            else
            {
                // This is thrown during the base constructor when the text object is null, so no
                // visual is created.
                throw new Exception("Invalid displayObject");
            }
        }

        protected override void Render()
        {
            EditableTextDispBase editor = displayObject as EditableTextDispBase;
            if (editor != null)
            {
                translate.X = editor.GetCornerX(DispBoxCorner.TL);
                translate.Y = editor.GetCornerY(DispBoxCorner.TL);

                scale.ScaleX = editor.Scale;
                scale.ScaleY = editor.Scale;

                using (DrawingContext dc = RenderOpen())
                {
                    editor.Draw(dc, new Point(0, 0));
                    // The counter is static and shared by all visuals, and it rises once per text
                    // draw.
                    drawTextCount++;
                    foreach (IMathAdorner adorner in displayObject.Adorners)
                        adorner.Render(dc);
                }
            }
            else
            {
                throw new Exception("Invalid display object");
            }
        }
    }
}
