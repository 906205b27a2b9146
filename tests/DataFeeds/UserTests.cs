/*
 * Tests User's password hashing, checking and replacement, the text ToString gives with a role,
 * and that an EntityAction has a display name.
 */
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;
using Utils.Common;
using Xunit;

namespace Tests.DataFeeds
{
	public class UserTests
	{
		// Salted password hash and check, a new password replacing the old; roles carry rights with localized names.
		[Fact]
		public void PasswordsAndRights()
		{
			var user = new User("bob", "secret");
			Assert.NotEqual("secret", user.Password);
			Assert.True(user.Check("secret"));
			Assert.False(user.Check("Secret"));
			// The same password gives a different stored value for another login, so the hash
			// depends on more than the password.
			Assert.NotEqual(user.Password, new User("ann", "secret").Password);

			user.Update("changed");
			Assert.True(user.Check("changed"));
			Assert.False(user.Check("secret"));

			user.Role = new UserRole { Name = "Manager", Rights = new HashSet<EntityAction> { EntityAction.UserAdd, EntityAction.ConnectorEnable } };
			// ToString gives the login followed by the role name in parentheses.
			Assert.Equal("bob (Manager)", user.ToString());
			Assert.False(string.IsNullOrEmpty(EntityAction.ConnectorEnable.GetDisplayName()));
		}
	}
}
