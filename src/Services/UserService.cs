/*
 * Builds a User record for the current request. The record is marked admin when any group returned
 * for the request's user id has Id 1.
 */
using System.Linq;
using Jallavik.Cms.Common;
using Jallavik.Cms.User;

namespace Jallavik.Cms.Find.Services
{
	public class User
	{
		public bool IsAdmin { get; set; }
	}

	public class UserService
	{
		private readonly System.Func<IUserGroup> groupManagerFactory;
		
		public UserService()
		{ }

		public UserService(
			System.Func<IUserGroup> groupManagerFactory)
		{
			this.groupManagerFactory = groupManagerFactory;
		}

		public virtual User GetCurrentUser()
		{
			// A new group manager is taken from the factory on every call, and its
			// RequestInformation supplies the user id.
			var groupManager = groupManagerFactory();

			return new User
			{
				IsAdmin = groupManager
					.GetListForUser(groupManager.RequestInformation.UserId, EkEnumeration.GroupOrderBy.Id)
					.Any(IsAdministratorGroup)
			};
		}

		private bool IsAdministratorGroup(UserGroupData group)
		{
			return group.Id == 1;
		}
	}
}
