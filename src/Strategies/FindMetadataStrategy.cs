/*
 * Passes meta type lifecycle events to the metadata change trigger as MetadataId values. An added
 * type queues an Add, an edited type an Update and a deleted type a Delete. No state is held
 * between calls, and the trigger is read from ApplicationServices when the strategy is
 * constructed.
 */
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Instrumentation;
using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find.Strategies
{
	public class FindMetadataStrategy : MetaDataStrategy
	{
		private readonly MetadataChangeTrigger metadataTrigger;

		public FindMetadataStrategy()
		{
			metadataTrigger = ApplicationServices.MetadataChangeTrigger;
		}

		public override void OnAfterMetaTypeAdded(MetaTypeBaseData metaType, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			metadataTrigger.Add(MetadataId.Create(metaType.Id));

			Log.WriteEndMethod();
		}

		public override void OnAfterMetaTypeEdited(MetaTypeBaseData metaType, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			metadataTrigger.Update(MetadataId.Create(metaType.Id));

			Log.WriteEndMethod();
		}

		public override void OnAfterMetaTypeDeleted(long metaTypeId, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			// Deletion receives only the id, which is passed straight through.
			metadataTrigger.Delete(MetadataId.Create(metaTypeId));
			
			Log.WriteEndMethod();
		}
	}
}
