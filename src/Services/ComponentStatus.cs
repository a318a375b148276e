/*
 * Describes one component's health result. Equality compares Component and Message only and
 * ignores IsOk.
 */
namespace Jallavik.Cms.Find.Services
{
	public class ComponentStatus
	{
		public string Component { get; set; }
		public string Message { get; set; }
		public bool IsOk { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as ComponentStatus;
			return other != null &&
					other.Component == Component &&
					other.Message == Message;
		}
	}
}
