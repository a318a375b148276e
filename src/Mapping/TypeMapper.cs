using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jallavik.Cms.Find.Exceptions;
using Jallavik.Cms.Common;

namespace Jallavik.Cms.Find.Mapping
{
    /// <summary>
    /// TypeMapper is for custom mapping when the default mapping is not enough.
    /// </summary>
    public class TypeMapper
    {
        /// <summary>
        /// Mappings are enumerated newest first, so when several accept the same data, the one
        /// added last wins.
        /// </summary>
        private readonly Stack<IMappable<ContentData>> mappings;
        private readonly Dictionary<IMappable<ContentData>, Func<ContentData, object>> invocationCache;

        /// <summary>
        /// Constructor for TypeMapper
        /// </summary>
        public TypeMapper() 
        {
            mappings = new Stack<IMappable<ContentData>>();
            invocationCache = new Dictionary<IMappable<ContentData>, Func<ContentData, object>>();
        }

        /// <summary>
        /// To add an item that implements ITypeMapping<TResult>
        /// </summary>
        public void AddMapping<TResult>(ITypeMapping<TResult> mapping)
        {
           mappings.Push(mapping);
        }

        /// <summary>
        /// This will map the data to an instance of an item that has implemented ITypeMapping<TResult> interface
        /// </summary>
        /// <param name="data">ContentData of a detail</param>
        public object Map(ContentData data)
        {
            var mapping = mappings.Where(m => m.CanMap(data)).FirstOrDefault();

            if (mapping == null)
            {
                // IndexingContentProcessor.MapToCustomType catches this and treats it as "no
                // custom mapping".
                throw new MappingDoesNotExistException();
            }

            // The public Map method is looked up and bound once per mapping instance; later calls
            // reuse the cached delegate.
            if (!invocationCache.ContainsKey(mapping))
            {
                MethodInfo methodInfo = mapping.GetType().GetMethod("Map");
                Func<ContentData, object> invocation = Delegate.CreateDelegate(typeof(Func<ContentData, object>), mapping, methodInfo) as Func<ContentData, object>;

                invocationCache.Add(mapping, invocation);
            }

            return invocationCache[mapping](data);
        }
    }
}
