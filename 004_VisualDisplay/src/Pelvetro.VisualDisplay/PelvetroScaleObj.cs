/*
 * Links a drawn element to a display object whose size it stretches to, along one direction and by
 * index; ToExpression writes it as a ScalesTo1 expression carrying the object's current measured
 * width or height, and Name labels it from the linked object.
 */
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Base class representing element drawn and used to measure entire element.
	/// </summary>
	public class PelvetroScaleObj : XMLRegistered
	{
		public MathDispObj ScaleObj = null!;
		public HorVerType Dir;
		public double? ScaleBaseSize;
		public int ScaleObjIndex;

		public string Name
		{ get
			{ if (ScaleObj is ParamDispObj)
				{
					ParamDispObj paramObj = (ParamDispObj)ScaleObj;
					return paramObj.MExpr.MathExpr.Name;
				}
				else if (ScaleObj is MathGroupObj)
					return "Group";

				return "?";
			}
		}

		public PelvetroScaleObj()
		{ }

		public PelvetroScaleObj(MathDispObj scaleObj, HorVerType ADir)
		{ ScaleObj = scaleObj;
			Dir = ADir;
		}

		internal MathOnlyObj ToExpression()
		{ double size = ScaleObj.XSize;
			if (this.Dir == HorVerType.Vertical)
			{ size = ScaleObj.YSize;
			}
			MathOnlyObj retVal = new MathOnlyObj(NamesRenderingDefinition.ScalesTo1);
			retVal.Add(ToDirExpression());
			retVal.Add(MathCommon.NewNumber(ScaleObjIndex));
			retVal.Add(MathCommon.NewNumber(size));
			return retVal;
		}

		MathOnlyObj ToDirExpression()
		{ switch (Dir)
			{ case HorVerType.Horizontal:
					return new MathOnlyObj(NamesRenderingDefinition.Horizontal);
				case HorVerType.Vertical:
					return new MathOnlyObj(NamesRenderingDefinition.Vertical);
				// None is written as Vertical, so it reads back as Vertical.
				default:
					return new MathOnlyObj(NamesRenderingDefinition.Vertical);
			}
		}
	}
}
