/*
 * Manages did-you-mean entries, each pairing a query with a suggestion, through the Find service's
 * _didyoumean endpoint, which FindClient reaches over HTTP. Every call blocks on the asynchronous
 * request with .Result and turns a status other than ok into an exception. Language is carried in
 * tags: Add writes language and languageId tags, GetList filters on the language tag, and reads
 * resolve the languageId tag back into LanguageId using a cached list of site languages. Add and
 * Update both refuse a query that equals its suggestion, or whose suggestion already exists for
 * that query under another id.
 */
using Jallavik.Cms.Search;
using EPiServer.Find;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Jallavik.Cms.Find.Provider
{
    /// <summary>
    /// Represents a query.
    /// </summary>
    public class EpiFindRelatedQuery : FindClient, IRelatedQuery
    {
        private LanguageData[] _languages;

        /// <summary>
        /// Every request path built by FindClient starts with this segment, so all calls below
        /// reach the _didyoumean endpoint under the configured index.
        /// </summary>
        protected override string ControllerName { get { return "_didyoumean"; } }

        protected SiteAPI m_refSiteApi = new SiteAPI();
        protected char[] splitter = { ':' };

        public EpiFindRelatedQuery()
        {
        }

        /// <summary>
        /// Languages are fetched once per instance on first use and then reused for every lookup.
        /// </summary>
        protected LanguageData[] Languages
        {
            get
            {
                if (_languages == null)
                {
                    _languages = m_refSiteApi.GetAllLanguages();
                }

                return _languages;
            }
        }
        private void SetLanguageProperty(Jallavik.Cms.Search.RelatedQuery item)
        {
            if (item != null && item.Tags != null)
            {
                // Only the first tag containing languageId, in any letter case, is used; a tag
                // such as language:en does not match.
                string tag = item.Tags.FirstOrDefault(f => f.IndexOf("languageId", StringComparison.OrdinalIgnoreCase) >= 0);
                if (tag != null)
                {
                    // For a tag languageId:7, the split gives [languageId, 7] and the language
                    // whose Id prints as 7 is chosen. If no language matches, LanguageId is left
                    // unchanged.
                    string[] languageKeyValue = tag.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    if (languageKeyValue.Count() > 1)
                    {
                        var language = Languages.FirstOrDefault(f => f.Id.ToString().Equals(languageKeyValue[1].Trim(), StringComparison.OrdinalIgnoreCase));
                        if (language != null)
                        {
                            item.LanguageId = language.Id;
                        }
                    }
                }
            }
        }
        public List<RelatedQuery> GetList(string language, int page, int size, out int total)
        {
            total = 0;

            // Pages are 1-based: page 3 with size 20 gives from 40, and page 0 or lower clamps to
            // 0.
            int from = (page - 1) * size;
            if (from < 0)
            {
                from = 0;
            }

            // With no language, the query string begins list?& and no tag filter is applied.
            string tags = (string.IsNullOrWhiteSpace(language) ? string.Empty : "tags=language:" + language);

            var response = GET<FindListResponse<RelatedQuery>>(string.Format("list?{0}&size={1}&from={2}", tags, size, from)).Result;
            if (response != null)
            {
                if (!response.Status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(response.Error);
                }

                // Total is the server's count of all matches, not the number of hits on this page.
                total = response.Total;
                if (response.Hits != null)
                {
                    foreach (var item in response.Hits)
                    {
                        SetLanguageProperty(item);
                    }
                }

                return response.Hits;
            }

            // A null response, such as one from an empty body, yields null while total stays 0.
            return null;
        }

        public RelatedQuery GetItem(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            var response = GET<FindItemResponse<RelatedQuery>>(id).Result;
            if (response != null)
            {
                if (!response.Status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                {
                    // Any non-ok status is reported as not found, whatever the server's error text
                    // says.
                    throw new Exception("The id:" + id + " not found.");
                }
                if (response.Item != null)
                {
                    SetLanguageProperty(response.Item);
                }
                return response.Item;
            }

            return null;
        }

        public void Update(RelatedQuery data)
        {
            // VerifyDuplicate also returns true when the query equals the suggestion, so that case
            // is checked first to pick the matching message.
            if (VerifyDuplicate(data))
            {
                if (data.Query.Equals(data.Suggestion, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("The query:" + data.Query + " has the same suggestion:" + data.Suggestion + ".");
                }

                throw new Exception("The query:" + data.Query + " has suggestion:" + data.Suggestion + " was duplicated.");
            }

            // An id that is null, empty or unknown to the server leads to Add, which runs the
            // duplicate check a second time. A non-ok status from GetItem throws instead.
            var item = GetItem(data.Id);
            if (item == null)
            {
                Add(data);

                return;
            }

            // The update response is not inspected; a non-200 reply makes POST return null, and
            // the update ends without an error.
            var response = POST<FindUpdateResponse, RelatedQuery>(data.Id, data).Result;
        }

        public void Update(List<RelatedQuery> data)
        {
            // Items are written one at a time, so an exception stops the loop with the earlier
            // items already saved.
            foreach (RelatedQuery item in data)
            {
                Update(item);
            }
        }

        public RelatedQuery Add(RelatedQuery data)
        {
            if (VerifyDuplicate(data))
            {
                if (data.Query.Equals(data.Suggestion, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("The query:" + data.Query + " has the same suggestion:" + data.Suggestion + ".");
                }

                throw new Exception("The query:" + data.Query + " has suggestion:" + data.Suggestion + " was duplicated.");
            }

            // Language tags are added only when no tag mentions languageId. They use the formats
            // language:{BrowserCode} and languageId:{Id}, which GetList and SetLanguageProperty
            // read back.
            if (data.Tags == null || !data.Tags.Any(f => f.IndexOf("languageId", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                var language = m_refSiteApi.GetLanguageById(data.LanguageId);

                if (language != null)
                {
                    if (data.Tags == null)
                        data.Tags = new List<string>();
                    data.Tags.Add(string.Format("language:{0}", language.BrowserCode));
                    data.Tags.Add(string.Format("languageId:{0}", language.Id));
                }
            }

            // An empty url posts to the endpoint root, which creates the entry.
            var response = POST<FindUpdateResponse, RelatedQuery>(string.Empty, data).Result;

            if (response == null)
                return null;

            // The stored entry is read back by its new id, so the caller gets the server's copy
            // with LanguageId resolved.
            return GetItem(response.Id);
        }

        public List<RelatedQuery> Add(List<RelatedQuery> data)
        {
            for (int position = 0; position < data.Count; position++)
            {
                // The caller's list is changed in place: each element is replaced by what Add
                // returns, which can be null.
                data[position] = Add(data[position]);
            }
            return data;
        }

        public void Delete(string id)
        {
            if (string.IsNullOrEmpty(id))
                return;

            var response = DELETE<FindBaseResponse>(id).Result;
            // A null response is ignored; only an explicit non-ok status throws.
            if (response != null && !response.Status.Equals("ok", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("The id:" + id + " missing.");
            }
        }

        public bool VerifyDuplicate(RelatedQuery data)
        {
            if (data == null)
                return false;

            if (data.Query.Equals(data.Suggestion, StringComparison.OrdinalIgnoreCase))
                return true;

            bool result = false;
            // At most 1000 entries sharing the languageId tag and query are fetched and checked.
            int size = 1000;

            var response = GET<FindListResponse<RelatedQuery>>(string.Format("list?tags=languageId:{0}&query={1}&size={2}", data.LanguageId, Uri.EscapeDataString(data.Query), size)).Result;
            if (response != null)
            {
                if (!response.Status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(response.Error);
                }

                if (response.Hits == null)
                    return false;

                // A duplicate is another entry, with a different Id, that has the same Suggestion,
                // compared case-sensitively. Given a stored entry {Id a, Query tv, Suggestion
                // television}, saving a new entry with the same pair is a duplicate, while
                // re-saving entry a itself is not.
                result = response.Total > 0 && response.Hits.Count(f => f.Id.Equals(data.Id) == false && f.Suggestion.Equals(data.Suggestion)) > 0;

                return result;
            }

            return result;
        }

        public List<RelatedQuery> GetByQuery(string query)
        {
            int size = 1000;
            int page = 1;

            var response = GET<FindListResponse<RelatedQuery>>(string.Format("list?query={0}&size={1}", Uri.EscapeDataString(query), size)).Result;
            if (response != null)
            {
                if (!response.Status.Equals("ok", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(response.Error);
                }

                List<RelatedQuery> result = response.Hits;
                if (result == null)
                    return null;

                // Pages of 1000 are fetched until the collected count reaches Total; with Total
                // 2500 this makes requests from 0, 1000 and 2000. A failed or empty later page
                // ends the loop with what was collected so far, whereas a non-ok first page
                // throws.
                while (response.Total > result.Count)
                {
                    page++;
                    int from = (page - 1) * size;

                    response = GET<FindListResponse<RelatedQuery>>(string.Format("list?query={0}&size={1}&from={2}", Uri.EscapeDataString(query), size, from)).Result;
                    if (response != null && response.Status.Equals("ok", StringComparison.OrdinalIgnoreCase) && response.Hits?.Count > 0)
                    {
                        result.AddRange(response.Hits);
                    }
                    else
                    {
                        break;
                    }
                }
                foreach (var item in result)
                {
                    SetLanguageProperty(item);
                }

                return result;
            }

            return null;
        }
    }
}
