/*
 * Keeps the scaled objects registered to one owner and reports how far they have grown beyond
 * their base sizes. MaxDifference picks the largest growth per direction, measured either against
 * a stored base size or from the object's own size difference. Direction reads the first entry and
 * writes every entry. CalculateSize recomputes only the entries that are flagged as changed.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// A plain width and height pair, with both values 0 by default.
	/// </summary>
	public class PelvetroSizeDifference
	{
		public double Width, Height;

		public PelvetroSizeDifference()
		{
			Width = 0;
			Height = 0;
		}

		public PelvetroSizeDifference(double width, double height)
		{
			Width = width;
			Height = height;
		}
	}

	public class ScaleObjList : XMLRegistered
	{
		protected List<SymScaleObj> scaleList;

		public int Count
		{
			get { return scaleList.Count; }
		}

		/// <summary>
		/// For each direction, the largest growth wins. Growth is XSize or YSize minus
		/// ScaleBaseSize when a base size is set, and otherwise SizeDifference. For example,
		/// horizontal entries growing by 4 and by -2 give a width of 4. Directions with no entries,
		/// or with only negative growth, report 0.
		/// </summary>
		public PelvetroSizeDifference MaxDifference
		{
			get
			{
				double? width = null;
				double? height = null;

				foreach (SymScaleObj scaleObj in scaleList)
				{
					if (scaleObj.Dir == HorVerType.Horizontal)
					{
						if (scaleObj.ScaleBaseSize != null)
						{
							double jwidth = scaleObj.ScaleObj.XSize - scaleObj.ScaleBaseSize.Value;
							if (width == null || jwidth > width.Value)
							{
								width = jwidth;
							}
						}
						else if (width == null || scaleObj.ScaleObj.SizeDifference.Width > width.Value)
						{
							width = scaleObj.ScaleObj.SizeDifference.Width;
						}
					}
					else if (scaleObj.Dir == HorVerType.Vertical)
					{
						if (scaleObj.ScaleBaseSize != null)
						{
							double jheight = scaleObj.ScaleObj.YSize - scaleObj.ScaleBaseSize.Value;
							if (height == null || jheight > height.Value)
							{
								height = jheight;
							}
						}
						else if (height == null || scaleObj.ScaleObj.SizeDifference.Height > height.Value)
						{
							height = scaleObj.ScaleObj.SizeDifference.Height;
						}
					}
				}
				if(width == null)
				{
					width = 0;
				}
				if(height == null)
				{
					height = 0;
				}
				if(width < 0 )
				{
					width = 0;
				}
				if(height < 0)
				{
					height = 0;
				}

				return new PelvetroSizeDifference(width.Value, height.Value);
			}
		}

		public HorVerType Direction
		{
			get
			{
				// An empty list reports None.
				SymScaleObj scaleObject = scaleList.FirstOrDefault();
				if (scaleObject == null)
				{
					return HorVerType.None;
				}
				return scaleObject.Dir;
			}

			set
			{
				foreach (SymScaleObj scaleObject in scaleList)
				{
					scaleObject.Dir = value;
				}
			}
		}

		public bool IsSizeChanged
		{
			get
			{
				foreach (SymScaleObj scaleObject in scaleList)
				{
					if (scaleObject.ScaleObj.SizeChanged)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Drops every entry whose scaled object is the owner itself.
		/// </summary>
		internal void Validate(MathDispObj owner)
		{
			scaleList.RemoveAll(
				(SymScaleObj s) =>
				{
					return s.ScaleObj == owner;
				});
		}

		public ScaleObjList() : base()
		{
			scaleList = new List<SymScaleObj>();
		}

		public IEnumerator<SymScaleObj> GetEnumerator()
		{
			return scaleList.GetEnumerator();
		}

		public void Add(SymScaleObj scaleObj)
		{
			scaleList.Add(scaleObj);
		}

		public void Clear()
		{
			scaleList.Clear();
		}

		public bool Contains(MathDispObj displayObj)
		{
			return scaleList.Where((SymScaleObj s) => { return s.ScaleObj == displayObj; }).Count() > 0;
		}

		public bool Contains(SymScaleObj scaleObj)
		{
			return scaleList.Contains(scaleObj);
		}

		public SymScaleObj Remove(MathDispObj displayObj)
		{
			if (displayObj != null)
			{
				// SingleOrDefault throws if more than one entry wraps the same display object.
				SymScaleObj SSO = scaleList.SingleOrDefault((SymScaleObj s) => { return s.ScaleObj == displayObj; });
				if (SSO != null)
				{
					scaleList.Remove(SSO);
				}
				return SSO;
			}

			return null;
		}
		internal void CalculateSize()
		{
			foreach (SymScaleObj scaleObject in scaleList)
			{
				if (scaleObject.ScaleObj.SizeChanged)
				{
					// The default size is computed before the actual size for each changed entry.
					// Unchanged entries are left as they are.
					scaleObject.ScaleObj.CalculateDefaultSize();
					scaleObject.ScaleObj.CalculateSize();
				}
			}
		}

		public void Remove(SymScaleObj pelvetroScaleObj)
		{
			// Removing an entry that is not in the list throws instead of being ignored.
			if (!scaleList.Remove(pelvetroScaleObj))
			{
				throw new Exception("Scale to wasn't found");
			}
		}
	}
}
