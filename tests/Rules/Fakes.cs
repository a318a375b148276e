// Test doubles for the product's own interfaces, shared by the rule tests.
namespace Jallavik.Cms.Find.Tests.Rules
{
    using System.Collections.Generic;
    using System.Linq;
    using Jallavik.Cms.Find.Messages;
    using Jallavik.Messaging;
    using static Jallavik.Cms.Common.EkEnumeration;

    /// <summary>
    /// Keeps every emitted message in arrival order. Emit locks the list, so parallel emits, as in
    /// DeleteStrategyTests, don't corrupt it. Readers use Messages without the lock once emitting
    /// is over.
    /// </summary>
    internal class RecordingEmitter : IMessageEmitter
    {
        public List<object> Messages { get; } = new List<object>();

        public void Emit(object message)
        {
            lock (Messages)
            {
                Messages.Add(message);
            }
        }
    }

    internal class RootFolderRepository : IJallavikFolderRepository
    {
        /// <summary>
        /// Every id resolves to the folder with id 0 named "Root", and no folder has children.
        /// </summary>
        public FolderData Get(FolderId id) => new FolderData { Id = 0, Name = "Root" };

        public IEnumerable<FolderData> GetChildren(FolderId id) => Enumerable.Empty<FolderData>();
    }

    internal class NoTaxonomyRepository : IJallavikTaxonomyRepository
    {
        /// <summary>
        /// No content has categories and no category has children.
        /// </summary>
        public IEnumerable<TaxonomyData> GetByContent(ContentId identifier) => Enumerable.Empty<TaxonomyData>();

        public IEnumerable<TaxonomyData> GetChildren(TaxonomyId category) => Enumerable.Empty<TaxonomyData>();
    }

    internal class NoTagRepository : IJallavikTagRepository
    {
        public IEnumerable<TagData> GetTagsByObjectId(ContentId id, CMSObjectTypes type) => Enumerable.Empty<TagData>();

        public IEnumerable<long> GetObjectRelatedToTag(long tagId, CMSObjectTypes type) => Enumerable.Empty<long>();

        /// <summary>
        /// Tag lookups find nothing, and a lookup by id returns null.
        /// </summary>
        public TagData GetById(long tagId) => null;
    }
}
