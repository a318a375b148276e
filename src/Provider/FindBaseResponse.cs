/*
 * JSON envelopes that FindClient deserializes: every reply carries Status and Error, list replies
 * add Hits and Total, writes return the new Id, and item lookups wrap one Item.
 */
using System.Collections.Generic;

namespace Jallavik.Cms.Find.Provider
{
    public class FindBaseResponse
    {
        public string Status { get; set; }

        public string Error { get; set; }
    }

    public class FindListResponse<T> : FindBaseResponse
    {
        public List<T> Hits { get; set; }

        public int Total { get; set; }
    }

    public class FindUpdateResponse : FindBaseResponse
    {
        public string Id { get; set; }
    }

    public class FindItemResponse<T> : FindBaseResponse
    {
        public T Item { get; set; }
    }
}
