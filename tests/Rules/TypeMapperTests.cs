// TypeMapper, filled through TypeMapperBuilder as a site registers its custom mappings.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using Jallavik.Cms.Find.Exceptions;
    using Jallavik.Cms.Find.Mapping;
    using Xunit;

    public class TypeMapperTests
    {
        /// <summary>
        /// Accepts only content whose Title is not null, and maps it to the title with a "title:"
        /// prefix.
        /// </summary>
        public class TitleMapping : ITypeMapping<string>
        {
            public bool CanMap(ContentData data) => data.Title != null;

            public string Map(ContentData data) => "title:" + data.Title;
        }

        [Fact]
        public void LastRegisteredMappingThatCanMapWins()
        {
            var types = new TypeMapperBuilder();
            types.Register(d => "first");
            types.Register(d => "second");
            // For limits this mapping to content whose FolderId is 12, so other content skips it.
            types.Register(d => "for news").For(d => d.FolderId == 12);

            // With FolderId 3 the "for news" condition fails and the result is "second", not
            // "first", so the later registration that can map takes precedence.
            Assert.Equal("second", types.Mapper.Map(new ContentData { FolderId = 3 }));
            Assert.Equal("for news", types.Mapper.Map(new ContentData { FolderId = 12 }));
        }

        [Fact]
        public void TypedMappingClassIsInvoked()
        {
            var mapper = new TypeMapper();
            mapper.AddMapping(new TitleMapping());

            Assert.Equal("title:Hi", mapper.Map(new ContentData { Title = "Hi" }));
        }

        [Fact]
        public void NoMappingThatCanMapThrows()
        {
            var mapper = new TypeMapper();
            mapper.AddMapping(new TitleMapping());

            // A ContentData with no Title makes CanMap false, so no mapping applies; a mapper with
            // no mappings throws the same exception.
            Assert.Throws<MappingDoesNotExistException>(() => mapper.Map(new ContentData()));
            Assert.Throws<MappingDoesNotExistException>(() => new TypeMapper().Map(new ContentData()));
        }
    }
}
