/*
 * Defines the explorer tree's member types, their XML persistence and the library identity keys
 * that references and libraries are matched by. MemberLinkList stores parent-child MemberLink
 * edges by link ID and answers tree queries over them: children, parents, owners, lookups by ID or
 * type, and removal of a subtree. Member holds a NameID registered in MathCommon.NameList, from
 * which its name and namespace are read back, and each subclass adds fields to the XML it reads
 * and writes. ContentModule gathers default and module declarations and turns them into a type
 * comparer. LibraryKey and LibraryIdentifier define equality so that library locations can be
 * compared ignoring case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
	public class MemberLinkList : Member
	{
		/// <summary>
		/// Keyed by MemberLink.ID; each entry is an edge from a parent container (possibly null) to
		/// a child container, so containers exist only as ends of links.
		/// </summary>
		protected ConcurrentDictionary<Guid, MemberLink> list = new ConcurrentDictionary<Guid, MemberLink>( );

		public MemberLinkList( )
			: base( NamesHidden.LinkList )
		{
		}

		#region API - Related Member Items

		public IEnumerable<MemberLink> ChildrenOf(
			MemberContainer container )
		{
			return list.Values.Where( l => l.Parent == container );
		}

		public IEnumerable<MemberLink> ParentsOf(
			MemberContainer container )
		{
			return list.Values.Where( l => l.Child == container );
		}

		/// <summary>
		/// Returns a link whose Child is the container; if several links point at the same child,
		/// which one is returned is not fixed by the dictionary's order.
		/// </summary>
		public MemberLink Parent(
			MemberContainer container )
		{
			return list.Values.FirstOrDefault( l => l.Child == container );
		}

		/// <summary>
		/// Walks up parent links recursively until it reaches a container whose member is a
		/// Library, Root or FindReplace node, and returns that container. It returns null when the
		/// container has no parent link or the link's parent is null before such a node is reached.
		/// </summary>
		public MemberContainer Owner(
			MemberContainer container )
		{
			if (container == null)
				return null;

			switch (container.Member.ExplorerNodeType)
			{
				case MemberType.Library:
				case MemberType.Root:
				case MemberType.FindReplace:
					return container;
			}

			MemberLink parentLink = Parent( container );
			if (parentLink != null)
			{
				if (parentLink.Parent != null)
				{
					return Owner( parentLink.Parent );
				}

				return null;
			}

			return null;
		}

		/// <summary>
		/// Finds the single Root link, then returns its first DocumentModule child by
		/// DisplayOrderId, or null if it has none. GetSingleNode returns null when no root link
		/// exists, and it throws when more than one exists.
		/// </summary>
		public MemberLink GetFirstDocumentModule( )
		{
			// Assumes that the root link will always be a child
			MemberLink rootLink = GetSingleNode( MemberType.Root );

			var memberLinks = ChildrenOf( rootLink.Child );

			foreach (var link in memberLinks.OrderBy( item => item.DisplayOrderId ))
			{
				if (link.Child.MemberType == MemberType.DocumentModule)
					return link;
			}

			return null;
		}

		public IEnumerable<MemberLink> GetLinks( )
		{
			return list.Values;
		}

		/// <summary>
		/// Scans every link and checks the parent end before the child end, so a container is found
		/// whichever side of an edge it appears on; the first match wins.
		/// </summary>
		public MemberContainer Get(
			Guid id )
		{
			foreach (MemberLink link in list.Values)
			{
				if (link.Parent != null && link.Parent.ID == id)
					return link.Parent;

				if (link.Child.ID == id)
					return link.Child;
			}

			return null;
		}

		public MemberContainer GetByLoadID(
			Guid loadId )
		{
			foreach (MemberLink link in list.Values)
			{
				if (link.Parent != null && link.Parent.LoadID == loadId)
					return link.Parent;

				if (link.Child.LoadID == loadId)
					return link.Child;
			}

			return null;
		}

		/// <summary>
		/// Matches on the child member's ExplorerNodeType, whereas GetSingleNode and GetNodes match
		/// on the child container's MemberType.
		/// </summary>
		public IEnumerable<MemberContainer> GetByType(
			MemberType nodeType )
		{
			return list
				.Where( l => l.Value.Child.Member.ExplorerNodeType == nodeType )
				.Select( l => l.Value.Child );
		}

		/// <summary>
		/// Collects each distinct container at either end of any link, keyed by ID; null parents
		/// are skipped, and a container reached through several links is added once.
		/// </summary>
		public ContainerDictionary GetContainers( )
		{
			ContainerDictionary dictionary = new ContainerDictionary( );
			foreach (var value in list.Values)
			{
				if (value.Child != null)
				{
					if (!dictionary.ContainsKey( value.Child.ID ))
					{
						dictionary.AddContainer( value.Child );
					}
				}

				if (value.Parent != null)
				{
					if (!dictionary.ContainsKey( value.Parent.ID ))
					{
						dictionary.AddContainer( value.Parent );
					}
				}
			}

			return dictionary;
		}

		public MemberLink GetSingleNode(
			MemberType nodeType )
		{
			return list.Values.SingleOrDefault( l => l.Child.MemberType == nodeType );
		}

		public IEnumerable<MemberLink> GetNodes(
			MemberType nodeType )
		{
			return list.Values.Where( l => l.Child.MemberType == nodeType );
		}

		/// <summary>
		/// Keeps Reference links whose owner, found by walking up the tree, has the same ID as the
		/// owner of the given container.
		/// </summary>
		public IEnumerable<MemberLink> GetReferences(
			MemberContainer container )
		{
			MemberContainer myOwner = Owner( container );

			return list
				.Where( l => l.Value.Child.MemberType == MemberType.Reference )
				.Select( l => l.Value )
				.Where( l => Owner( l.Child ).ID == myOwner.ID );
		}

		/// <summary>
		/// The parent may be null, which makes the new link a top-level edge; the child is
		/// required.
		/// </summary>
		public MemberLink Add(
			MemberContainer parent,
			MemberContainer child )
		{
			if (child == null)
				throw new Exception( "Invalid child" );

			MemberLink link = new MemberLink( parent, child );
			Add( link );

			return link;
		}

		public void Add(
			MemberLink link )
		{
			// TryAdd ignores a link whose ID is already present, so adding the same link twice has
			// no effect.
			list.TryAdd( link.ID, link );
		}

		/// <summary>
		/// Removes descendants before the link itself, using the post-order list from
		/// BuildChildTree, and returns that list in removal order. RemoveLink throws for any link
		/// not in the list, so every link in the tree must still be present.
		/// </summary>
		public List<MemberLink> RemoveChildTree(
			MemberLink link )
		{
			// Build the child tree from the bottom up
			List<MemberLink> stack = BuildChildTree( link );
			foreach (MemberLink stackLink in stack)
			{
				// Remove the bottom link
				RemoveLink( stackLink );
			}

			return stack;
		}

		public MemberLink RemoveLink(
			MemberLink link )
		{
			// Removal is by ID; the link object is then marked Deleted and returned so callers can
			// still inspect it.
			if (!list.TryRemove( link.ID, out MemberLink l ))
			{
				throw new Exception( "Attempt to remove link that's not in the list" );
			}

			link.Status = ItemDebugStatus.Deleted;
			return link;
		}

		/// <summary>
		/// Gives each incoming link a fresh ID before adding it, so links from the other list
		/// cannot clash with existing IDs. The same link objects are then held by both lists, and
		/// their IDs are changed in place.
		/// </summary>
		public void Merge(
			MemberLinkList memberLinkList )
		{
			foreach (MemberLink link in memberLinkList.list.Values)
			{
				link.SetID( Guid.NewGuid( ) );
				list.TryAdd( link.ID, link );
			}
		}

		#endregion

		#region XML

		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// Links with duplicate IDs in the XML are dropped by TryAdd; the first one read is
			// kept.
			IEnumerable<MemberLink> links = XMLHelper.DeserializeList<MemberLink>( xml.Element( "list" ) );
			foreach (MemberLink link in links)
			{
				list.TryAdd( link.ID, link );
			}
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );
			// Saves links in LoadID order through the overridable SaveList, so the output order
			// does not depend on dictionary order.
			root.Add( XMLHelper.SerializeList<MemberLink>( SaveList( ) ) );

			return root;
		}

		/// <summary>
		/// Writes every link in dictionary order with debug serialization, bypassing SaveList.
		/// </summary>
		public override XElement ToDebugXml( )
		{
			XElement root = base.ToXml( );
			root.Add( XMLHelper.SerializeListDebug<MemberLink>( list.Values ) );

			return root;
		}

		protected virtual IEnumerable<MemberLink> SaveList( )
		{
			return list.Values.OrderBy( item => item.LoadID );
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Creates a container for the root member, links it under the owner, and sets that link's
		/// DisplayOrderId so it sorts among the owner's children.
		/// </summary>
		public MemberContainer BuildRootNode(
			MemberContainer owner,
			Member rootMember,
			int orderId )
		{
			// Create and store the root node
			MemberContainer rootContainer = new MemberContainer( rootMember );
			Add( owner, rootContainer ).DisplayOrderId = orderId;

			return rootContainer;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Recursive post-order walk: the descendants of each child come first, then the child, and
		/// the given link comes last. Example: for A→B with B→C, the result is [B→C, A→B].
		/// </summary>
		private List<MemberLink> BuildChildTree(
			MemberLink link )
		{
			List<MemberLink> childrenLinks = new List<MemberLink>( );

			// First add my children to the return list
			foreach (MemberLink childLink in ChildrenOf( link.Child ))
				childrenLinks.AddRange( BuildChildTree( childLink ) );

			// Finally, push myself the the bottom
			childrenLinks.Add( link );

			return childrenLinks;
		}
		#endregion
	}

	public abstract class ContentModule : PropertyMember, IAssignedNotation
	{
		/// <summary>
		/// Notation assigned through IAssignedNotation; set by the named constructor and replaced
		/// by SetNotation.
		/// </summary>
		protected AssignedNotation notationName;

		// Calculated to view syntax parsing errors
		public int TypeInferencingErrorCount;

		/// <summary>
		/// Supplied by subclasses; UpdateTypeComparer wraps it in a ParentContentSetting object,
		/// which is then used to validate declarations.
		/// </summary>
		public abstract MathOnlyObj ParentTypeSetting { get; }

		public abstract void UpdateTypeInferencing(
			IObjectDataProvider dataProvider );

		/// <summary>
		/// IsValidDeclaration reads this during inference, so UpdateTypeComparer sets it before the
		/// declarations are gathered.
		/// </summary>
		public ITypeComparer TypeComparer { get; protected set; }		// needed to get module declarations to test for typing errors

		public ContentModule( )
		{
		}

		public ContentModule(string name, string namespaceName)
			: base( name, namespaceName )
		{
			notationName = new AssignedNotation( );
		}

		/// <summary>
		/// Builds this module's declarations in order: the provider's defaults first, then those
		/// from GetModuleDeclarations. Each one must pass IsValidDeclaration. A Declarations
		/// compound from the provider is split and checked entry by entry, after its setting
		/// properties are cleared. The result is a None object for zero entries, the single entry
		/// itself for one, and a new Declarations compound for two or more.
		/// </summary>
		public MathOnlyObj GetDeclarations(
			IObjectDataProvider dataProvider,
			MathOnlyObj moduleSetting )
		{
			List<MathOnlyObj> declarations = new( );

			// Add the app declarations first
			MathInfo defaultDeclarations = dataProvider.GetDefaultDeclarations( );
			if (defaultDeclarations != null)
			{
				MathOnlyObj appDeclaration = new MathOnlyObj( defaultDeclarations );
				appDeclaration.ClearSettingProperties( );

				if (appDeclaration.NameID == NamesCore.Declarations)
				{
					// Compound expression, add them one at a time
					foreach (MathOnlyObj declaration in appDeclaration)
					{
						if (IsValidDeclaration( declaration, moduleSetting, dataProvider ))
							declarations.Add( declaration );
					}
				}
				else
				{
					// Just one
					if (IsValidDeclaration( appDeclaration, moduleSetting, dataProvider ))
						declarations.Add( appDeclaration );
				}
			}

			// Now add the module declarations from below
			foreach (MathOnlyObj declaration in GetModuleDeclarations( dataProvider ))
			{

				if (IsValidDeclaration( declaration, moduleSetting, dataProvider ))
					declarations.Add( declaration );
			}

			// Return a compound object with a distinct set of declarations
			MathOnlyObj returnDeclaration;
			if (declarations.Count > 0)
			{
				if (declarations.Count == 1)
				{
					returnDeclaration = declarations[ 0 ];
				}
				else
				{
					returnDeclaration =
						new MathOnlyObj( NamesCore.Declarations, declarations );
				}
			}

			// This is the standard value that we want (rather than just null)
			else
			{
				returnDeclaration =
					new MathOnlyObj( NamesCore.None );
			}

			return returnDeclaration;
		}

		/// <summary>
		/// A declaration is rejected when the provider's validation returns anything non-null, or
		/// when type inference with the current TypeComparer reports one or more type errors.
		/// </summary>
		private bool IsValidDeclaration(
			MathOnlyObj declaration,
			MathOnlyObj moduleSettings,
			IObjectDataProvider dataProvider )
		{
			if (dataProvider.ValidateExpression( declaration, moduleSettings ) != null)
				return false;

			return
				TypeInferencer
					.Inference( declaration, TypeComparer, null )
					.CountTypeErrors( ) == 0;
		}
		/// <summary>
		/// Default yields nothing, so only the provider's defaults count unless a subclass
		/// overrides this.
		/// </summary>
		virtual protected IEnumerable<MathOnlyObj> GetModuleDeclarations(
			IObjectDataProvider dataProvider )
		{
			yield break;
		}

		/// <summary>
		/// Order matters: the provider's base comparer is installed first so that validation during
		/// GetDeclarations can infer types. Then a comparer built from the accepted declarations
		/// replaces it.
		/// </summary>
		public void UpdateTypeComparer(
			IObjectDataProvider dataProvider )
		{
			TypeComparer = dataProvider.TypeComparer;
			MathOnlyObj settings =
				new MathOnlyObj( NamesSettings.ParentContentSetting )
				{
					ParentTypeSetting
				};

			MathOnlyObj declarations = GetDeclarations( dataProvider, settings );

			TypeComparer = dataProvider.GetTypeComparer( declarations );
		}

		#region IAssignedNotation Support
		public int NotationNameID
		{
			get { return notationName.NameID; }
		}

		public void SetNotation(
			int nameId )
		{
			notationName = new AssignedNotation( nameId );
		}
		#endregion
	}

	public abstract class FileNameMember : Member, IHasChanged
	{
		protected string fileName;

		#region Construction

		/// <summary>
		/// Full path as given to the constructor or read from the FileName attribute.
		/// </summary>
		public string FileName { get { return fileName; } }
		#endregion

		public bool HasChanged { get; set; }

		// Support for libraries attached with NewLibrary (in-memory libraries with name but no file)
		public bool IsEditable { get; set; } = true;

		public FileNameMember( )
		{
		}

		/// <summary>
		/// Registers the name without the extension. Example: fileName "libs/Algebra.sym" registers
		/// "Algebra" in memberNamespace, and the full string is kept as FileName.
		/// </summary>
		public FileNameMember(string fileName, string memberNamespace)
		{
			this.fileName = fileName;

			string justNameWithoutExtension = Path.GetFileNameWithoutExtension( fileName );
			NameID = MathCommon.NameList.RegisterName( justNameWithoutExtension, memberNamespace );
		}

		/// <summary>
		/// Unlike the two-argument constructor, this registers fileNameOnly as given, extension
		/// included, and stores the path joined with it.
		/// </summary>
		public FileNameMember(string fileNameOnly, string path, string memberNamespace)
			: base( fileNameOnly, memberNamespace )
		{
			this.fileName = Path.Combine( path, fileNameOnly );
		}

		#region XML
		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// The FileName attribute is required; without it, Attribute returns null and reading
			// Value throws.
			fileName = xml.Attribute( "FileName" ).Value;
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );
			root.Add( new XAttribute( "FileName", fileName ) );

			return root;
		}
		#endregion

		/// <summary>
		/// Appends " *" when HasChanged is set, e.g. "Algebra *".
		/// </summary>
		public override string ToString( )
		{
			string modifier = "";
			if (HasChanged)
				modifier += " *";

			return base.ToString( ) + modifier;
		}

		/// <summary>
		/// Setting HasChanged in Autogenerated or non-editable libraries is not allowed
		/// </summary>
		public virtual bool CanSetHasChanged( )
		{
			return IsEditable;
		}
	}

	public class LibraryMember : FileNameMember
	{
		public LibraryIdentifier LibraryIdent { get; private set; }

		public override MemberType ExplorerNodeType { get { return MemberType.Library; } }
		public bool IsAutogeneratedLibrary { get; private set; }

		/// <summary>
		/// IsEditable follows libIdent.Editable, so a non-editable identifier makes
		/// CanSetHasChanged return false.
		/// </summary>
		public LibraryMember(string fileName, string memberNamespace, bool isAutogenerated, LibraryIdentifier libIdent)
			: base( fileName, memberNamespace )
		{
			IsAutogeneratedLibrary = isAutogenerated;
			LibraryIdent = libIdent;
			IsEditable = libIdent.Editable;
		}

		/// <summary>
		/// Setting HasChanged in Autogenerated libraries is not allowed
		/// </summary>
		public override bool CanSetHasChanged( )
		{
			return !IsAutogeneratedLibrary && base.CanSetHasChanged( );
		}
	}

	public class PluginMember : LibraryMember
	{
		public override MemberType ExplorerNodeType { get { return MemberType.Plugin; } }

		public PluginMember(string fileName, string memberNamespace, LibraryIdentifier libIdent)
			: base( fileName, memberNamespace, false, libIdent )
		{
			base.IsEditable = false;	// Must override this after the call to base because it is set from libIdent in that ctor
		}

	}

	public class MathFolder : Member, IAssignedNotation
	{
		private AssignedNotation notationName;

		/// <summary>
		/// Defaults to Folder; the three-argument constructor, the name-and-type constructor and
		/// FromXml can set another type.
		/// </summary>
		public override MemberType ExplorerNodeType => nodeType;

		private MemberType nodeType = MemberType.Folder;

		public MathFolder( )
		{
		}

		public MathFolder(string name, string namespaceName)
			: base( name, namespaceName )
		{
			notationName = new AssignedNotation( );
		}

		public MathFolder(string name, string namespaceName, MemberType nodeType)
			: base( name, namespaceName )
		{
			this.nodeType = nodeType;
			notationName = new AssignedNotation( );
		}

		public MathFolder(string name, MemberType nodeType)
			: base( name, "" )
		{
			this.nodeType = nodeType;
			notationName = new AssignedNotation( );
		}

		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// The nodeType attribute is required; the notation is rebuilt from the same element.
			notationName = AssignedNotation.Build( xml );
			nodeType = EnumParsers.ParseMemberType( xml.Attribute( "nodeType" ).Value );
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );

			// The notation is written only when it is not automatic, so a default notation leaves
			// no element in the XML.
			if (!notationName.Automatic)
			{
				root.Add( notationName.ToXml( ) );
			}

			root.Add( new XAttribute( "nodeType", EnumParsers.GetMemberTypeString( nodeType ) ) );

			return root;
		}

		public override XElement ToDebugXml( )
		{
			return base.ToDebugXml( );
		}

		#region IAssignedNotation Support
		public int NotationNameID
		{
			get { return notationName.NameID; }
		}

		public void SetNotation(
			int nameId )
		{
			notationName = new AssignedNotation( nameId );
		}
		#endregion
	}

	public class LibraryIdentifier
	{
		public LibraryKey LibraryKey;
		public string LibraryVersion = "";
		public string FullFileName;
		public bool IsRequired = true;
		public bool Editable;

		public Guid TargetID;
		public ReferenceStatus Status;
		public string Error;

		/// <summary>
		/// Consistent with Equals, which compares only LibraryKey and LibraryVersion; path, status,
		/// target and error do not affect identity or hashing.
		/// </summary>
		public override int GetHashCode( )
		{
			// KEY                     + VERSION...
			return this.LibraryKey.GetHashCode( ) + LibraryVersion.GetHashCode( );
		}

		/// <summary>
		/// Two identifiers with equal keys but versions "" and "2" are not equal; any object that
		/// is not a LibraryIdentifier compares unequal.
		/// </summary>
		public override bool Equals(
			object obj )
		{
			LibraryIdentifier li = obj as LibraryIdentifier;
			if (li != null)
			{
				if (!li.LibraryKey.Equals( this.LibraryKey ))
					return false;

				if (li.LibraryVersion != LibraryVersion)
					return false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the error text from FullFileName, which must be set before the call for the
		/// message to name the file.
		/// </summary>
		public void SetMissing( )
		{
			Status = ReferenceStatus.Missing;
			Error = string.Format( "The library file \"{0}\" was not found", FullFileName );
		}
	}

	public class LibraryKey : XMLRegistered
	{
		public string RelativeFileName;
		public Uri LocationUri;

		/// <summary>
		/// Lowercased absolute URI, or "(none)" when no location is set.
		/// </summary>
		public string Key
		{
			get
			{
				if (LocationUri != null)
					return LocationUri.AbsoluteUri.ToLower( );

				return "(none)";
			}
		}

		/// <summary>
		/// Last path segment only. Example: "sub/Lib.sym" gives "Lib.sym"; null gives "(none)".
		/// </summary>
		public string FileName
		{
			get
			{
				if (RelativeFileName != null)
					return new FileInfo( RelativeFileName ).Name;

				return "(none)";
			}
		}

		public LibraryKeyType KeyType { get; private set; }

		public LibraryKey( )
		{
		}

		public LibraryKey(Uri locationUri, string relativeFileName, LibraryKeyType keyType = LibraryKeyType.Library)
		{
			LocationUri = locationUri;
			RelativeFileName = relativeFileName;
			KeyType = keyType;
		}

		/// <summary>
		/// Sums lowercased hashes of the relative name, host and local path, the same parts that
		/// Equals compares while ignoring case; scheme, port and query do not contribute.
		/// </summary>
		public override int GetHashCode( )
		{
			int keyHash = 0;

			if (RelativeFileName != null)
				keyHash += RelativeFileName.ToLower( ).GetHashCode( );

			if (LocationUri != null)
			{
				keyHash += LocationUri.Host.ToLower( ).GetHashCode( );
				keyHash += LocationUri.LocalPath.ToLower( ).GetHashCode( );
			}

			return keyHash;
		}

		public override bool Equals(
			object obj )
		{
			LibraryKey li = obj as LibraryKey;
			if (li != null)
			{
				if (!string.Equals( li.RelativeFileName, RelativeFileName, StringComparison.CurrentCultureIgnoreCase ))
					return false;
				if (LocationUri == null && li.LocationUri == null)
					return true;

				if (LocationUri != null && li.LocationUri != null)
				{
					if (!LocationUri.Host.Equals( li.LocationUri.Host, StringComparison.CurrentCultureIgnoreCase ))
						return false;

					return li.LocationUri.LocalPath.Equals( LocationUri.LocalPath, StringComparison.CurrentCultureIgnoreCase );
				}
			}

			return false;
		}
		#region XML

		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// Every attribute is optional; a location that does not parse as an absolute URI and
			// an unknown KeyType are ignored, leaving those properties as they were.
			XAttribute locationAttr = xml.Attribute( "Location" );
			if (locationAttr != null)
			{
				if (Uri.TryCreate( locationAttr.Value, UriKind.Absolute, out Uri uri ))
				{
					LocationUri = uri;
				}
			}

			XAttribute fileNameAttr = xml.Attribute( "FileName" );
			if (fileNameAttr != null)
			{
				RelativeFileName = fileNameAttr.Value;
			}

			XAttribute keyTypeAttr = xml.Attribute( "KeyType" );
			if (keyTypeAttr != null)
			{
				if (Enum.TryParse<LibraryKeyType>( keyTypeAttr.Value, out LibraryKeyType lkt ))
				{
					KeyType = lkt;
				}
			}
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );
			if (LocationUri != null)
			{
				root.Add( new XAttribute( "Location", LocationUri.AbsoluteUri ) );
			}

			if (RelativeFileName != null)
			{
				root.Add( new XAttribute( "FileName", RelativeFileName ) );
			}

			// KeyType is always written, even when neither location nor file name is.
			root.Add( new XAttribute( "KeyType", KeyType.ToString( ) ) );

			return root;
		}
		#endregion

		/// <summary>
		/// Joins Key with the relative name, with backslashes turned into slashes. Example: no
		/// location and "sub\Lib.sym" give "(none)/sub/Lib.sym".
		/// </summary>
		public override string ToString( )
		{
			string currentSubFileName = RelativeFileName.Replace( "\\", "/" );
			return Key + "/" + currentSubFileName;
		}
	}

	public class MathReference : Member
	{
		public LibraryKey LibraryId { get; private set; }
		public ReferenceStatus Status { get; set; }

		public bool HasChanged;        // Not used in references, but is in libraries...
		public Guid TargetID;
		public int DefaultDisplayOrder;

		public string FileName
		{
			get
			{
				if (LibraryId.RelativeFileName != null)
					return new FileInfo( LibraryId.RelativeFileName ).Name;

				return "(none)";
			}
		}

		public override MemberType ExplorerNodeType { get { return MemberType.Reference; } }

		public MathReference( )
		{
		}


		/// <summary>
		/// The member is named after the key's file name part, so a reference to "sub/Lib.sym" is
		/// named "Lib.sym".
		/// </summary>
		public MathReference(LibraryKey libraryId, string memberNamespace)
			: base( libraryId.FileName, memberNamespace )
		{
			Status = ReferenceStatus.NotLoaded;
			LibraryId = libraryId;
		}

		#region XML
		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );
			// Status is not persisted; every loaded reference starts as NotLoaded.
			Status = ReferenceStatus.NotLoaded;

			XElement keyNode = XMLHelper.GetElement( "LibraryKey", xml );
			LibraryId = XMLHelper.BuildObject<LibraryKey>( keyNode );
			// Falls back to a key with no location and no file name, so LibraryId is not left null
			// after loading.
			if (LibraryId == null)
				LibraryId = new LibraryKey( null, null, LibraryKeyType.Library );
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );

			root.Add( LibraryId.ToXml( ) );

			return root;
		}
		#endregion
	}

	public class MathTypeDefinition : XMLRegistered
	{
		public MathOnlyObj TypeDefinition;

		/// <summary>
		/// Counts the parameters of the first parameter of the definition, as does IsListObject
		/// below.
		/// </summary>
		public int ParameterCount => TypeFunctions.GetParameterCount( TypeDefinition.Parameter( 1 ) );

		/// <summary>
		/// Starts at the first parameter and keeps taking the last parameter of each To node.
		/// Example: a definition whose first parameter is To(Int, To(Real, Bool)) gives Bool. A
		/// definition with no parameters is returned itself.
		/// </summary>
		public MathOnlyObj ResultType
		{
			get
			{
				if (TypeDefinition.ParameterCount > 0)
				{
					MathOnlyObj paramResult = TypeDefinition.Parameter( 1 );
					while (paramResult.ParameterCount > 0 && paramResult.NameID == NamesTypes.To)
						paramResult = paramResult.Parameter( paramResult.ParameterCount );

					return paramResult;
				}

				return TypeDefinition;
			}
		}

		public bool IsListObject => TypeFunctions.IsListObject( TypeDefinition.Parameter( 1 ) );

		#region Construction
		public MathTypeDefinition( )
		{
		}

		public MathTypeDefinition(MathOnlyObj typeDefExpr)
		{
			TypeDefinition = typeDefExpr;
		}
		#endregion
		/// <summary>
		/// Infers the result type, then replaces any type variables with TypeObject so that the
		/// required type is concrete.
		/// </summary>
		public MathInfo GetRequiredType(
			ITypeComparer typeComparer )
		{
			MathInfo mi = TypeInferencer.Inference( ResultType, typeComparer, null );

			return RemoveTypeVariables( mi );
		}

		/// <summary>
		/// Recursive: a type variable becomes TypeObject; otherwise each parameter is processed,
		/// and the node is rebuilt only if one of them changed, so an unchanged type is returned as
		/// the same object.
		/// </summary>
		private static MathInfo RemoveTypeVariables(
			MathInfo requiredType )
		{
			if (requiredType.IsTypeVariable)
			{
				requiredType = Predefined.TypeObject;
			}
			else if (requiredType.ParameterCount > 0)
			{
				List<MathInfo> newParams = new List<MathInfo>( );
				bool paramChanged = false;

				foreach (MathInfo mathInfo in requiredType)
				{
					MathInfo newParam = RemoveTypeVariables( mathInfo );
					if (!newParam.IsSameAs( mathInfo ))
						paramChanged = true;

					newParams.Add( newParam );
				}

				if (paramChanged)
					requiredType = requiredType.ReplaceParameterAndType( newParams, requiredType.ExpressionType, null );
			}

			return requiredType;
		}

		#region XML
		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// The definition is the first child element; an element with no children makes
			// ElementAt throw.
			TypeDefinition = XMLHelper.BuildObject<MathOnlyObj>( xml.Elements( ).ElementAt( 0 ) );
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );
			root.Add( TypeDefinition.ToXml( ) );

			return root;
		}
		#endregion

		public override string ToString( )
		{
			return TypeDefinition.ToString( );
		}
	}

	public class Member : XMLRegistered
	{
		/// <summary>
		/// Index into the shared MathCommon.NameList; Name and MemberNamespace are looked up from
		/// it each time they are read.
		/// </summary>
		public int NameID { get; protected set; }
		public string Name => MathCommon.NameList.GetName( NameID );
		public string MemberNamespace => MathCommon.NameList.GetNamespaceName( NameID );

		// For Location of items with reference to own namespace ${Variable Declaration}
		public virtual string NamespaceForChildren => MathCommon.NameList.GetNamespaceName( NameID );

		// For Objects created internally
		public virtual string DefaultNamespace { get { return "Local"; } }

		public virtual MemberType ExplorerNodeType { get { return MemberType.Member; } }

		#region Construction
		public Member( )
		{
		}

		public Member(string name, string namespaceName)
		{
			NameID = MathCommon.NameList.RegisterName( name, namespaceName );
		}

		public Member(int nameId)
		{
			NameID = nameId;
		}

		public Member(Member member)
		{
			NameID = member.NameID;
		}

		/// <summary>
		/// This does not change the children's namespace
		/// </summary>
		public virtual void Rename(
			string newName )
		{
			// Registers the new name under the current namespace, so a rename keeps the namespace.
			NameID = MathCommon.NameList.RegisterName( newName, MemberNamespace );
		}

		public virtual void Rename(
			int nameId )
		{
			NameID = nameId;
		}
		#endregion

		#region XML
		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// Name and Namespace attributes are both required; the pair is re-registered, which
			// yields this member's NameID.
			string nameSpaceString = xml.Attribute( "Namespace" ).Value;
			string nameString = xml.Attribute( "Name" ).Value;
			NameID = MathCommon.NameList.RegisterName( nameString, nameSpaceString );
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );
			root.Add( new XAttribute( "Name", Name ) );
			root.Add( new XAttribute( "Namespace", MemberNamespace ) );

			return root;
		}
		#endregion

		/// <summary>
		/// Throws unless a subclass provides its own copy.
		/// </summary>
		public virtual Member CloneMe( )
		{
			throw new NotSupportedException( );
		}

		public override string ToString( )
		{
			return Name;
		}

		public virtual void FindAndReplace(FindItem findItem)
		{

		}
	}

	public class MemberBase : Member, IAssignedNotation
	{
		protected AssignedNotation notationName;
		/// <summary>
		/// Left at the enum's default unless a subclass constructor or FromXml sets it.
		/// </summary>
		protected MemberType nodeType;
		protected string defaultNS = "Local";

		public int NotationNameID
		{
			get { return notationName.NameID; }
		}

		// Basic member types are same, but have this overridden for more specific types
		public override MemberType ExplorerNodeType => nodeType;

		public override string DefaultNamespace => defaultNS;

		public MemberBase(int nameId) : base( nameId )
		{
			notationName = new AssignedNotation( );
		}
		public void SetNotation(
			int nameId )
		{
			notationName = new AssignedNotation( nameId );
		}

		#region XML
		public override void FromXml(
			XElement xml )
		{
			base.FromXml( xml );

			// The nodeType attribute is required, as in MathFolder.
			notationName = AssignedNotation.Build( xml );
			nodeType = EnumParsers.ParseMemberType( xml.Attribute( "nodeType" ).Value );
		}

		public override XElement ToXml( )
		{
			XElement root = base.ToXml( );
			// As in MathFolder, an automatic notation is not written to XML.
			if (!notationName.Automatic)
			{
				root.Add( notationName.ToXml( ) );
			}

			root.Add( new XAttribute( "nodeType", EnumParsers.GetMemberTypeString( nodeType ) ) );

			return root;
		}
		#endregion
	}

	public class PropertiesMember : MemberBase
	{
		public PropertiesMember() : base( NamesHidden.Properties )
		{
			nodeType = MemberType.Member;
			defaultNS = "Local";
		}
	}

	public class FindReplaceMember : MemberBase
	{
		public FindReplaceMember() : base( NamesHidden.FindReplace )
		{
			nodeType = MemberType.FindReplace;
			defaultNS = "Variables";
		}
	}

	public class SymClipboardMember : MemberBase
	{
		public SymClipboardMember() : base( NamesHidden.SymClipboard )
		{
			nodeType = MemberType.SymClipboard;
			defaultNS = "Local";
		}
	}

	public class RootMember : MemberBase, IHasChanged
	{
		public SymFileInfo FileInfo;
		public bool HasChanged { get; set; }

		public RootMember( ) : base( NamesHidden.Document )
		{
		}

		/// <summary>
		/// Only this constructor sets the Root node type and FileInfo; ToString reads
		/// FileInfo.Title.
		/// </summary>
		public RootMember(SymFileInfo fileInfo)
			: base( NamesHidden.Document )
		{
			FileInfo = fileInfo;

			nodeType = MemberType.Root;
			defaultNS = "Local";
		}
		public bool CanSetHasChanged( )
		{
			return true;
		}

		#region ...
		/// <summary>
		/// Formats as name, quoted title and an optional star. Example: name "Doc", title "Notes"
		/// and HasChanged true give "Doc-'Notes'*".
		/// </summary>
		public override string ToString( )
		{
			string modifier = HasChanged ? "*" : "";

			return string.Format( "{0}-'{1}'{2}", Name, FileInfo.Title, modifier );
		}
		#endregion
	}

	public class ObjectProperties : List<ObjectProperty>, IXMLRegistered
	{
		/// <summary>
		/// Each deserialized expression is wrapped in a new ObjectProperty and appended; existing
		/// entries are kept.
		/// </summary>
		public void FromXml(
			XElement xml )
		{
			var objects = XMLHelper.DeserializeList<MathOnlyObj>( xml );

			foreach (var obj in objects)
				Add( new ObjectProperty( obj ) );
		}

		/// <summary>
		/// Serializes only each property's Expression, under the grouping element name looked up
		/// for "ObjectProperties"; FromXml reads those expressions back.
		/// </summary>
		public XElement ToXml( )
		{
			string objectPropertiesGroupingName = XMLHelper.LookupXMLElementName( "ObjectProperties", 2 );

			// Create a list of all object properties
			IEnumerable<MathOnlyObj> objectsProperties = this.Select( objProp => objProp.Expression );

			// Save that list
			return XMLHelper.SerializeList<MathOnlyObj>( objectsProperties, objectPropertiesGroupingName );
		}
	}
}
