/*
 * Assembles the content-indexing side of a messaging application by building change triggers,
 * message handlers, content processors, repositories and services, then attaching a receiver that
 * feeds an in-memory "modification" queue to the handler registry. Services are published through
 * ApplicationServices. Configure drives the whole setup, and its order matters: creating the
 * handlers is what lazily creates the shared change triggers that the indexing service and the
 * metadata handler capture afterwards. Triggers write to two emitters, one for modification
 * messages and one for indexing messages. Two small containers at the end either adapt the static
 * ObjectFactory container or do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using Microsoft.Practices.Unity;
using EPiServer.Find;
using Jallavik.Cms.Find.Adapters;
using Jallavik.Cms.Find.Handlers;
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;
using Jallavik.Cms.Find.Processors;
using Jallavik.Cms.Find.Services;
using Jallavik.Cms.Find.Triggers;
using Jallavik.Messaging;
using Jallavik.Messaging.InMemory;
using Jallavik.Storage;
using Jallavik.Cms.Find.Resources;

namespace Jallavik.Cms.Find.Application
{
    using global::Jallavik.Cms.Content;
    using global::Jallavik.Cms.Community;
    using global::Jallavik.Cms.Organization;
    using global::Jallavik.Cms.User;

    using ObjectFactory = global::Jallavik.Cms.ObjectFactory;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Configuration is held in settable properties, with defaults filled in by the constructor.
    /// Callers assign the Find client and the manager factories, then call Configure.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class JallavikIndexingApplicationDirector
    {
        /// <summary>
        /// These shared triggers stay null until RegisterChangeTriggers runs during handler
        /// registration. PrepareIndexingService and the metadata handler read them afterwards, so
        /// they must be filled by then.
        /// </summary>
        private ContentChangeTrigger contentChangeTrigger;
        private DelayedContentChangeTrigger delayedContentChangeTrigger;
        private FolderChangeTrigger folderChangeTrigger;
        private TaxonomyChangeTrigger taxonomyChangeTrigger;
        private MetadataChangeTrigger metadataChangeTrigger;
        private IndexChangeTrigger indexChangeTrigger;

        /// <summary>
        /// The content, folder, taxonomy and metadata triggers write to modificationMessageEmitter,
        /// while indexChangeTrigger and the content processors write to indexingMessageEmitter.
        /// </summary>
        private IMessageEmitter modificationMessageEmitter;
        private IMessageEmitter indexingMessageEmitter;

        /// <summary>
        /// RegisterMessageHandlers fills this registry with message-type-to-handler mappings, and
        /// it is handed to the dispatcher built in CreateMessageReceiver.
        /// </summary>
        public MessageHandlerRegistry Registry { get; set; }

        public IClient FindClient { get; set; }

        public ILogger Logger { get; set; }

        /// <summary>
        /// The factory delegates are passed as values into the repositories and services built
        /// during Configure, so whatever is assigned at that moment is what those objects capture.
        /// </summary>
        public Func<IContentManager> ContentManagerFactory { get; set; }

        public Func<IFolderManager> FolderManagerFactory { get; set; }

        public Func<ITag> TagFactory { get; set; }

        public Func<ITaxonomyManager> TaxonomyManagerFactory { get; set; }

        public Func<IUserGroup> UserGroupManagerFactory { get; set; }

        public Func<ILibraryManager> LibraryFactory { get; set; }

        /// <summary>
        /// Given both to the status service and published on its own through ApplicationServices.
        /// </summary>
        public IResourceProviderFactory ResourceProviderFactory { get; set; }

        /// <summary>
        /// Types.Mapper is read when the content processors are built, so mappings must be in place
        /// before Configure.
        /// </summary>
        public TypeMapperBuilder Types { get; set; }

        public IContainer DependencyContainer { get; set; }

        /// <summary>
        /// The constructor's instance goes to IndexingService. CreateContentModificationHandler
        /// builds a separate instance for its handler.
        /// </summary>
        private IJallavikContentUpdateHistoryRepository contentUpdateHistoryRepository;

        /// <summary>
        /// PrepareIndexingService overwrites this field. The folder handler builds its own service
        /// instance instead.
        /// </summary>
        private IContentService contentService;

        /// <summary>
        /// A single instance is shared by IndexingService, the folder handler and two of the status
        /// checks.
        /// </summary>
        private IJallavikCrawlHistoryRepository crawlHistoryRepository;

        /// <summary>
        /// Supplies a no-op logger, an empty registry and both message emitters up front, so that
        /// triggers built later can use them. FindClient, the factory delegates and
        /// AttachmentStrategy stay null here.
        /// </summary>
        public JallavikIndexingApplicationDirector()
        {
            Registry = new MessageHandlerRegistry();
            Logger = new NullLogger();
            Types = new TypeMapperBuilder();
            DependencyContainer = new ObjectFactoryContainer();
            ResourceProviderFactory = new DefaultResourceProviderFactory();
            contentUpdateHistoryRepository = new ContentUpdateHistoryRepository();
            crawlHistoryRepository = new CrawlHistoryRepository();
            modificationMessageEmitter = new ModificationMessageEmitterFactory().Create();
            indexingMessageEmitter = new IndexingMessageEmitterFactory().Create();
        }

        /// <summary>
        /// Gets or sets the custom attachment strategy.
        /// </summary>
        public Func<AssetPath, Attachment> AttachmentStrategy { get; set; }

        /// <summary>
        /// Handlers are registered before services are prepared because handler registration
        /// creates the shared triggers that IndexingService and the metadata handler receive. The
        /// receiver is added last, after the registry is filled.
        /// </summary>
        public virtual void Configure(MessagingApplicationBuilder appBuilder)
        {
            RegisterMessageHandlers();
            PrepareServices();
            appBuilder.Add(CreateModificationMessageReceiver());
        }

        /// <summary>
        /// Runs after RegisterMessageHandlers, and each step publishes one or more objects through
        /// ApplicationServices.
        /// </summary>
        private void PrepareServices()
        {
            PrepareIndexingService();
            PrepareStatusService();
            PrepareUserService();
            PrepareRepository();
            ApplicationServices.Set(ResourceProviderFactory);
        }

        private void PrepareRepository()
        {
            // Fresh repository instances are built here, separate from the ones given to handlers
            // and processors.
            ApplicationServices.Set(CreateJallavikTagRepository());
            ApplicationServices.Set(CreateJallavikContentRepository());
        }

        private void PrepareIndexingService()
        {
            // IndexingService receives the trigger fields as they stand at this point; they are
            // non-null only because handler registration ran first.
            contentService = CreateJallavikContentService();
            ApplicationServices.Set(new IndexingService(indexChangeTrigger, folderChangeTrigger, contentChangeTrigger, contentUpdateHistoryRepository, contentService, crawlHistoryRepository));
        }

        private void PrepareUserService()
        {
            var userService = new UserService(UserGroupManagerFactory);
            ApplicationServices.Set(userService);
        }

        private void PrepareStatusService()
        {
            // Four checks are added in this order: Find configuration, Find availability, crawl
            // status and total count. Each one builds a ComponentStatus whose labels come from the
            // resource provider passed in.
            var statusService = new ApplicationStatusService(ResourceProviderFactory);
            statusService.CheckStatusWith((IResourceProvider resources) =>
            {
                // Only checks that a service URL is configured, not that it can be reached. An
                // empty or whitespace URL counts as missing.
                if (!string.IsNullOrWhiteSpace(EPiServer.Find.Configuration.GetConfiguration().ServiceUrl))
                {
                    return new ComponentStatus { Component = resources.Get("findConfiguration"), Message = resources.Get("ok"), IsOk = true };
                }

                return new ComponentStatus { Component = resources.Get("findConfiguration"), Message = resources.Get("missing"), IsOk = false };
            });

            statusService.CheckStatusWith((IResourceProvider resources) =>
            {
                var status = new ComponentStatus { Component = resources.Get("findAvailability") };

                try
                {
                    // Take(0) asks for no hits, so the query serves only as a round trip to Find.
                    // A ServiceException marks Find as unavailable; any other exception is not
                    // caught by this check.
                    FindClient.Search<object>().Take(0).GetResult();
                    status.Message = resources.Get("available");
                    status.IsOk = true;
                }
                catch (ServiceException)
                {
                    status.Message = resources.Get("unavailable");
                    status.IsOk = false;
                }

                return status;
            });
            statusService.CheckStatusWith((IResourceProvider resources) =>
            {
                var status = new ComponentStatus { Component = resources.Get("crawlStatus") };

                try
                {
                    // Only ServiceException is caught here. The repository's status text becomes
                    // the message unchanged.
                    var currentStatus = crawlHistoryRepository.GetCurrentStatus();
                    status.Message = currentStatus.Status;
                    status.IsOk = true;
                }
                catch (ServiceException)
                {
                    status.Message = resources.Get("crawlStatusError");
                    status.IsOk = false;
                }

                return status;
            });
            statusService.CheckStatusWith((IResourceProvider resources) =>
            {
                var status = new ComponentStatus { Component = resources.Get("totalcount")};

                try
                {
                    var currentStatus = crawlHistoryRepository.GetCurrentStatus();
                    // A blank progress value is shown as "0": for example, Progress "" yields "0",
                    // while Progress "120" yields "120".
                    status.Message = string.IsNullOrWhiteSpace(currentStatus.Progress) ? "0" : currentStatus.Progress;
                    status.IsOk = true;
                }
                catch (ServiceException)
                {
                    status.Message = resources.Get("totalcounterror");
                    status.IsOk = false;
                }

                return status;
            });
            ApplicationServices.Set(statusService);
        }

        /// <summary>
        /// Builds the shared triggers lazily. If any of the content, folder, taxonomy or index
        /// triggers is null, all six are rebuilt; once they are all set, a later call does nothing.
        /// </summary>
        private void RegisterChangeTriggers()
        {
            if (contentChangeTrigger == null || folderChangeTrigger == null || taxonomyChangeTrigger == null || indexChangeTrigger==null)
            {
                contentChangeTrigger = new ContentChangeTrigger(modificationMessageEmitter, new ContentMessageFactory());
                // The delayed trigger is used only by RawPageBuilderContentProcessor in the
                // processor chain.
                delayedContentChangeTrigger = new DelayedContentChangeTrigger(modificationMessageEmitter, new ContentMessageFactory(), 15000);
                folderChangeTrigger = new FolderChangeTrigger(modificationMessageEmitter, new FolderMessageFactory());
                // The folder, taxonomy, metadata and content triggers are published through
                // ApplicationServices, while the delayed and index triggers live only in fields.
                ApplicationServices.Set(folderChangeTrigger);
                taxonomyChangeTrigger = new TaxonomyChangeTrigger(modificationMessageEmitter, new TaxonomyMessageFactory());
                ApplicationServices.Set(taxonomyChangeTrigger);
                metadataChangeTrigger = new MetadataChangeTrigger(modificationMessageEmitter, new MetadataMessageFactory());
                ApplicationServices.Set(metadataChangeTrigger);
                // This second instance replaces the one created at the start of the block, and it
                // is the one that is published and later passed to the content handler.
                contentChangeTrigger = new ContentChangeTrigger(modificationMessageEmitter, new ContentMessageFactory());
                ApplicationServices.Set(contentChangeTrigger);
                // The only trigger here that writes to the indexing emitter rather than the
                // modification emitter.
                indexChangeTrigger = new IndexChangeTrigger(indexingMessageEmitter, new IndexMessageFactory());
            }
        }

        private IMessageReceiver CreateModificationMessageReceiver()
        {
            Logger.Information("JallavikMessaging", "CreateModificationMessageReceiver", "");
            return CreateMessageReceiver(GetModificationQueue());
        }

        private BlockingCollection<object> GetModificationQueue()
        {
            Logger.Information("JallavikMessaging", "GetModificationQueue", "");
            var modificationQueue = GetQueue("modification");
            // Logging the queue's hash code lets entries from separate calls be compared to see
            // whether they received the same queue object.
            Logger.Information("JallavikMessaging", "GetModificationQueue", "queue-hashcode=" + modificationQueue.GetHashCode());
            return modificationQueue;
        }

        private BlockingCollection<object> GetQueue(string queueName)
        {
            Logger.Information("JallavikMessaging", "GetQueue", "queue["+queueName+"]");
            // A new InMemoryQueueStore scoped to the current AppDomain is created on each call,
            // and the queue is looked up by its name.
            return new InMemoryQueueStore(AppDomain.CurrentDomain).Get(queueName);
        }

        private IMessageReceiver CreateMessageReceiver(BlockingCollection<object> queue)
        {
            Logger.Information("JallavikMessaging", "CreateMessageReceiver", "queue-hashcode="+queue.GetHashCode());
            // The dispatcher is given the registry, so only message types registered in
            // RegisterMessageHandlers have handlers.
            return new InMemoryMessageReceiver(new FanOutMessageDispatcher(Registry), queue);
        }

        /// <summary>
        /// Content, folder and metadata messages each share one handler instance across their
        /// message types. Taxonomy added and updated messages share one handler, while deleted
        /// messages get another. The content handler is created first because doing so creates the
        /// shared triggers the metadata handler needs at the end.
        /// </summary>
        private void RegisterMessageHandlers()
        {
            Logger.Information("JallavikMessaging", "RegisterMessageHandlers", "");
            var contentModificationHandlers = CreateContentModificationHandler();
            Registry.Register<ContentAddedMessage>(contentModificationHandlers);
            Registry.Register<ContentUpdatedMessage>(contentModificationHandlers);
            Registry.Register<ContentDeletedMessage>(contentModificationHandlers);
            var folderModificationHandler = CreateFolderModificationHandler();
            Registry.Register<FolderAddedMessage>(folderModificationHandler);
            Registry.Register<FolderUpdatedMessage>(folderModificationHandler);
            Registry.Register<FolderDeletedMessage>(folderModificationHandler);
            Registry.Register<FolderMovedMessage>(folderModificationHandler);
            Registry.Register<FolderCopiedMessage>(folderModificationHandler);
            var taxonomyUpdatedModificationHandler = CreateTaxonomyUpdatedModificationHandler();
            var taxonomyDeletedModificationHandler = CreateTaxonomyDeletedModificationHandler();
            Registry.Register<TaxonomyAddedMessage>(taxonomyUpdatedModificationHandler);
            Registry.Register<TaxonomyUpdatedMessage>(taxonomyUpdatedModificationHandler);
            Registry.Register<TaxonomyDeletedMessage>(taxonomyDeletedModificationHandler);
            var metadataModificationHandler = CreateMetadataModificationHandler();
            Registry.Register<MetadataAddedMessage>(metadataModificationHandler);
            Registry.Register<MetadataUpdatedMessage>(metadataModificationHandler);
            Registry.Register<MetadataDeletedMessage>(metadataModificationHandler);
        }

        private ContentModificationHandler CreateContentModificationHandler()
        {
            var contentRepository = CreateJallavikContentRepository();
            var contentUpdateHistoryRepository = CreateJallavikContentUpdateHistoryRepository();
            // Must run before the constructor call below: it calls RegisterChangeTriggers, which
            // sets contentChangeTrigger, and that field is read on the next statement.
            var processor = CreateContentProcessors(indexingMessageEmitter);

            return new ContentModificationHandler(contentChangeTrigger, contentRepository, contentUpdateHistoryRepository, indexingMessageEmitter, processor, Logger);
        }

        private FolderModificationHandler CreateFolderModificationHandler()
        {
            var contentService = CreateJallavikContentService();

            // Gets newly created content and folder triggers on the modification emitter rather
            // than the shared trigger fields.
            return new FolderModificationHandler(new ContentChangeTrigger(modificationMessageEmitter, new ContentMessageFactory()), new FolderChangeTrigger(modificationMessageEmitter, new FolderMessageFactory()), contentService, crawlHistoryRepository, Logger);
        }

        private IContentService CreateJallavikContentService()
        {
            var contentRepository = CreateJallavikContentRepository();
            var folderRepository = CreateJallavikFolderRepository();
            Logger.Information("JallavikMessaging", "CreateContentService", "");
            // Each call builds new content and folder repositories for the service.
            return new ContentService(contentRepository, folderRepository);
        }

        private TaxonomyUpdatedModificationHandler CreateTaxonomyUpdatedModificationHandler()
        {
            var contentRepository = CreateJallavikContentRepository();
            var taxonomyRepository = CreateJallavikTaxonomyRepository();

            // Like the folder handler, this handler gets its own new trigger instances rather than
            // the shared fields.
            return new TaxonomyUpdatedModificationHandler(new ContentChangeTrigger(modificationMessageEmitter, new ContentMessageFactory()), new TaxonomyChangeTrigger(modificationMessageEmitter, new TaxonomyMessageFactory()), contentRepository, taxonomyRepository, Logger);
        }

        private TaxonomyDeletedModificationHandler CreateTaxonomyDeletedModificationHandler()
        {
            Logger.Information("JallavikMessaging", "CreateTaxonomyDeletedModificationHandler", "");
            var findContentRepository = CreateFindContentRepository();
            return new TaxonomyDeletedModificationHandler(new ContentChangeTrigger(modificationMessageEmitter, new ContentMessageFactory()), findContentRepository, Logger);
        }

        private MetadataModificationHandler CreateMetadataModificationHandler()
        {
            // Receives the shared index and folder triggers, which exist only because
            // CreateContentModificationHandler ran earlier in RegisterMessageHandlers.
            return new MetadataModificationHandler(indexChangeTrigger, folderChangeTrigger, Logger);
        }

        private IFindContentRepository CreateFindContentRepository()
        {
            Logger.Information("JallavikMessaging", "CreateFindContentRepository", "");
            return new FindContentRepository(FindClient,Logger);
        }

        private IJallavikFolderRepository CreateJallavikFolderRepository()
        {
            Logger.Information("JallavikMessaging", "CreateJallavikFolderRepository", "");
            return new JallavikFrameworkFolderRepository(FolderManagerFactory);
        }

        private IJallavikTagRepository CreateJallavikTagRepository()
        {
            Logger.Information("JallavikMessaging", "CreateJallavikTagRepository", "");
            return new JallavikFrameworkTagRepository(TagFactory);
        }

        private IJallavikContentRepository CreateJallavikContentRepository()
        {
            Logger.Information("JallavikMessaging", "CreateJallavikContentRepository", "");
            return new JallavikFrameworkContentRepository(ContentManagerFactory, LibraryFactory);
        }

        private IJallavikContentUpdateHistoryRepository CreateJallavikContentUpdateHistoryRepository()
        {
            Logger.Information("JallavikMessaging", "CreateJallavikContentUpdateHistoryRepository", "");
            return new ContentUpdateHistoryRepository();
        }

        private IJallavikTaxonomyRepository CreateJallavikTaxonomyRepository()
        {
            Logger.Information("JallavikMessaging", "CreateJallavikTaxonomyRepository", "");
            return new JallavikFrameworkTaxonomyRepository(ContentManagerFactory, TaxonomyManagerFactory);
        }

        /// <summary>
        /// RegisterChangeTriggers is called first because RawPageBuilderContentProcessor needs
        /// delayedContentChangeTrigger. The processors are chained in the order added, with
        /// NullContentProcessor last.
        /// </summary>
        private IContentProcessor CreateContentProcessors(IMessageEmitter messageEmitter)
        {
            RegisterChangeTriggers();
            Logger.Information("JallavikMessaging", "CreateContentProcessors", "");
            var folderRepository = CreateJallavikFolderRepository();
            var tagRepository = CreateJallavikTagRepository();
            var taxonomyRepository = CreateJallavikTaxonomyRepository();
            // The asset adapter gets these same folder and taxonomy repositories but builds its
            // own tag repository.
            var assetAdapter = CreateAssetAdapter(folderRepository, taxonomyRepository);

            return new ContentProcessorChainBuilder(Logger)
                .AddProcessor(new ProductContentProcessor(messageEmitter, folderRepository, taxonomyRepository, Types.Mapper, tagRepository))
                .AddProcessor(new SmartFormContentProcessor(messageEmitter, folderRepository, taxonomyRepository, Types.Mapper, tagRepository))
                .AddProcessor(new RawPageBuilderContentProcessor(delayedContentChangeTrigger))
                .AddProcessor(new PageBuilderContentProcessor(messageEmitter, folderRepository, taxonomyRepository, Types.Mapper, tagRepository))
                .AddProcessor(new AssetContentProcessor(messageEmitter, assetAdapter, Types.Mapper))
                .AddProcessor(new UnstructuredContentProcessor(messageEmitter, folderRepository, taxonomyRepository, Types.Mapper, tagRepository))
                .AddProcessor(new NullContentProcessor())
                .Chain;
        }

        private AssetAdapter CreateAssetAdapter(IJallavikFolderRepository folderRepository, IJallavikTaxonomyRepository taxonomyRepository)
        {
            Logger.Information("JallavikMessaging", "CreateAssetAdapter", "");
            var tagRepository = CreateJallavikTagRepository();

            // A strategy assigned by the caller is kept. Otherwise a default is installed, built
            // from the application's base directory and the ek_assetPath setting.
            if (AttachmentStrategy == null)
            {
                CreateAttachmentStrategy();
            }

            return new AssetAdapter(AttachmentStrategy, new ContentAdapter(folderRepository, taxonomyRepository, tagRepository));
        }

        /// <summary>
        /// Example on Windows with base directory C:\site\, setting "/assets/" and asset path
        /// docs\a.pdf: the setting becomes "\assets\", trimming gives "assets", and combining gives
        /// C:\site\assets\docs\a.pdf. A missing setting falls back to "/assets/", and both values
        /// are read once, when the strategy is built.
        /// </summary>
        private void CreateAttachmentStrategy()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string ekAssetPath = ConfigurationManager.AppSettings["ek_assetPath"] ?? "/assets/";

            AttachmentStrategy = (AssetPath assetPath) =>
            {
                // The download is wrapped in a delegate, so creating an Attachment does not itself
                // read storage.
                return new Attachment(() =>
                {
                    return StorageHelper.DownloadStream(Path.Combine(baseDirectory, ekAssetPath.Replace('/', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar), assetPath.ToString()));
                });
            };
        }
    }

    #region dependency injection

    /// <summary>
    /// A minimal container abstraction offering typed lookup and registration of one instance per
    /// call.
    /// </summary>
    public interface IContainer
    {
        T Get<T>();

        void RegisterInstance<T>(T instance);
    }

    /// <summary>
    /// Every call reads ObjectFactory's non-public static field _container by reflection;
    /// GetValue(null) is used because the field is static. Nothing is cached, so each call sees the
    /// field's current value.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ObjectFactoryContainer : IContainer
    {
        private DependencyContainer GetContainer()
        {
            return (DependencyContainer) typeof(ObjectFactory).GetField("_container", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        }

        public T Get<T>()
        {
            return GetContainer().Get<T>();
        }

        public void RegisterInstance<T>(T instance)
        {
            // Registers the instance directly on the wrapped UnityContainer.
            GetContainer().UnityContainer.RegisterInstance(instance);
        }
    }

    /// <summary>
    /// Get returns default(T), which is null for reference types and the zero value for value
    /// types, and registrations are discarded.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NullContainer : IContainer
    {
        public T Get<T>()
        {
            return default(T);
        }

        public void RegisterInstance<T>(T instance)
        {
        }
    }

    #endregion
}
