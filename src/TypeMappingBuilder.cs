/*
 * Builds one type mapping from delegates. Map sets how a record is converted and For sets which
 * records qualify. The nested mapping object is added to the mapper before its delegates are set,
 * so changes made through this builder still reach the registered mapping.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Mapping;
using System;

namespace Jallavik.Cms.Find
{
    public class TypeMappingBuilder
    {
        private DelegateTypeMapping mapping;

        public TypeMappingBuilder()
        {
            this.mapping = new DelegateTypeMapping();
        }

        public ITypeMapping<object> Mapping
        {
            get
            {
                return this.mapping;
            }
        }

        /// <summary>
        /// Optional step. Without it, CanMap accepts every record. It returns void, so it ends the
        /// fluent chain.
        /// </summary>
        public void For(Func<ContentData, bool> canMapDelegate)
        {
            this.mapping.CanMapDelegate = canMapDelegate;
        }

        public TypeMappingBuilder Map(Func<ContentData, object> mapDelegate)
        {
            this.mapping.MapDelegate = mapDelegate;
            return this;
        }

        /// <summary>
        /// Map and CanMap just call the stored delegates. Calling Map before a map delegate is set
        /// throws.
        /// </summary>
        class DelegateTypeMapping : ITypeMapping<object>
        {
            public Func<ContentData, object> MapDelegate { get; set; }
            public Func<ContentData, bool> CanMapDelegate { get; set; }

            public DelegateTypeMapping()
            {
                CanMapDelegate = c => true;
            }

            public object Map(ContentData data)
            {
                return this.MapDelegate(data);
            }

            public bool CanMap(ContentData data)
            {
                return this.CanMapDelegate(data);
            }
        }
    }
}
