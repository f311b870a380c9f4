/*
 * Wraps the Semantic Scholar web API through one shared RestEase client built from the configured
 * address. Search, single-paper lookup, citations and references all turn the caller's ID into the
 * service's prefixed form. Each returned paper then gets Initialize, so its display strings,
 * numbers and expression are ready before it reaches the caller. GetErrorExpression turns an
 * exception into an error expression, and the reference class uses it to render failed lookups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestEase;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public static class SemanticScholarAPI
    {
        /// <summary>
        /// Created once when the class is first used, and shared by every call.
        /// </summary>
        static readonly ISematicScholorApi sematicScholorApi = RestClient.For<ISematicScholorApi>(UICommon.Configuration.SemanticScholarAddress);

        public static MathOnlyObj GetErrorExpression(Exception ex)
        {
            // For HTTP error responses, the message in the JSON error body is preferred over the
            // exception's own text.
            if (ex is ApiException rest)
            {
                APIExceptionObject? exceptionObj = null;

                try
                {
                    // A parse failure is swallowed, so exceptionObj stays null and the exception's
                    // message is used instead.
                    exceptionObj = JsonConvert.DeserializeObject<APIExceptionObject>(rest.Content!);
                }
                catch (Exception)
                {
                }

                // The result is an error node holding one text node with the chosen message.
                return new MathOnlyObj(NamesReference.Error) { MathCommon.NewText(exceptionObj?.Message ?? ex.Message) };
            }

            return new MathOnlyObj(NamesReference.Error) { MathCommon.NewText(ex.Message) };
        }

        public static async Task<List<SemanticScholarReference>> GetReferenceSearchAsync(string query, string fields, int limit, int offset)
        {
            List<SemanticScholarReference> result = new();

            // An empty query returns an empty list without contacting the service; request
            // failures here reach the caller.
            if (query.Length > 0)
            {
                SematicScholarSearchList? searchList = await sematicScholorApi.GetReferenceSearchAsync(query, fields, limit, offset);

                if (searchList != null && searchList.Data != null)
                {
                    foreach (SemanticScholarReference reference in searchList.Data)
                    {
                        reference.Initialize();
                        result.Add(reference);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A failed request does not throw here. Any exception, including an unknown search type,
        /// becomes a placeholder titled "(error)" that carries the exception, and an empty id
        /// becomes one titled "(none)".
        /// </summary>
        public static async Task<SemanticScholarReference?> GetPaperAsync(ReferenceSearchType searchType, string id, string fields)
        {
            SemanticScholarReference? reference;

            if (!string.IsNullOrEmpty(id))
            {
                try
                {
                    switch (searchType)
                    {
                        case ReferenceSearchType.DOI:
                            // The prefix tells the service which kind of identifier follows, e.g.
                            // an id abc is sent as DOI:abc.
                            reference = await sematicScholorApi.GetPaperAsync("DOI:" + id, fields);
                            break;

                        case ReferenceSearchType.Arxiv:
                            reference = await sematicScholorApi.GetPaperAsync("arXiv:" + id, fields);
                            break;

                        case ReferenceSearchType.CorpusId:
                            reference = await sematicScholorApi.GetPaperAsync("CorpusId:" + id, fields);
                            break;

                        default:
                            throw new Exception("Invalid search type");
                    }
                }
                catch (Exception ex)
                {
                    reference = new SemanticScholarReference(searchType, id) { Title = "(error)", Error = ex };
                }
            }
            else
            {
                reference = new SemanticScholarReference(searchType, "(none)") { Title = "(none)", Error = new Exception("Search ID is empty") };
            }

            // Runs on the fetched paper and on a placeholder alike, so BuildExpression turns a
            // placeholder's Error into an error expression.
            reference!.Initialize();

            return reference;
        }

        /// <summary>
        /// Unlike GetPaperAsync, request failures and an unknown search type reach the caller; an
        /// empty id gives an empty list.
        /// </summary>
        public static async Task<List<SemanticScholarReference>> GetCitations(ReferenceSearchType searchType, string id, string fields, int limit, int offset)
        {
            List<SemanticScholarReference> result = new();

            if (id.Length > 0)
            {
                SemanticScholarCitationList? list;

                switch (searchType)
                {
                    case ReferenceSearchType.DOI:
                        list = await sematicScholorApi.GetCitationsAsync("DOI:" + id, fields, limit, offset);
                        break;

                    case ReferenceSearchType.Arxiv:
                        list = await sematicScholorApi.GetCitationsAsync("arXiv:" + id, fields, limit, offset);
                        break;

                    case ReferenceSearchType.CorpusId:
                        list = await sematicScholorApi.GetCitationsAsync("CorpusId:" + id, fields, limit, offset);
                        break;

                    default:
                        throw new Exception("Invalid search type");
                }

                if (list != null && list.Data != null)
                {
                    // Each entry wraps the paper that cites the given one, and only that inner
                    // paper is returned.
                    foreach (SematicScholarCitingPaper citingPaper in list.Data)
                    {
                        citingPaper.CitingPaper.Initialize();
                        result.Add(citingPaper.CitingPaper);
                    }
                }

                return result;
            }

            return result;
        }

        /// <summary>
        /// Works like GetCitations, but returns the papers the given one cites, taken from each
        /// entry's cited-paper field.
        /// </summary>
        public static async Task<List<SemanticScholarReference>> GetReferences(ReferenceSearchType searchType, string id, string fields, int limit, int offset)
        {
            List<SemanticScholarReference> result = new();

            if (id.Length > 0)
            {
                SemanticScholarReferenceList? list;

                switch (searchType)
                {
                    case ReferenceSearchType.DOI:
                        list = await sematicScholorApi.GetReferencesAsync("DOI:" + id, fields, limit, offset);
                        break;

                    case ReferenceSearchType.Arxiv:
                        list = await sematicScholorApi.GetReferencesAsync("arXiv:" + id, fields, limit, offset);
                        break;

                    case ReferenceSearchType.CorpusId:
                        list = await sematicScholorApi.GetReferencesAsync("CorpusId:" + id, fields, limit, offset);
                        break;

                    default:
                        throw new Exception("Invalid search type");
                }

                if (list != null && list.Data != null)
                {
                    foreach (SematicScholarCitedPaper citedPaper in list.Data)
                    {
                        citedPaper.CitedPaper.Initialize();
                        result.Add(citedPaper.CitedPaper);
                    }
                }

                return result;
            }

            return result;
        }
    }
}
