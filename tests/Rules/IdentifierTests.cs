// ContentId and TypeMappedContentId: their text form and equality.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System;
    using System.Collections.Generic;
    using Jallavik.Cms.Find.Messages;
    using Xunit;

    public class IdentifierTests
    {
        [Fact]
        public void ContentIdTextIsIdAndLanguageAndParsesBack()
        {
            // The text form is id, underscore, language, here "42_1036", and the string
            // constructor parses it back into both parts.
            var id = ContentId.Create("42", 1036);

            Assert.Equal("42_1036", id.ToString());
            var parsed = new ContentId(id.ToString());
            Assert.Equal("42", parsed.Id);
            Assert.Equal(1036, parsed.Language);
        }

        [Fact]
        public void ContentIdTextWithoutLanguageIsRejected()
        {
            // A text with no language part throws a plain Exception; Assert.Throws needs that
            // exact type.
            Assert.Throws<Exception>(() => new ContentId("42"));
        }

        [Fact]
        public void ContentIdsAreEqualByIdAndLanguage()
        {
            // The set lookups rely on Equals and GetHashCode both using the id and the language,
            // so a change in either one misses.
            var set = new HashSet<ContentId> { ContentId.Create("42", 1033) };

            Assert.Contains(ContentId.Create("42", 1033), set);
            Assert.DoesNotContain(ContentId.Create("42", 1036), set);
            Assert.DoesNotContain(ContentId.Create("43", 1033), set);
        }

        [Fact]
        public void TypeMappedIdIsPrefixedAndNotEqualToThePlainId()
        {
            // The text form gets the "custom_" prefix. Two mapped ids with the same id and
            // language are equal and share a hash. A mapped id never equals a plain ContentId with
            // the same values, so the mapped and unmapped documents keep separate ids.
            var mapped = TypeMappedContentId.Create("42", 1033);

            Assert.Equal("custom_42_1033", mapped.ToString());
            Assert.Equal(TypeMappedContentId.Create("42", 1033), mapped);
            Assert.Equal(mapped.GetHashCode(), TypeMappedContentId.Create("42", 1033).GetHashCode());
            Assert.False(mapped.Equals(ContentId.Create("42", 1033)));
            Assert.NotEqual(TypeMappedContentId.Create("42", 1036), mapped);
        }
    }
}
