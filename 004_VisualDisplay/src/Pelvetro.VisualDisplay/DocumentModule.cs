/*
 * Keeps a module's page content as an ordered list of paint objects (expressions and expression
 * containers), together with its module settings and export information. Declarations are found by
 * unwrapping each top-level expression through two-parameter formatted regions and nested content
 * lists, then keeping items whose definitions resolve to the declaration type. Saving first drops
 * containers that are empty or have no expression, then writes the rest sorted top to bottom and
 * left to right. Loading restores the settings or builds defaults, reconnects containers through
 * an integer-keyed lookup and copies each ID into LoadID. For two older root element names,
 * loading also turns nested region expressions into containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// A module, an object in the solution that contains 'program text'.
	/// Each module has a separate notation, page layout and related settings.
	/// </summary>
	public class DocumentModule : ContentModule
	{
		private readonly MathOnlyObj parentTypeSetting = new MathOnlyObj(NamesSettings.DocumentModule);

		private const string contentListXMLName = "ContentList";

		private ModuleSettings moduleSettings;
		/// <summary>
		/// Holds every item placed in the module, in list order. The parameterless constructor
		/// leaves it null until FromXml assigns it.
		/// </summary>
		private List<PaintObj> contentList;
		public ExportModuleInfo ExportInfo;
		public ModuleSettings ModuleSettings => moduleSettings;

		public override MathOnlyObj ParentTypeSetting => parentTypeSetting;
		public override MemberType ExplorerNodeType => MemberType.DocumentModule;

		/// <summary>
		/// Leaves the content list, settings and ExportInfo unset; CloneMe relies on this and fills
		/// everything through FromXml.
		/// </summary>
		public DocumentModule() { }

		public DocumentModule(string name, string namespaceName, DocumentSettings settings)
			: base(name, namespaceName)
		{
			contentList = new List<PaintObj>();
			ExportInfo = new ExportModuleInfo();
			moduleSettings = new ModuleSettings(settings);
			// Must follow the settings assignment, because InitializeContentList reads the page
			// margins from ModuleSettings.
			InitializeContentList();
		}

		/// <summary>
		/// Yields lazily. Each top-level expression is flattened, and the items that pass
		/// IsDeclaration are expanded by GetDeclarationItems. Each result is rewrapped in a new
		/// MathOnlyObj with its setting properties and highlight cleared.
		/// </summary>
		protected override IEnumerable<MathOnlyObj> GetModuleDeclarations(IObjectDataProvider dataProvider)
		{
			foreach (SymExpression child in Expressions)
			{
				MathOnlyObj item = child.MathExpr;
				IEnumerable<MathOnlyObj> items = GetContentListItems(item).Where(item => IsDeclaration(item.NameID, dataProvider));
				foreach (MathOnlyObj declaration in items)
				{
					foreach (MathOnlyObj declItem in GetDeclarationItems(declaration))
					{
						MathOnlyObj source = new MathOnlyObj(declItem);
						source.ClearSettingProperties();
						source.ClearHighlight();
						yield return source;
					}
				}
			}
		}

		/// <summary>
		/// True only when the provider's list has the same NameID, no definition in it is a
		/// function, and at least one definition's result type is Declaration. A function anywhere
		/// returns false at once, so a list holding both a declaration and a function never counts.
		/// A null list also gives false.
		/// </summary>
		private static bool IsDeclaration(int nameId, IObjectDataProvider dataProvider)
		{
			IObjectTypeList objList = dataProvider.GetObjectDefinitionList(nameId);

			if (objList != null && objList.NameID == nameId)
			{
				bool found = false;
				foreach (IObjectDefinition item in objList.Items)
				{
					if (item.IsFunction) return false;
					if (item.TypeDefinition.ResultType.NameID == NamesTypes.Declaration) found = true;
				}

				return found;
			}
			else return false;
		}

		/// <summary>
		/// A Declarations node is opened one level and yields its direct children; any other node
		/// is yielded as it stands.
		/// </summary>
		public static IEnumerable<MathOnlyObj> GetDeclarationItems(MathOnlyObj declaration)
		{
			if (declaration.NameID == NamesCore.Declarations)
			{
				foreach (MathOnlyObj declItem in declaration)
				{
					yield return declItem;
				}
			}
			else
			{
				yield return declaration;
			}
		}

		public override void UpdateTypeInferencing(IObjectDataProvider dataProvider)
		{
			// The comparer is rebuilt only when it is missing or invalid. The count is reset so
			// that repeated calls do not add up.
			if (TypeComparer == null || !TypeComparer.IsValid) UpdateTypeComparer(dataProvider);
			TypeInferencingErrorCount = 0;
			foreach (SymExpression child in Expressions)
			{
				MathInfo info = TypeInferencer.Inference(child.MathExpr, TypeComparer);
				TypeInferencingErrorCount += info.CountTypeErrors();
			}
		}

		/// <summary>
		/// Peels two-parameter formatted regions down to their second parameter, then flattens
		/// content lists recursively. For example, FormattedRegion(f, ContentList(a,
		/// FormattedRegion(g, b))) yields a, then b.
		/// </summary>
		private static IEnumerable<MathOnlyObj> GetContentListItems(MathOnlyObj expr)
		{
			while (expr.NameID == NamesRegions.FormattedRegion && expr.ParameterCount == 2) expr = expr.Parameter(2);
			if (expr.NameID == NamesRegions.ContentList)
			{
				foreach (MathOnlyObj item in expr)
				{
					foreach (MathOnlyObj childItem in GetContentListItems(item))
					{
						yield return childItem;
					}
				}
			}
			else
			{
				yield return expr;
			}
		}

		public void SetDocumentSettings(DocumentSettings settings)
		{
			if (moduleSettings == null) moduleSettings = new ModuleSettings(settings);
			else moduleSettings.SetDocumentSettings(settings);
		}

		public override Member CloneMe()
		{
			// Built by a full XML round trip, so the clone gets the same container filtering, item
			// ordering and load-time processing as a save and reload.
			DocumentModule docModule = new DocumentModule();
			docModule.FromXml(ToXml());
			return docModule;
		}

		/// <summary>
		/// not supported yet.
		/// </summary>
		public override void FindAndReplace(FindItem findItem)
		{ }

		/// <summary>
		/// Seeds a new module with one empty, left-aligned box whose top-left corner sits at the
		/// page margins.
		/// </summary>
		private void InitializeContentList()
		{
			PageMargins margins = ModuleSettings.GetMargins();
			SymExpression content = new SymExpression(MathCommon.NewEmptyBox());
			content.LocateAt(margins.Left, margins.Top, DispBoxCorner.TL);
			content.MarginAlignment = AlignmentType.Left;
			contentList.Add(content);
		}

		public void Add(PaintObj displayObject)
		{
			contentList.Add(displayObject);
		}

		public void Remove(PaintObj expr)
		{
			contentList.Remove(expr);
		}

		public override XElement ToXml()
		{
			XElement xml = base.ToXml();

			// An automatic notation is not written; FromXml rebuilds the notation from the element
			// either way.
			if (!notationName.Automatic)
			{
				xml.Add(notationName.ToXml());
			}

			List<PaintObj> newList = ValidateForSave();

			// Sorted by AbsY, with ties broken by AbsX: items at (50,100), (10,100) and (0,20) are
			// stored as (0,20), (10,100), (50,100).
			xml.Add(XMLHelper.SerializeList(newList.OrderBy(item => item.AbsY).ThenBy(item => item.AbsX), contentListXMLName));
			xml.Add(moduleSettings.ToXml());
			xml.Add(ExportInfo.ToXml());
			return xml;
		}

		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);
			notationName = AssignedNotation.Build(xml);

			XElement contentXml = xml.Element(contentListXMLName) ?? xml.Element("list"); // new and old version.
			contentList = XMLHelper.DeserializeList<PaintObj>(contentXml);

			XElement moduleSettingsXml = XMLHelper.GetElement(nameof(ModuleSettings), xml);

			if (moduleSettingsXml != null)
			{
				moduleSettings = XMLHelper.BuildObject<ModuleSettings>(moduleSettingsXml);
			}
			else
			{
				// When there is no settings element, default settings are built and their
				// horizontal position expressions are initialized.
				moduleSettings = new ModuleSettings();
				moduleSettings.InitializeHorizontalPositionExpressions();
			}

			XElement exportXML = XMLHelper.GetElement("ExportModuleInfo", xml);

			if (exportXML != null)
			{
				ExportInfo = XMLHelper.BuildObject<ExportModuleInfo>(exportXML);
			}
			else
			{
				ExportInfo = new ExportModuleInfo();
			}

			// Built only after both the content list and the settings are loaded, since the lookup
			// takes both.
			Dictionary<int, PositionedPaintObj> connectionLookup = ExpressionContainer.BuildConnectionLookup(contentList, moduleSettings);

			ConnectContainers(connectionLookup);

			UpdateLoadIDNumbers();

			// Conversion of nested region expressions runs only for these two older root element
			// names.
			if (xml.Name.LocalName == "BlackboardModule" || xml.Name.LocalName == "DocumentMember")
			{
				TempConvertContent();
			}
		}

		/// <summary>
		/// validate to remove empty objects and save the "valid" items.
		/// </summary>
		private List<PaintObj> ValidateForSave()
		{
			// Removals go to a copy so the loop over contentList is not disturbed. Removing a
			// container also detaches it from its parent container on the live objects, not only
			// from the saved list.
			List<PaintObj> saveList = contentList.ToList();

			foreach (PaintObj paintObj in contentList)
			{
				if (paintObj is ExpressionContainer container)
				{
					if (container.Count == 0)
					{
						RemoveContainer(container, saveList);
					}
					else if (container.ContainerExpr == null)
					{
						RemoveContainer(container, saveList);
					}
				}
			}

			return saveList;
		}

		/// <summary>
		/// Works upward. If A holds only B and B is empty, B leaves A; A is then empty and leaves
		/// its own parent. Both are taken off saveList.
		/// </summary>
		private static void RemoveContainer(ExpressionContainer container, List<PaintObj> saveList)
		{
			if (container.ParentObj is ExpressionContainer parent)
			{
				parent.Remove(container);
				if (parent.Count == 0) RemoveContainer(parent, saveList);     // if re-rejigged down to an empty container.
			}
			saveList.Remove(container);
		}

		private void UpdateLoadIDNumbers()
		{
			foreach (PaintObj paintExpr in contentList)
			{
				paintExpr.LoadID = paintExpr.ID;
			}
			foreach (SymExpression expr in moduleSettings.HorizontalPositionExpr)
			{
				expr.LoadID = expr.ID;
			}
		}

		private void ConnectContainers(Dictionary<int, PositionedPaintObj> connectionLookup)
		{
			foreach (PaintObj paintObj in contentList)
			{
				if (paintObj is ExpressionContainer container)
				{
					container.ConnectContainer(connectionLookup);
				}
			}
		}


		/// <summary>
		/// Walks a snapshot because the list is edited inside the loop. A content-list or
		/// two-parameter formatted-region expression is replaced, at its own index, by what the
		/// converters produce. Any other expression is moved right and down by the page margins.
		/// </summary>
		private void TempConvertContent()
		{
			PageMargins margins = ResourceManager.DocumentPageMargins;

			TempConvertInfo info = new TempConvertInfo();

			foreach (PaintObj paintExpr in contentList.ToList())
			{
				if (paintExpr is SymExpression expr)
				{
					if (expr.MathExpr.NameID == NamesRegions.ContentList)
					{
						// Update must run before Remove, because it reads the expression's index
						// in the list.
						info.Update(expr, contentList.IndexOf(expr));
						contentList.Remove(expr);
						TempConvertContentList(expr.MathExpr, info);
					}
					else if (expr.MathExpr.NameID == NamesRegions.FormattedRegion && expr.MathExpr.ParameterCount == 2)
					{
						info.Update(expr, contentList.IndexOf(expr));
						contentList.Remove(expr);
						TempConvertFormattedRegion(expr.MathExpr, info);
					}
					else
					{
						expr.LocateAt(expr.AbsX+margins.Left, expr.AbsY+margins.Top, DispBoxCorner.TL);
					}
				}
			}
		}

		/// <summary>
		/// Inserts the container first, then its children after it; Index advances on each insert,
		/// so the list follows source order. Each child is placed at YPos, which then grows by the
		/// child's height plus 10. At YPos 40, a child 20 high puts the next one at 70.
		/// </summary>
		private ExpressionContainer TempConvertContentList(MathOnlyObj expr, TempConvertInfo info)
		{
			ExpressionContainer contentListContainer = new ExpressionContainer(NamesRegions.ContentList);
			contentListContainer.LocateAt(info.XPos, info.YPos, DispBoxCorner.TL);
			contentList.Insert(info.Index++, contentListContainer);

			foreach (MathOnlyObj child in expr)
			{
				PositionedPaintObj container;
				if (child.NameID == NamesRegions.FormattedRegion && child.ParameterCount == 2)
				{
					container = TempConvertFormattedRegion(child, info);
				}
				else
				{
					container = TempConvertExpression(child, info);
				}
				contentListContainer.Add(container);
				info.YPos += container.YSize + 10;
			}

			return contentListContainer;
		}

		private SymExpression TempConvertExpression(MathOnlyObj nxtParameter, TempConvertInfo info)
		{
			SymExpression newExpr = new SymExpression(nxtParameter);
			newExpr.LocateAt(info.XPos, info.YPos, DispBoxCorner.TL);
			contentList.Insert(info.Index++, newExpr);
			return newExpr;
		}

		/// <summary>
		/// Accepts a four-parameter margin format or a bullet or numbered format. Anything else
		/// throws NotSupportedException out of TempConvertContent.
		/// </summary>
		private ExpressionContainer TempConvertFormattedRegion(MathOnlyObj expr, TempConvertInfo info)
		{
			MathOnlyObj firstParameter = expr.Parameter(1);
			MathOnlyObj secondParameter = expr.Parameter(2);

			if (firstParameter.NameID == NamesRegions.MarginFormat && firstParameter.ParameterCount == 4)
			{
				return ConvertMargin(firstParameter, secondParameter, info);
			}
			else if (IsBulletOrNumber(firstParameter))
			{
				return ConvertBulletAndNumber(firstParameter, secondParameter, info);
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// The formatted container is inserted before its content is converted, so it comes before
		/// the content in the list.
		/// </summary>
		private ExpressionContainer ConvertMargin(MathOnlyObj marginExpr, MathOnlyObj parameter, TempConvertInfo info)
		{
			ExpressionContainer formattedContainer = new ExpressionContainer(NamesRegions.FormattedRegion);
			formattedContainer.Formatting.Add(marginExpr);

			formattedContainer.LocateAt(info.XPos, info.YPos, DispBoxCorner.TL);
			contentList.Insert(info.Index++, formattedContainer);

			PositionedPaintObj container;
			if (parameter.NameID == NamesRegions.ContentList)
			{
				container = TempConvertContentList(parameter, info);
			}
			else if (parameter.NameID == NamesRegions.FormattedRegion && parameter.ParameterCount == 2)
			{
				container = TempConvertFormattedRegion(parameter, info);
			}
			else
			{
				container = new SymExpression(parameter);
				container.LocateAt(info.XPos, info.YPos, DispBoxCorner.TL);
				contentList.Insert(info.Index++, container);
			}

			formattedContainer.Add(container);

			return formattedContainer;
		}

		/// <summary>
		/// A bullet needs exactly one parameter; a numbered format needs at least two.
		/// </summary>
		private static bool IsBulletOrNumber(MathOnlyObj format)
		{
			if (format.NameID == NamesRegions.BulletFormat && format.ParameterCount == 1) return true;
			if (format.NameID == NamesRegions.NumberedFormat && format.ParameterCount >= 2) return true;
			return false;
		}

		/// <summary>
		/// Unlike ConvertMargin, the content is converted first, so the formatted container lands
		/// after its content. Plain content is set 6 units right of the cursor.
		/// </summary>
		private ExpressionContainer ConvertBulletAndNumber(MathOnlyObj format, MathOnlyObj parameter, TempConvertInfo info)
		{
			PositionedPaintObj container;
			if (parameter.NameID == NamesRegions.ContentList)
			{
				container = TempConvertContentList(parameter, info);
			}
			else
			{
				container = new SymExpression(parameter);
				container.LocateAt(info.XPos + 6, info.YPos, DispBoxCorner.TL);
				container.SetPositionChanged(true);     // must resize the containing ExpressionContainer.
				contentList.Insert(info.Index++, container);
			}

			ExpressionContainer formattedContainer = new ExpressionContainer(NamesRegions.FormattedRegion)
			{
				container
			};
			formattedContainer.Formatting.Add(format);

			formattedContainer.LocateAt(info.XPos, info.YPos, DispBoxCorner.TL);
			contentList.Insert(info.Index++, formattedContainer);

			return formattedContainer;
		}

		/// <summary>
		/// Yields only SymExpression items and skips containers.
		/// </summary>
		public IEnumerable<SymExpression> Expressions
		{
			get
			{
				foreach (PaintObj paintExpr in contentList)
				{
					if (paintExpr is SymExpression expr) yield return expr;
				}
			}
		}

		/// <summary>
		/// Returns the live list itself, so callers see later changes.
		/// </summary>
		public IEnumerable<PaintObj> Items()
		{
			return contentList;
		}
	}

	/// <summary>
	/// Cursor shared by the conversion methods: the next insertion index and the top-left position
	/// for the next object.
	/// </summary>
	internal class TempConvertInfo
	{
		public double XPos;
		public double YPos;
		public int Index;

		/// <summary>
		/// Starts at the expression's list index and at its position offset by the default page
		/// margins.
		/// </summary>
		internal void Update(SymExpression expr, int index)
		{
			Index = index;
			PageMargins margins = ResourceManager.DocumentPageMargins;
			XPos = expr.AbsX+margins.Left;
			YPos = expr.AbsY+margins.Top;

		}
	}
}
