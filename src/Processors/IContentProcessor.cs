/*
 * SetNext links a following processor; Process handles one content item.
 */
namespace Jallavik.Cms.Find.Processors
{
    public interface IContentProcessor
    {
        IContentProcessor SetNext(IContentProcessor nextProcessor);

        void Process(ContentData content);
    }
}
