/*
 * Wraps a MetadataId in a new added, updated or deleted metadata message. Each call creates a
 * fresh message around the given identifier.
 */
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Messages
{
    public class MetadataMessageFactory : IMetadataMessageFactory
    {
        public MetadataAddedMessage MetadataAddedMessage(MetadataId identifier)
        {
            return new MetadataAddedMessage { Metadata = identifier };
        }

        public MetadataUpdatedMessage MetadataUpdatedMessage(MetadataId identifier)
        {
            return new MetadataUpdatedMessage { Metadata = identifier };
        }

        public MetadataDeletedMessage MetadataDeletedMessage(MetadataId identifier)
        {
            return new MetadataDeletedMessage { Metadata = identifier };
        }
    }
}
