using Pelvetro.Engine;
using System;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// This class is used for math characters and operators.
	/// </summary>
	public abstract class TextDispBase : MathDispObj, ITextSettings
	{
		// Maximum width for a text line. 
		public int MaxWidth { get; protected set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public TextDispBase() : base()
		{ }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="original"></param>
		public TextDispBase(TextDispBase original) : base(original)
		{ MaxWidth = original.MaxWidth;
		}

		// ITextSettings  
		public FontFamily Font
		{ get { return styleSettings.Font == null ? ResourceManager.DefaultFont : ResourceManager.GetFont(styleSettings.Font); }
		}

		public FontStyle TextStyle
		{ get { return styleSettings.TextStyle ?? ResourceManager.DefaultTextStyle; }
		}

		public FontWeight Weight
		{ get { return styleSettings.Weight ?? ResourceManager.DefaultWeight; }
		}

		/// <summary>
		/// Each setting falls back to the ResourceManager default when the style leaves it unset.
		/// </summary>
		public double PointSize
		{ get { return styleSettings.PointSize ?? ResourceManager.DefaultPointSize; }
		}

		/// <summary>
		/// Sets maximum number of pixels that can be displayed on a line.
		/// </summary>
		protected void SetMaxWidth()
		{ double margin = GetMargins().EffectiveMargin(AbsX, AlignmentType.Right);
			int maxWidth = (int)Math.Max(200, margin - AbsX); // don't wrap text until there is at least 200 pixels available.
			// Only a real change marks the size dirty, which avoids needless re-layout.
			if (maxWidth != this.MaxWidth)
			{ MaxWidth = maxWidth;
				SizeChanged = true;
			}
		}
	}
}
