/*
 * Keeps IDs for the reference-entry names: the list and object names, descriptive names such as
 * Author and JournalDate, and identifier kinds such as DOI, Arxiv, PubMed and URL. SetupNames
 * stores the MathNameList and registers all fourteen under the group "Reference".
 */
namespace Pelvetro.Engine;

public static class NamesReference
{
    public static int ID;
    public static int ReferenceList;
    public static int ReferenceObject;
    public static int Author;
    public static int Title;
    public static int JournalDate;
    public static int CountOfReferencesAndCitations;
    public static int Error;
    public static int DOI;
    public static int Arxiv;
    public static int MAG;
    public static int CorpusId;
    public static int PubMed;
    public static int URL;

    private static MathNameList internalNameList;

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Reference");
    }

    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        ID = RegisterName("ID");
        ReferenceList = RegisterName("ReferenceList");
        ReferenceObject = RegisterName("ReferenceObject");
        Author = RegisterName("Author");
        // The text "Title" is also registered by NamesGraph under "Graph"; only the group argument
        // differs between the two calls.
        Title = RegisterName("Title");
        JournalDate = RegisterName("JournalDate");
        CountOfReferencesAndCitations = RegisterName("CountOfReferencesAndCitations");
        Error = RegisterName("Error");
        DOI = RegisterName("DOI");
        Arxiv = RegisterName("Arxiv");
        MAG = RegisterName("MAG");
        CorpusId = RegisterName("CorpusId");
        PubMed = RegisterName("PubMed");
        URL = RegisterName("URL");
    }
}
