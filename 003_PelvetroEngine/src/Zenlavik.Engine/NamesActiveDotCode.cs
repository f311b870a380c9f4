/*
 * Holds integer ids for fixed engine names, grouped into one class per namespace string. Each
 * class's SetupNames stores the given MathNameList in a private static field. It then registers
 * every name through RegisterName with that class's namespace string, and keeps each returned id
 * in a public static field. Until SetupNames has run, every field holds 0, so code that reads
 * these fields only sees real ids after setup; ExprBuilder.BuildClause, for example, uses
 * NamesBuild.BuildClause as the name id of the expression it wraps.
 */
namespace Zenlavik.Engine
{
    /// <summary>
    /// Registers names under Active.Code. Its SetupNames is public, while every other class here
    /// exposes an internal one.
    /// </summary>
    public class NamesActiveDotCode
    {
        #region -- Globals --
        public static int List;
        public static int ShowList;
        public static int ShowListCommand;
        public static int CommandResult;
        public static int Expression;
        public static int HighlightExpression;
        public static int DisplayExpression;
        public static int Clipboard;
        public static int Setting;
        #endregion

        #region -- Setup Names --
        /// <summary>
        /// Set by SetupNames and read by RegisterName; a later SetupNames call replaces it for any
        /// further registrations.
        /// </summary>
        private static MathNameList internalNameList;

        /// <summary>
        /// Only called from SetupNames after internalNameList has been assigned, so the list is
        /// never null here.
        /// </summary>
        private static int RegisterName(string name)
        {
            return internalNameList.RegisterName(name, "Active.Code");
        }
        public static void SetupNames(MathNameList nameList)
        {
            // The list is stored before any name is registered, because RegisterName reads it. The
            // ids the fields receive are whatever the list returns for each name and namespace
            // pair.
            internalNameList = nameList;

            // These names are part of the Engine, and are bound to Core objects
            // to avoid any discrepancies these are assigned here. IMPORTANT - these Names MUST 
            // be assigned here first (hence the reordering of SetupNames methods in Zenlavik.App.cs)
            List = RegisterName("List");
            ShowList = RegisterName("ShowList");
            ShowListCommand = RegisterName("ShowListCommand");
            CommandResult = RegisterName("CommandResult");
            Expression = RegisterName("Expression");
            HighlightExpression = RegisterName("HighlightExpression");
            DisplayExpression = RegisterName("DisplayExpression");
            Clipboard = RegisterName("Clipboard");
            Setting = RegisterName("Setting");
        }
        #endregion
    }

    /// <summary>
    /// Holds the single AutocompleteShortcut id, registered under Active.Commands.
    /// </summary>
    public static class NamesActiveDotCommands
    {
        #region -- Globals --
        public static int AutocompleteShortcut;
        #endregion

        #region -- Setup Names --
        private static MathNameList internalNameList;

        private static int RegisterName(string name)
        {
            return internalNameList.RegisterName(name, "Active.Commands");
        }
        /// <summary>
        /// Stores the list first, then registers the one name; running it again re-registers the
        /// name in whatever list is passed.
        /// </summary>
        internal static void SetupNames(MathNameList nameList)
        {
            internalNameList = nameList;

            AutocompleteShortcut = RegisterName("AutocompleteShortcut");
        }
        #endregion
    }

    /// <summary>
    /// Registers region-content names such as ContentList and InsertItem under Active.Regions.
    /// </summary>
    public class NamesActiveDotRegions
    {
        #region -- Globals --
        public static int ContentList;
        public static int FormattedRegion;
        public static int ItemList;
        public static int Items;
        public static int InsertItem;
        public static int DeleteItems;
        #endregion

        #region -- Setup Names --
        private static MathNameList internalNameList;

        private static int RegisterName(string name)
        {
            return internalNameList.RegisterName(name, "Active.Regions");
        }
        /// <summary>
        /// The six names are registered in declaration order, each field taking the id returned for
        /// its name.
        /// </summary>
        internal static void SetupNames(MathNameList nameList)
        {
            internalNameList = nameList;

            ContentList = RegisterName("ContentList");
            FormattedRegion = RegisterName("FormattedRegion");
            ItemList = RegisterName("ItemList");
            Items = RegisterName("Items");
            InsertItem = RegisterName("InsertItem");
            DeleteItems = RegisterName("DeleteItems");
        }
        #endregion
    }

