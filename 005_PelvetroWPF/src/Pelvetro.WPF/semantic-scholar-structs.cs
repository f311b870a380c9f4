/*
 * Holds one paper as returned by Semantic Scholar and turns it into the engine's expression form
 * for display. Newtonsoft fills the JSON properties, after which Initialize must run. It repairs
 * nulls the JSON may have written, cleans up the title and builds the author and journal strings.
 * It then parses the volume, first page and year into numbers, and finally builds Expression. The
 * derived getters rely on ExternalIDs, which only Initialize guarantees to be set, so they should
 * not be read before it runs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class SemanticScholarReference
    {
        [JsonProperty("paperId")]
        public string PaperId { get;  set; } = string.Empty;

        [JsonProperty("externalIds")]
        public SemanticScholarExternalIDs? ExternalIDs { get;  set; }

        [JsonProperty("title")]
        public string Title { get;  set; } = string.Empty;

        [JsonProperty("abstract")]
        public string Abstract { get;  set; } = string.Empty;

        [JsonProperty("venue")]
        public string Venue { get;  set; } = string.Empty;

        [JsonProperty("year")]
        public string Year { get;  set; } = string.Empty;

        [JsonProperty("referenceCount")]
        public string ReferenceCount { get;  set; } = string.Empty;

        [JsonProperty("citationCount")]
        public string CitationCount { get;  set; } = string.Empty;

        [JsonProperty("journal")]
        public SemanticScholarJournal? Journal { get;  set; }

        [JsonProperty("authors")]
        public List<SemanticScholarAuthor>? Authors { get;  set; }

        [JsonProperty("isOpenAccess")]
        public string IsOpenAccess { get;  set; } = string.Empty;

        [JsonProperty("publicationDate")]
        public string PublicationDate { get;  set; } = string.Empty;

        /// <summary>
        /// Set when a lookup failed; BuildExpression then renders this error instead of the paper's
        /// details.
        /// </summary>
        public Exception? Error { get;  set; }

        public string AuthorsString => authors;

        public string IDString => ExternalIDs!.IDString;

        public SemanticScholarIDType IDType => ExternalIDs!.IDType;

        string authors = string.Empty;

        public string JournalString => journalString;

        string journalString = string.Empty;

        public MathOnlyObj? Expression{ get; set; }

        /// <summary>
        /// -1 means unknown. YearNumber can also end at 0 when no year parses, and BuildJournalExpr
        /// treats any value of 0 or less as unknown.
        /// </summary>
        public int VolumeNumber = -1;
        public int PageNumber = -1;
        public int YearNumber = -1;

        public SemanticScholarReference()
        {
        }

        /// <summary>
        /// Builds a placeholder for a failed or empty lookup that keeps the requested ID; DOI and
        /// any other search type store it as a DOI.
        /// </summary>
        public SemanticScholarReference(ReferenceSearchType searchType, string id)
        {
            switch (searchType)
            {
                case ReferenceSearchType.Arxiv:
                    ExternalIDs = new SemanticScholarExternalIDs { ArXiv = id };
                    break;

                case ReferenceSearchType.CorpusId:
                    ExternalIDs = new SemanticScholarExternalIDs { CorpusId = id };
                    break;

                default:
                    ExternalIDs = new SemanticScholarExternalIDs { DOI = id };
                    break;
            }

            Initialize();
        }

        public void Initialize()
        {
            // Ensures IDString, IDType and BuildExpression have IDs to read; a paper without them
            // is shown with the DOI "(none)".
            if (ExternalIDs == null)
                ExternalIDs = new SemanticScholarExternalIDs { DOI = "(none)" };

            ExternalIDs!.Initialize();

            // Must come before the string builders, since a JSON null overwrites a property's
            // default and Title.Replace would throw on null.
            InitializeStrings();

            UpdateTitleString();

            BuildAuthorsString();

            BuildJournalString();

            // TryParse writes 0 to YearNumber when it fails, and the publication date is then
            // tried: Year "" with date "2019-05-01" gives 2019. If both fail, YearNumber stays 0.
            if (!int.TryParse(Year, out YearNumber) && PublicationDate.Length > 0)
            {
                try
                {
                    DateTime d = DateTime.Parse(PublicationDate);
                    YearNumber = d.Year;
                }
                catch { }
            }

            // An empty year is replaced by four spaces, so Year is never empty after this point.
            if (Year.Length == 0)
                Year = "    ";

            Expression = BuildExpression();
        }

        void InitializeStrings()
        {
            if (Year == null) Year = string.Empty;
            if (Title == null) Title = string.Empty;
            if (Abstract == null) Abstract = string.Empty;
            if (Venue == null) Venue = string.Empty;
            if (ReferenceCount == null) ReferenceCount = string.Empty;
            if (CitationCount == null) CitationCount = string.Empty;
            if (IsOpenAccess == null) IsOpenAccess = string.Empty;
            if (PublicationDate == null) PublicationDate = string.Empty;

            Journal?.Initialize();
        }

        void UpdateTitleString()
        {
            // Newlines are removed without adding a space, then runs of spaces collapse to one: "A
            // B\nC" becomes "A BC".
            Title = Title.Replace("\n", "");

            Title = string.Join(' ', Title.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        void BuildAuthorsString()
        {
            // Stays "(?)" when there are no authors.
            authors = "(?)";

            if (Authors != null && Authors.Count > 0)
            {

                authors = "";

                foreach (SemanticScholarAuthor author in Authors)
                {
                    // The length is checked before the next name is added, so the string can pass
                    // 50 characters by a whole name before ", et al." is appended; e.g. at 40
                    // characters the next name is still added.
                    if (authors.Length > 50)
                    {
                        authors += ", et al.";
                        break;
                    }

                    if (authors.Length > 0)
                        authors += ", ";

                    authors += author.Name;
                }
            }
        }

        void BuildJournalString()
        {
            journalString = "(?)";

            if (Journal != null)
            {
                Journal.Name = Journal.Name.Trim();

                if (Journal.Name.Length > 0)
                    journalString = Journal.Name;

                // Volume and page only become numbers when the text is a plain integer; otherwise
                // they keep -1.
                if (Journal.Volume.Length > 0 && int.TryParse(Journal.Volume, out int i))
                    VolumeNumber = i;

                string pages = GetPageString(Journal.Pages);

                if (pages.Length > 0 && int.TryParse(pages, out int j))
                    PageNumber = j;
            }
        }

        /// <summary>
        /// Returns the first run of digits: "123-130" gives "123", "e1001" gives "1001", and text
        /// with no digits gives an empty string.
        /// </summary>
        static string GetPageString(string? textStr)
        {
            if (textStr == null) textStr = string.Empty;

            HashSet<char> numChars = new() { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

            int start = -1;
            int end = -1;

            for (int i = 0; i < textStr.Length; i++)
            {
                char c = textStr[i];

                if (numChars.Contains(c))
                {
                    if (start < 0)
                        start = i;

                    end = i;
                }
                else if (start >= 0)
                {
                    break;
                }
            }

            if (start >= 0)
                return textStr.Substring(start, end - start + 1);

            return string.Empty;
        }

        MathOnlyObj BuildExpression()
        {
            // DOI is used for any ID type not listed below.
            int t = NamesReference.DOI;

            switch (IDType)
            {
                case SemanticScholarIDType.ArXiv:
                    t = NamesReference.Arxiv;
                    break;

                case SemanticScholarIDType.MAG:
                    t = NamesReference.MAG;
                    break;

                case SemanticScholarIDType.CorpusId:
                    t = NamesReference.CorpusId;
                    break;

                case SemanticScholarIDType.PubMed:
                    t = NamesReference.PubMed;
                    break;
            }

            // The ID node holds the ID-kind node followed by the ID text.
            MathOnlyObj id = new(NamesReference.ID) { new MathOnlyObj(t), MathCommon.NewText(IDString) };

            MathOnlyObj bobj;

            if (Error != null)
            {
                bobj = SemanticScholarAPI.GetErrorExpression(Error);
            }
            else
            {
                MathOnlyObj title = BuildTitleExpr();
                MathOnlyObj author = new(NamesReference.Author) { MathCommon.NewText(AuthorsString) };
                MathOnlyObj journalDate = BuildJournalExpr();
                MathOnlyObj count = BuildCountExpr();

                bobj = new(NamesCore.PlainList) { title, author, journalDate, count };
            }

            // The body sits second, which is where DateFilter looks for the year.
            return new MathOnlyObj(NamesReference.ReferenceObject) { id, bobj };
        }

        MathOnlyObj BuildJournalExpr()
        {
            MathOnlyObj journalText = MathCommon.NewText(JournalString);

            // Unknown numbers appear as the text "?", so the node always has four children and the
            // year stays fourth.
            MathOnlyObj volume = VolumeNumber > 0 ? MathCommon.NewNumber(VolumeNumber) : MathCommon.NewText("?");
            MathOnlyObj pages = PageNumber > 0 ? MathCommon.NewNumber(PageNumber) : MathCommon.NewText("?");
            MathOnlyObj year = YearNumber > 0 ? MathCommon.NewNumber(YearNumber) : MathCommon.NewText("?");

            return new MathOnlyObj(NamesReference.JournalDate) { journalText, volume, pages, year };
        }

        MathOnlyObj BuildTitleExpr()
        {
            MathOnlyObj t;

            MathOnlyObj titleText = MathCommon.NewText(Title);

            // With an arXiv ID, the title becomes a hyperlink to the paper's PDF on arXiv.
            if (ExternalIDs!.HasArXiv)
            {
                MathOnlyObj link = MathCommon.NewText("https://arxiv.org/pdf/" + ExternalIDs.ArXiv);
                MathOnlyObj linkExpr = new(NamesCore.Hyperlink) { titleText, link };

                t = new(NamesReference.Title) { linkExpr };
            }
            else
            {
                t = new(NamesReference.Title) { titleText };
            }

            return t;
        }

        MathOnlyObj BuildCountExpr()
        {
            MathOnlyObj refCount;

            // Counts that are not integers, such as an empty string, are kept as text.
            if (int.TryParse(ReferenceCount, out int rc))
                refCount = MathCommon.NewNumber(rc);
            else
                refCount = MathCommon.NewText(ReferenceCount);

            MathOnlyObj citationCount;

            if (int.TryParse(CitationCount, out int cc))
                citationCount = MathCommon.NewNumber(cc);
            else
                citationCount = MathCommon.NewText(CitationCount);

            return new MathOnlyObj(NamesReference.CountOfReferencesAndCitations) { refCount, citationCount };
        }
    }
}
