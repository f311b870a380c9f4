/*
 * Collects the formatting entries attached to one PaintObj, such as margins, bullets and automatic
 * numbers, and drives them as a group. Entries are created from format expressions by Add or
 * restored from XML. They are then sized, positioned and asked for padding in list order, and
 * their paddings are merged into one margin. The size flag is passed upward: entries set it on
 * this object, and setting it to true also sets it on the owning PaintObj. GetProcessExpr turns
 * the entries back into a single expression or a List of them.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
   public class ContainerFormatting : XMLRegistered
   {
      const string formatsXMLName = "Formats";

      readonly List<IContainerFormat> containerFormats = new List<IContainerFormat>();
      readonly PaintObj parentObj = null;

      public IEnumerable<SymExpression> DisplayExpressions
      {
         get
         {
            foreach (IContainerFormat cf in containerFormats)
               if (cf.DisplayExpression != null)
                  yield return cf.DisplayExpression;
         }
      }

      bool sizeChanged = true;
      /// <summary>
      /// Only a true value is passed up to the owning PaintObj. Clearing the flag here leaves the
      /// PaintObj's own flag unchanged.
      /// </summary>
      public bool SizeChanged 
      { 
         get { return sizeChanged; } 
         set 
         { 
            sizeChanged = value; 
            if (parentObj != null)
               if (value)
                  parentObj.SizeChanged = true;
         } 
      }

      public int Count { get { return containerFormats.Count; } }

      public ContainerFormatting(PaintObj parentObj)
      {
         this.parentObj = parentObj;
         // A new formatting object marks its owner for resizing straight away.
         parentObj.SizeChanged = true;
      }

      /// <summary>
      /// Picks the entry type from the expression's name and parameter count. Returns false when no
      /// known pair matches.
      /// </summary>
      public bool Add(MathOnlyObj formattingExpr)
      {
         bool added = true;
         if (formattingExpr.NameID == NamesRegions.MarginFormat && formattingExpr.ParameterCount == 4)
         {
            ContainerIndent ci = new ContainerIndent(formattingExpr, this);
            containerFormats.Add(ci);
         }
         else if (formattingExpr.NameID == NamesRegions.BorderFormat && formattingExpr.ParameterCount == 1)
         {
         }
         else if (formattingExpr.NameID == NamesRegions.BulletFormat && formattingExpr.ParameterCount == 1)
         {
            ContainerBullet cb = new ContainerBullet(formattingExpr, this);
            containerFormats.Add(cb);
         }
         else if (formattingExpr.NameID == NamesRegions.NumberedFormat && formattingExpr.ParameterCount == 2)
         {
            ContainerNumbering cn = new ContainerNumbering(formattingExpr, this);
            containerFormats.Add(cn);
         }
         else
            added = false;

         return added;
      }

      internal void Shutdown()
      {
         foreach (IContainerFormat cf in containerFormats)
         {
            cf.DisplayExpression?.DisplayExpr.Shutdown();
         }
      }

      public void Reset(IDocument owner)
      {
         foreach (IContainerFormat cf in containerFormats)
         {
            cf.DisplayExpression?.Reset(owner);
         }
      }

      public void Update(MathOnlyObj formatExpr)
      {
         // Replaces all entries with whatever one expression Add accepts, so afterwards there is
         // at most one entry.
         containerFormats.Clear();
         Add(formatExpr);
      }


      public void LocateAt(double x, double y, DispBoxCorner corner)
      {
         foreach (IContainerFormat containerFormat in containerFormats)
         {
            containerFormat.LocateAt(x, y, corner);
         }
      }

      /// <summary>
      /// Entries are sized before this object's flag is cleared. The flag reflects only this
      /// object, and each entry keeps its own.
      /// </summary>
      internal void CalculateSize()
      {
         foreach (IContainerFormat containerFormat in containerFormats)
            containerFormat.CalculateSize();
         sizeChanged = false;
      }

      internal SymMargin GetPadding()
      {
         SymMargin padding = new SymMargin();
         // Starts from an empty margin and folds in each entry's padding, in list order, through
         // SymMargin.Combine.
         foreach (IContainerFormat containerFormat in containerFormats)
            padding.Combine(containerFormat.GetPadding());
         return padding;
      }

      /// <summary>
      /// Runs every ContainerNumbering through the same numberer in list order. Reports whether any
      /// of them changed its number, and still visits the rest after the first change.
      /// </summary>
      public bool UpdateNumbering(AutoNumber autoNumberer)
      {
         bool numberingChanged = false;

         foreach (IContainerFormat containerFormat in containerFormats)
         {
            if (containerFormat is ContainerNumbering cn)
               if (cn.UpdateNumbering(autoNumberer))
                  numberingChanged = true;
         }

         return numberingChanged;
      }

      public MathOnlyObj GetProcessExpr()
      {
         // No entries give null, one entry gives that entry's expression unwrapped, and two or
         // more give a List holding them in order.
         if (containerFormats.Count == 0)
            return null;

         MathOnlyObj result = new MathOnlyObj(NamesCode.List);
         
         foreach (IContainerFormat containerFormat in containerFormats)
            result.Add(containerFormat.GetProcessExpr());

         if (result.ParameterCount == 1)
            return result.Parameter(1);

         return result;
      }

      /// <summary>
      /// Lazily yields the group of each numbering entry that has one. Other entry types, and
      /// numbering entries whose format has no group, are skipped.
      /// </summary>
      internal IEnumerable<MathOnlyObj> GetNumberingGroups()
      {
         foreach (IContainerFormat containerFormat in containerFormats)
         {
            if (containerFormat is ContainerNumbering cn)
            {
               MathOnlyObj group = cn.GetNumberingGroup();
               if (group != null)
                  yield return group;
            }
         }
      }

      #region XML
      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         // Entries read from XML are appended to any already present. A missing Formats element
         // leaves the list unchanged, which matches ToXml omitting it when the list is empty.
         XElement formatsXML = xml.Element(formatsXMLName);
         if (formatsXML is not null)
         {
            foreach (XElement formatXML in formatsXML.Elements())
            {
               // Each child must build into a type that implements IContainerFormat, or the cast
               // throws. ParentObj is set so that the entry's size and numbering changes reach
               // this object.
               IContainerFormat container = (IContainerFormat)XMLHelper.BuildObject(formatXML);
               container.ParentObj = this;
               containerFormats.Add(container);
            }
         }
      }

      public override XElement ToXml()
      {
         XElement xml = base.ToXml();

         if (containerFormats.Count > 0)
         {
            XElement formatsXML = new XElement(formatsXMLName);
            foreach (IContainerFormat container in containerFormats)
               formatsXML.Add(container.ToXml());
            xml.Add(formatsXML);
         }

         return xml;
      }
      #endregion
   }
}
