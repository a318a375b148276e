/*
 * Contract for indexing, deleting and fetching search documents by string id.
 */
using System;

namespace Jallavik.Cms.Find
{
    public interface IDocumentRepository
    {
        bool Index(object document, string id);
        bool Delete(string id);
        bool DeleteAll(DateTime dateTime);
        T Get<T>(string id); 
    }
}
