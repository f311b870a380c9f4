/*
 * Base for drawn elements that can stretch to fit others: a ScalesTo list is filled from
 * rendering-definition properties and listed back as ScalesTo1 expressions. The list feeds
 * SizeChanged, so a resized scaled-to element marks this one for resizing, and XScale and YScale
 * multiply the shared Scale in the built transform.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// A graphic element that can be drawn on a 2D display target
	/// </summary>
	public abstract class PelvetroObj : TextDispBase
	{
		public ScaleObjList ScalesTo; // elements measured and drawn to a window

		/// <summary>
		/// Getter is true if the own flag or the scale list changed; the setter sets only the own
		/// flag.
		/// </summary>
		public override bool SizeChanged
		{ get
			{ return base.SizeChanged ||
						(this.ScalesTo != null && this.ScalesTo.IsSizeChanged);
			}
			set
			{ base.SizeChanged = value;
			}
		}

		public double XScale = 1;
		public double YScale = 1;

		public PelvetroObj()
		{ ScalesTo = new ScaleObjList();
		}

		/// <summary>
		/// Copy starts with an empty ScalesTo list; the original's entries are not carried over.
		/// </summary>
		public PelvetroObj(PelvetroObj pelvetroObj) : base(pelvetroObj)
		{ ScalesTo = new ScaleObjList();
		}

		public override void Clear()
		{ ScalesTo.Clear();
			base.Clear();
		}

		public override void Shutdown()
		{ ScalesTo.Clear();
			base.Shutdown();
		}

		internal override void Validate()
		{ ScalesTo.Validate(this);
		}

		/// <summary>
		/// E.g. XScale 1.5 with Scale 2 gives ScaleX 3.
		/// </summary>
		internal override ScaleTransform BuildScale()
		{ return new ScaleTransform(XScale * Scale, YScale * Scale);
		}

		/// <summary>
		/// No expression or value gives 0; the int cast truncates, e.g. 2.7 becomes 2.
		/// </summary>
		static int GetScaleIndex(MathOnlyObj indexExpr)
		{ int retVal = 0;
			if (indexExpr != null && indexExpr.Value != null)
			{ retVal = (int) indexExpr.Value.Value;
			}
			return retVal;
		}

		static PelvetroScaleObj BuildScalesToObject(MathOnlyObj scaleProperty)
		{
			PelvetroScaleObj retVal = new PelvetroScaleObj
					{ ScaleObjIndex = GetScaleIndex(scaleProperty.Parameter(2)),
						Dir = GetScaleDirection(scaleProperty.Parameter(1)),
					};
			return retVal;
		}

		static PelvetroScaleObj BuildScalesTo1Object(MathOnlyObj scaleProperty)
		{
			PelvetroScaleObj retVal = BuildScalesToObject(scaleProperty);
			MathOnlyObj widthExpr = scaleProperty.Parameter(3);
			retVal.ScaleBaseSize = widthExpr != null && widthExpr.Value != null ? widthExpr.Value.Value : null;

			return retVal;
		}

		/// <summary>
		/// Any name other than Horizontal or Vertical gives None.
		/// </summary>
		static HorVerType GetScaleDirection(MathOnlyObj dirObj)
		{
			if (dirObj.NameID == NamesRenderingDefinition.Horizontal)
				return HorVerType.Horizontal;
			else if (dirObj.NameID == NamesRenderingDefinition.Vertical)
				return HorVerType.Vertical;
			else
				return HorVerType.None;
		}

		/// <summary>
		/// Only a three-parameter ScalesTo1 stops here; a two-parameter ScalesTo is added and still
		/// passed to the base handler.
		/// </summary>
		internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
		{ if (property.NameID == NamesRenderingDefinition.ScalesTo && property.ParameterCount == 2)
			{ ScalesTo.Add(BuildScalesToObject(property));
			}
			if (property.NameID == NamesRenderingDefinition.ScalesTo1 && property.ParameterCount == 3)
			{ ScalesTo.Add(BuildScalesTo1Object(property));
				return;
			}
			base.FromRenderingDefinitionProperty(property);
		}

		protected override IEnumerable<MathOnlyObj> GetProperties()
		{ foreach(MathOnlyObj expr in base.GetProperties())
			{ yield return expr;
			}
			foreach (PelvetroScaleObj pelvetroScaleObj in this.ScalesTo)
			{ yield return pelvetroScaleObj.ToExpression();
			}
		}
	}
}
