// Stand-in for the Jallavik CMS (host program): paging, request information, languages and the object factory.
using System.Configuration;
using System.Linq;
using System.Web;
using Unity;

namespace Jallavik.Cms
{
    public class PagingInfo
    {
        public PagingInfo()
        {
        }

        public PagingInfo(int recordsPerPage, int currentPage)
        {
            RecordsPerPage = recordsPerPage;
            CurrentPage = currentPage;
        }

        public int RecordsPerPage { get; set; } = 50;
        public int CurrentPage { get; set; } = 1;
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
    }

    public class EkRequestInformation
    {
        public EkRequestInformation()
        {
            ContentLanguage = CmsStore.ContentLanguage;
            OriginalLanguageId = CmsStore.ContentLanguage;
            UserId = CurrentUserId();
            ConnectionString = ConfigurationManager.ConnectionStrings["Jallavik.DbConnection"]?.ConnectionString;
        }

        public int ContentLanguage { get; set; }
        public int OriginalLanguageId { get; set; }
        public long UserId { get; set; }
        public string ConnectionString { get; set; }

        private static long CurrentUserId()
        {
            HttpCookie cookie = null;
            try
            {
                cookie = HttpContext.Current?.Request.Cookies["cms_user"];
            }
            catch (HttpException)
            {
                // No request while the application starts.
            }

            if (cookie != null && long.TryParse(cookie.Value, out var id))
            {
                return id;
            }

            return long.TryParse(ConfigurationManager.AppSettings["cms:UserId"], out id) ? id : CmsStore.UserId;
        }
    }

    public interface ICmsObject
    {
        EkRequestInformation RequestInformation { get; set; }
    }

    public class LanguageData
    {
        public int Id { get; set; }
        public string BrowserCode { get; set; }
    }

    public class SiteAPI
    {
        public LanguageData GetLanguageById(int id) => CmsStore.Languages.FirstOrDefault(l => l.Id == id);

        public LanguageData[] GetAllLanguages() => CmsStore.Languages.ToArray();
    }

    public class DependencyContainer
    {
        public IUnityContainer UnityContainer { get; } = new UnityContainer();

        public T Get<T>() => UnityContainer.Resolve<T>();
    }

    public class RequestInfoProvider
    {
        public EkRequestInformation GetRequestInformation() => new EkRequestInformation();
    }

    public static partial class ObjectFactory
    {
        private static DependencyContainer _container = new DependencyContainer();

        public static RequestInfoProvider GetRequestInfoProvider() => new RequestInfoProvider();
    }
}
