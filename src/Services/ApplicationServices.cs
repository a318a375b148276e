/*
 * Holds shared instances of the triggers, services, resource factory and repositories in static
 * properties that only this class can assign. Startup code fills each slot through a Set overload,
 * and other code then reads the properties directly. A property stays null until its Set overload
 * has run, and a later call replaces the earlier instance for every reader.
 */
using Jallavik.Cms.Find.Resources;
using Jallavik.Cms.Find.Triggers;

namespace Jallavik.Cms.Find.Services
{
	public static class ApplicationServices
	{
		public static ApplicationStatusService StatusService { get; private set; }
		public static FolderChangeTrigger FolderChangeTrigger { get; private set; }
		public static ContentChangeTrigger ContentChangeTrigger { get; private set; }
		public static MetadataChangeTrigger MetadataChangeTrigger { get; private set; }
		public static TaxonomyChangeTrigger TaxonomyChangeTrigger { get; private set; }
		public static IndexingService IndexingService { get; private set; }
		public static UserService UserService { get; private set; }
		public static IResourceProviderFactory ResourceFactory { get; private set; }
		public static IJallavikTagRepository TagRepository { get; private set; }
		public static IJallavikContentRepository ContentRepository { get; private set; }

		/// <summary>
		/// The Set overloads are picked by the argument's compile-time type, so an object is stored
		/// only in the slot matching its declared type. A bare null argument does not compile
		/// without a cast.
		/// </summary>
		public static void Set(FolderChangeTrigger trigger)
		{
			FolderChangeTrigger = trigger;
		}

		public static void Set(ContentChangeTrigger trigger)
		{
			ContentChangeTrigger = trigger;
		}

		public static void Set(MetadataChangeTrigger trigger)
		{
			MetadataChangeTrigger = trigger;
		}

		public static void Set(TaxonomyChangeTrigger trigger)
		{
			TaxonomyChangeTrigger = trigger;
		}

		public static void Set(ApplicationStatusService service)
		{
			StatusService = service;
		}

		public static void Set(IndexingService service)
		{
			IndexingService = service;
		}

		public static void Set(IResourceProviderFactory factory)
		{
			ResourceFactory = factory;
		}

		public static void Set(UserService service)
		{
			UserService = service;
		}

		public static void Set(IJallavikTagRepository tagRepository)
		{
			TagRepository = tagRepository;
		}
		
		public static void Set(IJallavikContentRepository contentRepository)
		{
			ContentRepository = contentRepository;
		}
	}
}
