/*
 * Value keys for ResourceManager's caches. Equal field values give equal keys, and each hash is
 * built only from values that Equals also compares.
 */
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	internal class TypeFaceKey
	{
		internal string FontName;
		internal FontStyle FontStyle;
		internal FontWeight Weight;

		internal TypeFaceKey(string fontName, FontStyle fontStyle, FontWeight weight)
		{
			FontName   = fontName;
			FontStyle  = fontStyle;
			Weight     = weight;
		}

		public override int GetHashCode()
		{
			// The hash is the sum of the name's hash and the integers WeightToInt and
			// FontStyleToInt give for the weight and style.
			return FontName.GetHashCode()+ResourceManager.WeightToInt(Weight)+ResourceManager.FontStyleToInt(FontStyle);
		}

		public override bool Equals(object obj)
		{
			TypeFaceKey cmpObj = obj as TypeFaceKey;
			if(cmpObj!=null)
			{
				if(FontName!=cmpObj.FontName) return(false);
				if(FontStyle!=cmpObj.FontStyle) return(false);
				if(Weight!=cmpObj.Weight) return(false);
				return(true);
			}
			return(false);
		}

		public override string ToString()
		{
			return string.Format("TypeFaceKey - {0}, {1}, {2}", FontName, FontStyle, Weight);
		}
	}
    
	internal class PenKey
	{
		internal Color Color;
		internal double Width;
		internal DashStyle DashStyle;

		internal PenKey(Color color, double width, DashStyle dashStyle)
		{
			Color     = color;
			Width     = width;
			DashStyle = dashStyle;
		}

		public override int GetHashCode()
		{
			// Width counts in ten-thousandths and each channel has its own multiplier. Width 0.5
			// with A 255, R 1, G 0, B 0 gives 5000 + 255 + 10 = 5265 before dashes are added.
			int val = (int)(Width*10000);
			val += Color.A;
			val += Color.R*10;
			val += Color.G*100;
			val += Color.B*1000;
			if(DashStyle!=null)
			{
				foreach(double dashVal in DashStyle.Dashes)
				{
					val+=(int)(dashVal*1000);
				}
			}
			return(val);
		}

		public override bool Equals(object obj)
		{
			PenKey cmpObj = obj as PenKey;
			if(cmpObj!=null)
			{
				if(cmpObj.Width!=Width) return(false);
				if(cmpObj.Color!=Color) return(false);
				// A solid key never matches a dashed one.
				if(DashStyle==null && cmpObj.DashStyle!=null) return(false);
				if(DashStyle!=null && cmpObj.DashStyle==null) return(false);
				if(DashStyle!=null && cmpObj.DashStyle!=null)
				{
					// Dash arrays match when they have the same length and each entry agrees after
					// truncation to thousandths; the dash offset is not compared.
					if(DashStyle.Dashes.Count!=cmpObj.DashStyle.Dashes.Count) return(false);
					for(int i=0; i<DashStyle.Dashes.Count; i++)
					{
					int mine = (int)(1000*DashStyle.Dashes[i]);
					int cmp  = (int)(1000*cmpObj.DashStyle.Dashes[i]);
					if(mine!=cmp) return(false);
					}
				}
				return(true);
			}
			return(false);
		}
	}
}
