/*
 * Maps a service call to an HTTP status and a message: non-local callers get 403, reindex runs
 * IndexAll and gets 200, and any other action, null included, gets 406.
 */
using Jallavik.Cms.Find.Services;
using System;

namespace Jallavik.Cms.Find.Web
{
	public class FindServiceViewModel
	{
		private readonly IIndexingService indexingService;

		public FindServiceViewModel(IIndexingService indexingService)
		{
			this.indexingService = indexingService;
		}

		public Tuple<int, string> ExecuteServiceCall(bool isAuthorized, String action)
		{
			if (isAuthorized)
			{
				if (action == "reindex")
				{
					indexingService.IndexAll();
					return Tuple.Create(200, "Reindexing..");
				}

				return Tuple.Create(406, "Action unsupported.");
			}
			else
			{
				return Tuple.Create(403, "This service can only be invoked locally.");
			}
		}
	}
}
