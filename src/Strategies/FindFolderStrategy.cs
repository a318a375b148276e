/*
 * Forwards folder events to the folder change trigger, making one call per event with the ids
 * wrapped in FolderId. No state is kept between calls. Unlike the content strategies, the delete
 * notification is sent from the before-delete hook.
 */
using Jallavik.Cms.Extensibility;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Cms.Instrumentation;
using Jallavik.Cms.Find.Messages;

namespace Jallavik.Cms.Find.Strategies
{
	public class FindFolderStrategy : FolderStrategy
	{
		private readonly FolderChangeTrigger folderTrigger;

		public FindFolderStrategy()
		{
			folderTrigger = ApplicationServices.FolderChangeTrigger;
		}

		public override void OnAfterUpdateFolder(FolderData folderData, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			folderTrigger.Update(new FolderId(folderData.Id));

			Log.WriteEndMethod();
		}

		public override void OnBeforeDeleteFolder(long Id, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			folderTrigger.Delete(new FolderId(Id));

			Log.WriteEndMethod();
		}

		public override void OnAfterCopy(long oldFolderID, long newFolderID, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			// Copy passes the source and new ids together, while move passes only the moved
			// folder's id.
			folderTrigger.Copy(new FolderId(oldFolderID), new FolderId(newFolderID));

			Log.WriteEndMethod();
		}

		public override void OnAfterMove(long folderID, CmsEventArgs eventArgs)
		{
			Log.WriteStartMethod();

			folderTrigger.Move(new FolderId(folderID));

			Log.WriteEndMethod();
		}
	}
}
