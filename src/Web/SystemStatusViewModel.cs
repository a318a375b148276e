/*
 * Wraps the component status list, which the constructor creates empty so callers can add without
 * null checks.
 */
using System.Collections.Generic;

namespace Jallavik.Cms.Find.Web
{
	public class SystemStatusViewModel
	{
		public SystemStatusViewModel()
		{
			this.Components = new List<ComponentStatusViewModel>();
		}

		public List<ComponentStatusViewModel> Components { get; private set; }
	}
}
