/*
 * Collects delegate-based type mappings into a single TypeMapper, which callers read from Mapper
 * when registration is done.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Mapping;
using System;

namespace Jallavik.Cms.Find
{
    public class TypeMapperBuilder
    {
        private TypeMapper mapper;

        public TypeMapperBuilder()
        {
            this.mapper = new TypeMapper();
        }

        public TypeMapper Mapper
        {
            get
            {
                return this.mapper;
            }
        }

        /// <summary>
        /// The mapping is added to the mapper before its map delegate is set. This works because
        /// the same mapping object is changed later through the returned builder, where the caller
        /// can also call For.
        /// </summary>
        public TypeMappingBuilder Register(Func<ContentData, object> mapping)
        {
            var mapBuilder = new TypeMappingBuilder();
            this.mapper.AddMapping(mapBuilder.Mapping);
            return mapBuilder.Map(mapping);
        }
    }
}
