/*
 * Fills a smart form model with the shared content adapter. It adds the XML configuration id when
 * one is present, then runs the string-field pass from the field mapping utility.
 */
using Jallavik.Cms.Common;
using Jallavik.Cms.Find.Mapping;
using Jallavik.Cms.Find.Messages;
using Jallavik.Cms.Find.Models;

namespace Jallavik.Cms.Find
{
    public class SmartFormAdapter
    {
        private readonly ContentAdapter contentAdapter;

        public SmartFormAdapter(
            IJallavikFolderRepository folderRepository,
            IJallavikTaxonomyRepository taxonomyRepository,
            IJallavikTagRepository tagRepository)
        {
            this.contentAdapter = new ContentAdapter(folderRepository, taxonomyRepository, tagRepository);
        }

        public SmartForm Adapt(ContentData contentData, SmartForm smartForm)
        {
            var form = contentAdapter.Adapt(contentData, smartForm);
            // Without an XML configuration, XmlConfigId keeps whatever value the passed-in form
            // already had.
            if(HasXmlConfiguration(contentData))
            {
                form.XmlConfigId = contentData.XmlConfiguration.Id;
            }
            // Runs last, after all fields including XmlConfigId have been set.
            FieldMappingUtility.AddEndCharacterToStringProperty(form);
            return form;
        }

        private bool HasXmlConfiguration(ContentData contentData)
        {
            return contentData.XmlConfiguration != null;
        }
    }
}
