/*
 * Heading and optional body of one message shown on the status page.
 */
namespace Jallavik.Cms.Find.Web
{
	public class MessageViewModel
	{
		public string Heading { get; set; }

		public string Body { get; set; }
	}
}
