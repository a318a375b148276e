/*
 * Wires up the Find connector when the host starts. It builds one Find client from configuration
 * and one logger, and gives both to two application directors. The first director also gets
 * factories for the CMS managers and gets search settings registered in its dependency container.
 * The second gets a factory that wraps the client in a document repository. Both directors add
 * their parts to one shared MessagingApplicationBuilder, and Start runs only after both have done
 * so.
 */
using EPiServer.Find;
using Jallavik.Cms.Find.Logging;
using Jallavik.Cms.Find.Messaging;
using Jallavik.Cms.Find.Provider;
using Jallavik.Cms.Instrumentation;
using Jallavik.Cms.Search;
using Jallavik.Messaging;

namespace Jallavik.Cms.Find.Application
{
    using global::Jallavik.Cms.Community;
    using global::Jallavik.Cms.Content;
    using global::Jallavik.Cms.Organization;
    using global::Jallavik.Cms.User;

    /// <summary>
    /// Sets up the connector's services and starts its message receivers; the host calls Start() once, at its start.
    /// </summary>
    public static class JallavikFindBootstrapper
    {
        public static void Start()
        {
            var client = Client.CreateFromConfig();
            var logger = new Logger(new LogWriter());
            var appBuilder = new MessagingApplicationBuilder();

            // The manager properties take lambdas rather than instances, so each call the director
            // makes through a factory builds a new manager.
            var director = new JallavikIndexingApplicationDirector
            {
                FindClient = client,
                Logger = logger,
                ContentManagerFactory = () => new Framework.Content.ContentManager(),
                FolderManagerFactory = () => new FolderManager(),
                TagFactory = () => new TagManager(),
                TaxonomyManagerFactory = () => new TaxonomyManager(),
                UserGroupManagerFactory = () => new UserGroupManager(),
                LibraryFactory = () => new LibraryManager()
            };
            director.Configure(appBuilder);
            director.DependencyContainer.RegisterInstance<ISearchSettings>(new EpiFindSearchSettings());

            new FindIndexingApplicationDirector
            {
                FindClient = client,
                Logger = logger,
                DocumentRepositoryFactory = findClient => new FindDocumentRepository(findClient)
            }.Configure(appBuilder);

            appBuilder.Start();
        }
    }
}
