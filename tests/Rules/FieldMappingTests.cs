// FieldMappingUtility: the CMS search field names it maps, the end character it adds and removes, the string field selector.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jallavik.Cms.Find.Mapping;
    using Jallavik.Cms.Find.Models;
    using Xunit;

    public class FieldMappingTests
    {
        /// <summary>
        /// Each CMS search field maps to a model field name and type. "Folder.Id" is a nested path
        /// and "Text" keeps its name. "ebbediscontinued" maps to an empty name, while an unknown
        /// field maps to a null name. Both of those get type object.
        /// </summary>
        [Theory]
        [InlineData("title", "Title", typeof(string))]
        [InlineData("ebddatemodified", "ModificationDate", typeof(DateTime))]
        [InlineData("ebixmlconfigid", "XmlConfigId", typeof(int))]
        [InlineData("ebbprivate", "IsPrivate", typeof(bool))]
        [InlineData("ebifolderid", "Folder.Id", typeof(long))]
        [InlineData("ebbediscontinued", "", typeof(object))]
        [InlineData("ebttaxonomycategory", "Categories", typeof(List<object>))]
        [InlineData("Text", "Text", typeof(string))]
        [InlineData("unknownfield", null, typeof(object))]
        public void ProviderFieldMapsToModelFieldAndType(string providerField, string modelField, Type type)
        {
            // The result is a pair: the model field name as Key and its type as Value.
            var field = FieldMappingUtility.GetFieldNameWithType(providerField);

            Assert.Equal(modelField, field.Key);
            Assert.Equal(type, field.Value);
        }

        [Fact]
        public void ListFieldNamesItsSearchableSubField()
        {
            // A list field gives its element type and the sub-field that is searched. A plain
            // field such as Title gives null.
            var tags = FieldMappingUtility.GetListObjectSearchFieldByName("Tags");

            Assert.Equal(typeof(Tag), tags.ParentFieldType);
            Assert.Equal("Text", tags.SubFieldName);
            Assert.Null(FieldMappingUtility.GetListObjectSearchFieldByName("Title"));
        }

        /// <summary>
        /// Traced below: " Hello " is trimmed and gets " #". The all-blank Summary and the null
        /// Body stay as they are. Ids, including Reference.Id and the category Id, are untouched.
        /// Nested texts in Editor, Folder, categories and tags are marked too.
        /// </summary>
        [Fact]
        public void EndCharacterIsAddedToEveryTextButIdsAndBlanks()
        {
            var content = new UnstructuredContent
            {
                Id = "42",
                Title = " Hello ",
                Summary = "  ",
                Editor = new Author { FirstName = "Ada" },
                Folder = new Folder { Name = "News" },
                Reference = new DocumentReference { Id = "custom_42_1033" },
                Categories = new[] { new TaxonomyCategory { Id = "7", Name = "Sport", Path = @"\Sport", IdPath = @"\7" } },
                Tags = new[] { new Tag { Text = "red" } }
            };

            FieldMappingUtility.AddEndCharacterToStringProperty(content);

            Assert.Equal("42", content.Id);
            Assert.Equal("Hello #", content.Title);
            Assert.Equal("  ", content.Summary);
            Assert.Null(content.Body);
            Assert.Equal("Ada #", content.Editor.FirstName);
            Assert.Equal("News #", content.Folder.Name);
            Assert.Equal("custom_42_1033", content.Reference.Id);
            var category = content.Categories.Single();
            Assert.Equal(new[] { "7", "Sport #", @"\Sport #", @"\7 #" }, new[] { category.Id, category.Name, category.Path, category.IdPath });
            Assert.Equal("red #", content.Tags.Single().Text);
        }

        [Fact]
        public void EndCharacterSkipsMissingCategoriesAndTags()
        {
            // Categories and Tags are left null, and their absence raises no exception.
            var content = new UnstructuredContent { Title = "Hello" };

            FieldMappingUtility.AddEndCharacterToStringProperty(content);

            Assert.Equal("Hello #", content.Title);
            Assert.Null(content.Categories);
            Assert.Null(content.Tags);
        }

        [Fact]
        public void EndCharacterIsRemovedFromTextsEndingWithIt()
        {
            // Only a trailing " #" is removed: "42 #" gives "42" and "Hello #" gives "Hello". "C#"
            // has no space before the mark, and "x # y" has it mid-text, so both stay as they are.
            var mapping = new ContentMapping { ebicontentid = "42 #", title = "Hello #", ebtdescription = "C#", hithighlightedsummary = "x # y" };

            FieldMappingUtility.RemoveEndCharacterToStringProperty(mapping);

            Assert.Equal(new[] { "42", "Hello", "C#", "x # y" }, new[] { mapping.ebicontentid, mapping.title, mapping.ebtdescription, mapping.hithighlightedsummary });
            // The single-string form appends the same " #" end mark.
            Assert.Equal("term #", FieldMappingUtility.AddEndCharacterToString("term"));
        }

        [Fact]
        public void StringFieldSelectorReadsTheNamedStringField()
        {
            // Returns an expression tree, compiled here into a delegate that reads the named
            // property.
            var selector = FieldMappingUtility.GetStringFieldSelector<Tag>("Text", typeof(string)).Compile();

            Assert.Equal("blue", selector(new Tag { Text = "blue" }));
        }

        [Fact]
        public void StringFieldSelectorRejectsOtherTypes()
        {
            // Assert.Throws wants this exact type, so the selector must throw a plain Exception,
            // not a subclass.
            var error = Assert.Throws<Exception>(() => FieldMappingUtility.GetStringFieldSelector<Tag>("Id", typeof(long)));

            Assert.Equal("Field must be string", error.Message);
        }
    }
}