    /// <summary>
    /// Holds the BuildClause id that ExprBuilder uses as the head of the expression it builds a
    /// clause inside.
    /// </summary>
    public static class NamesBuild
    {
        #region -- Globals --
        public static int BuildClause;
        #endregion

        #region -- Setup Names --
        private static MathNameList internalNameList;

        private static int RegisterName(string name)
        {
            return internalNameList.RegisterName(name, "Build");
        }
        internal static void SetupNames(MathNameList nameList)
        {
            internalNameList = nameList;
            BuildClause = RegisterName("BuildClause");
        }
        #endregion
    }

    /// <summary>
    /// Holds the one ARGB name, registered under the Colors namespace.
    /// </summary>
    public static class NamesColors
    {
        #region -- Globals --
        public static int ARGB;
        #endregion

        #region -- Setup Names --
        private static MathNameList internalNameList;

        private static int RegisterName(string name)
        {
            return internalNameList.RegisterName(name, "Colors");
        }
        internal static void SetupNames(MathNameList nameList)
        {
            internalNameList = nameList;

            ARGB = RegisterName("ARGB");
        }
        #endregion
    }

    /// <summary>
    /// Holds editing and key command names, all registered under the Commands namespace.
    /// </summary>
    public static class NamesCommands
    {
        #region -- Globals --
        public static int IncreaseIndent;
        public static int DecreaseIndent;
        public static int NumberedList;
        public static int BulletedList;
        public static int ClearStyles;
        public static int Cut;
        public static int Copy;
        public static int Paste;
        public static int Backspace;
        public static int Enter;
        public static int Escape;
        public static int Delete;
        public static int Insert;
        public static int Tab;
        public static int ShiftLeftArrow;
        public static int ShiftRightArrow;
        public static int ShiftTab;
        public static int CtrlDelete;
        public static int CtrlInsert;
        public static int ApplyTextStyle;
        public static int Validate;
        public static int TextInput;
        public static int CommandShortcut;
        public static int CommandGroupShortcut;
        public static int StandardCommands;
        #endregion

        #region -- Setup Names --
        private static MathNameList internalNameList;

        private static int RegisterName(string name)
        {
            return internalNameList.RegisterName(name, "Commands");
        }
        /// <summary>
        /// Registers all twenty-five command names in field order, each field taking the id the
        /// list returns for it.
        /// </summary>
        internal static void SetupNames(MathNameList nameList)
        {
            internalNameList = nameList;

            IncreaseIndent = RegisterName("IncreaseIndent");
            DecreaseIndent = RegisterName("DecreaseIndent");
            NumberedList = RegisterName("NumberedList");
            BulletedList = RegisterName("BulletedList");
            ClearStyles = RegisterName("ClearStyles");
            Cut = RegisterName("Cut");
            Copy = RegisterName("Copy");
            Paste = RegisterName("Paste");
            Backspace = RegisterName("Backspace");
            Enter = RegisterName("Enter");
            Escape = RegisterName("Escape");
            Delete = RegisterName("Delete");
            Insert = RegisterName("Insert");
            Tab = RegisterName("Tab");
            ShiftLeftArrow = RegisterName("ShiftLeftArrow");
            ShiftRightArrow = RegisterName("ShiftRightArrow");
            ShiftTab = RegisterName("ShiftTab");
            CtrlDelete = RegisterName("CtrlDelete");
            CtrlInsert = RegisterName("CtrlInsert");
            ApplyTextStyle = RegisterName("ApplyTextStyle");
            Validate = RegisterName("Validate");
            TextInput = RegisterName("TextInput");
            CommandShortcut = RegisterName("CommandShortcut");
            CommandGroupShortcut = RegisterName("CommandGroupShortcut");
            StandardCommands = RegisterName("StandardCommands");
        }
        #endregion
    }
}
