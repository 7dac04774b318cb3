/*
 * Checks the sign-in screen: a fresh device opens on an empty user list, tapping a synced user
 * opens Main and stores their id, and back from Main returns there.
 */
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Jobs
{
	public class StartAndSignInTests
	{
		[Fact]
		public void FreshDeviceStartsOnTheSignInScreenFromItsLayout()
		{
			var phone = App.Fresh();

			var screen = phone.Command("screen");

			Assert.StartsWith("[UserSelection]", screen);
			Assert.Contains("#userListView ListView (0 rows)", screen);
			Assert.Contains("#syncTextView TextView \"Sync\"", screen);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void TappingAUserSignsInAndOpensMain()
		{
			var phone = App.Synced();

			var screen = phone.Command("tap userListView 0");

			Assert.StartsWith("[Main]", screen);
			// The preference holds text, so the user's id from the database is compared as a
			// string.
			Assert.Equal(App.Device("SELECT userId FROM User WHERE name = 'Aisha Khan'").ToString(), App.Preference("UserId"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void BackFromMainSignsOut()
		{
			var phone = App.SignedIn();

			var screen = phone.Command("back");

			Assert.StartsWith("[UserSelection]", screen);
			Assert.Empty(phone.Crashes);
		}
	}
}
