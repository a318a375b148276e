/*
 * Implements the document repository over an EPiServer Find client, turning each operation into
 * one client call. Index, Delete and DeleteAll return the response's Ok flag rather than throwing
 * on a rejected request, and Get returns the first search hit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jallavik.Cms.Find.Models;
using EPiServer.Find;
using EPiServer.Find.Api.Querying.Filters;
using EPiServer.Find.Api.Querying.Queries;
using static EPiServer.Find.ClientExtensions;
using static EPiServer.Find.SearchExtensions;
using static EPiServer.Find.TypeSearchExtensions;
using Filters = EPiServer.Find.Filters;

namespace Jallavik.Cms.Find
{
    [ExcludeFromCodeCoverage]
    public class FindDocumentRepository : IDocumentRepository
    {
        private readonly IClient client;

        public FindDocumentRepository(IClient client)
        {
            this.client = client;
        }

        public bool Index(object document, string id)
        {
            return this.client.Index(
                document,
                indexCommand => indexCommand.Id = id)
                .Ok;
        }

        public bool Delete(string id)
        {
            // Deletes by an ids query on the single given id, so only the document stored under
            // that exact id is removed.
            return this.client.DeleteByQuery(new IdsQuery(new[] { id })).Ok;
        }

        public bool DeleteAll(DateTime dateTime)
        {
            // Removes every document whose index timestamp is earlier than dateTime, so documents
            // indexed at or after that moment remain.
            return this.client.Delete<object>(x => 
            Filters.LessThan(x.Timestamp(), dateTime))
                .Ok;
        }

        public T Get<T>(string id)
        {
            // FirstOrDefault yields default(T), which is null for reference types, when no
            // document has the id.
            return this.client.Search<T>()
                .Filter(new IdsFilter(new[] { id }))
                .GetResult()
                .FirstOrDefault();
        }
    }
}
