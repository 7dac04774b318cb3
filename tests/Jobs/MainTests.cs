/*
 * Drives a signed-in phone through text commands and checks the screen dump each command returns,
 * covering Main's tabs, search, sorting, row previews and starting or resuming inspections. Every
 * test begins from its own App.SignedIn phone, so no phone state passes between tests. App.Device
 * and App.Preference read back what a screen implies from the device's database and stored
 * preferences. The private helpers parse dumps, finding a row's index by its quoted text or taking
 * one view's text from each row. AssertCounted ties a tab's header total to its row count, and
 * Inspect and AssertSummary replay fixed screen sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Device;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Jobs
{
	/// <summary>
	/// Main's lists, search and sort, the room preview, previous inspections and starting an
	/// inspection, on the synced sample data. Open sample reviews: Amelia's interim (room 101) and
	/// Farid's ad hoc one (room 202, with a poor curtain and a room-level charge).
	/// </summary>
	public class MainTests
	{
		[Fact]
		public void TheTabsListTheirInspectionsWithTheirCounts()
		{
			var phone = App.SignedIn();

			AssertCounted(phone.Command("screen"), "dueList", "Amelia Hughes");
			AssertCounted(phone.Command("tap overdueTextView"), "overdueList", "Emily Foster");
			AssertCounted(phone.Command("tap openTextView"), "openList", "Amelia Hughes");
			// The screen from this first tap is discarded; the counted ad hoc list is read from
			// the screen after the second tap.
			phone.Command("tap adhocInspectionsButton");
			AssertCounted(phone.Command("tap adhocInspectionsButton"), "adhocList", "Ben Carter");
			// The row index is looked up at tap time, so the test does not depend on where the
			// student falls in the list.
			var dialog = phone.Command("tap adhocList " + Row(phone.Command("screen"), "adhocList", "Ben Carter"));
			Assert.StartsWith("[Main] dialog", dialog);
			Assert.Equal(new[] { "Winter Interim", "Ad Hoc Inspection" }, Values(dialog, "inspectionTypeList", "name"));
			// The "\n" straight after the tag tells a plain Main screen apart from "[Main]
			// dialog", so this shows cancelling closed the type dialog.
			Assert.StartsWith("[Main]\n", phone.Command("tap cancelDialogText"));
			AssertCounted(phone.Command("tap completedInspectionsButton"), "completedList", "Ben Carter");
			AssertCounted(phone.Command("tap preArrivalText"), "duePreArrivalList", "Birch A1");
			// A null text makes AssertCounted require an empty list, whose header must then read a
			// total of 0.
			AssertCounted(phone.Command("tap openPreArrivalTextView"), "openPreArrivalList", null);
			AssertCounted(phone.Command("tap donePreArrivalTextView"), "donePreArrivalList", "Birch B1");
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void EnterFiltersAndStoresTheSearchAndClearingItShowsAllAgain()
		{
			var phone = App.SignedIn();
			// The unfiltered room column is the baseline; Where keeps its order, so later
			// comparisons also prove that filtering never reorders rows.
			var all = Values(phone.Command("screen"), "dueList", "listitem_dueInspection_roomTextView");
			phone.Command("type editText Elm");

			// The filter takes effect on Enter, and the stored SearchFilter preference is checked
			// against it.
			var screen = phone.Command("key editText Enter");

			Assert.Equal(all.Where(r => r.Contains("Elm")), Values(screen, "dueList", "listitem_dueInspection_roomTextView"));
			Assert.Equal("Elm", App.Preference("SearchFilter"));
			// The stored filter carries over to the overdue tab, whose room column has the id
			// roomNo rather than the due list's id.
			Assert.All(Values(phone.Command("tap overdueTextView"), "overdueList", "roomNo"), r => Assert.Contains("Elm", r));
			phone.Command("tap dueTextView");
			phone.Command("tap dueList 0");
			// Opening a row and coming back restores both the box text and the filtered list from
			// the stored search.
			screen = phone.Command("back");
			Assert.Contains("#editText EditText \"Elm\"", screen);
			Assert.Equal(all.Where(r => r.Contains("Elm")), Values(screen, "dueList", "listitem_dueInspection_roomTextView"));
			Assert.Equal(all, Values(phone.Command("tap clearFilterImage"), "dueList", "listitem_dueInspection_roomTextView"));
			Assert.Equal("", App.Preference("SearchFilter"));
			phone.Command("type editText zzz");
			// A search with no match leaves an empty list rather than failing.
			Assert.Contains("#dueList ListView (0 rows)", phone.Command("key editText Enter"));
			phone.Command("type editText z");
			phone.Command("key editText Enter");
			// Del on a one-letter search restores every row and clears the stored filter, the same
			// result as the clear icon.
			Assert.Equal(all, Values(phone.Command("key editText Del"), "dueList", "listitem_dueInspection_roomTextView"));
			Assert.Equal("", App.Preference("SearchFilter"));
			var adhoc = Values(phone.Command("tap adhocInspectionsButton"), "adhocList", "name");
			phone.Command("type editText B");
			phone.Command("key editText Enter");
			Assert.Equal(adhoc, Values(phone.Command("key editText Del"), "adhocList", "name"));
			phone.Command("tap preArrivalText");
			// The pre-arrival list is captured after choosing a sort, so the final comparison also
			// proves that clearing the search keeps that order.
			var rooms = Values(phone.Command("select orderBySpinner 2"), "duePreArrivalList", "DuePreArrivalItemRoomNumber");
			phone.Command("type editText Oak");
			phone.Command("key editText Enter");
			// The pre-arrival tab stores its search under the same SearchFilter key as the other
			// tabs.
			Assert.Equal("Oak", App.Preference("SearchFilter"));
			phone.Command("type editText O");
			Assert.Equal(rooms, Values(phone.Command("key editText Del"), "duePreArrivalList", "DuePreArrivalItemRoomNumber"));
			Assert.Equal("", App.Preference("SearchFilter"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void TheOrderBySpinnerAndDirectionIconSortEachListAndAreStored()
		{
			var phone = App.SignedIn();
			// With nothing chosen yet, the due list is in ascending student name order.
			Assert.True(Sorted(Values(phone.Command("screen"), "dueList", "listitem_dueInspection_studentNameTextView"), true));

			var screen = phone.Command("select orderBySpinner 1");

			// Room names are mapped to their DisplayOrder, so the check follows the database's
			// room order rather than the text of the names.
			Assert.True(Sorted(Values(screen, "dueList", "listitem_dueInspection_roomTextView").Select(DisplayOrder), true));
			Assert.True(Sorted(Values(phone.Command("tap sortDirectionImage"), "dueList", "listitem_dueInspection_roomTextView").Select(DisplayOrder), false));
			Assert.Equal("Room", App.Preference("OrderBySelection"));
			// Both the chosen column and the direction are stored as preferences.
			Assert.Equal("Desc", App.Preference("SortDirection"));
			phone.Command("tap overdueTextView");
			// Sorted is false for fewer than two values, so this also requires the overdue list to
			// have at least two rows.
			Assert.True(Sorted(Values(phone.Command("tap sortDirectionImage"), "overdueList", "roomNo").Select(DisplayOrder), false));
			phone.Command("tap adhocInspectionsButton");
			Assert.True(Sorted(Values(phone.Command("tap sortDirectionImage"), "adhocList", "name"), false));
			Assert.Contains("#orderBySpinner Spinner \"Room\" (1 of 4)", phone.Command("tap preArrivalText"));
			screen = phone.Command("select orderBySpinner 2");
			// Select takes a zero-based index while the dump counts from one: index 2 is shown as
			// "(3 of 4)".
			Assert.Contains("#orderBySpinner Spinner \"Block\" (3 of 4)", screen);
			Assert.True(Sorted(Values(screen, "duePreArrivalList", "DuePreArrivalItemBlockName"), true));
			screen = phone.Command("tap sortDirectionImage");
			Assert.Contains("image=sortDescendingSelected", screen);
			Assert.True(Sorted(Values(screen, "duePreArrivalList", "DuePreArrivalItemBlockName"), false));
			Assert.True(Sorted(Values(phone.Command("select orderBySpinner 3"), "duePreArrivalList", "DuePreArrivalItemAreaName"), true));
			// Pre-arrival sorting is stored under PreOrderBySelection, a key separate from the
			// main lists' OrderBySelection.
			Assert.Equal("Area", App.Preference("PreOrderBySelection"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ARowPreviewsTheRoomAndItsPreviousInspectionsAndSummaries()
		{
			var phone = App.SignedIn();
			phone.Command("tap adhocInspectionsButton");

			var screen = phone.Command("tap adhocList " + Row(phone.Command("screen"), "adhocList", "Farid Green"));

			Assert.StartsWith("[InspectionReviewStatic]", screen);
			// Only Poor is underlined, marking the recorded condition, while the other conditions
			// share one colour.
			Assert.Contains("#itemDescription TextView \"Curtains\" fg=#000000\n      #unspecifiedCondition TextView \"Unspecified\" fg=#919191\n      #newCondition TextView \"New\" fg=#919191\n      #goodCondition TextView \"Good\" fg=#919191\n      #poorCondition TextView \"Poor\" underlined", screen);
			// The room-level charge appears inline on its item row with its amount.
			Assert.Contains("#itemDescription TextView \"Smoke alarm cover    £15\"", screen);
			Assert.Contains("#StaffUseEditText EditText \"Reported by the student.\"", phone.Command("tap 2147483647"));
			phone.Command("back");
			phone.Command("tap dueInspectionsButton");
			screen = phone.Command("tap dueList " + Row(phone.Command("screen"), "dueList", "Ben Carter"));
			// The numbered buttons are the room's communal rooms; tapping 2 switches the item list
			// to that room's contents.
			Assert.Contains("#1 Button \"Oak First Floor Kitchen\"", screen);
			Assert.Contains("#2 Button \"Oak First Floor Lounge\"", screen);
			// Only the rows for the Desk item are joined, so the Poor marking is checked on that
			// item alone.
			Assert.Contains("#poorCondition TextView \"Poor\" underlined", string.Join("\n", App.Rows(screen, "InspectionItemsListView").Where(r => r.Contains("\"Desk\""))));
			Assert.Equal(new[] { "Sofa", "Table" }, Values(phone.Command("tap 2"), "CommunalInspectionItemsListView", "txtTitle"));
			screen = phone.Command("tap PreviousInspectionsText");
			Assert.StartsWith("[PreviousInspections]", screen);
			Assert.Contains("\"Oak 1.02 - Welcome Week Check\"", screen);
			// The Room and Student buttons both list the same earlier check.
			Assert.Contains("\"Oak 1.02 - Welcome Week Check\"", phone.Command("tap RoomButton"));
			Assert.Contains("\"Oak 1.02 - Welcome Week Check\"", phone.Command("tap StudentButton"));
			screen = phone.Command("tap StudentCompletedInspectionsList 0");
			AssertSummary(screen, phone);
			phone.Command("back");
			phone.Command("back");
			// Three backs step from the summary, through the previous inspections list and the
			// preview, to Main.
			phone.Command("back");
			screen = phone.Command("tap dueList " + Row(phone.Command("screen"), "dueList", "Chloe Davies"));
			Assert.Contains("#NoPreviousInspectionsText TextView \"No previous inspections\"", phone.Command("tap PreviousInspectionsText"));
			phone.Command("back");
			phone.Command("back");
			phone.Command("tap completedInspectionsButton");
			// As on the ad hoc button, the completed button is tapped twice before its list is
			// used.
			phone.Command("tap completedInspectionsButton");
			// The completed list opens the same summary as reached through previous inspections.
			AssertSummary(phone.Command("tap completedList " + Row(phone.Command("screen"), "completedList", "Ben Carter")), phone);
			Assert.StartsWith("[Main]", phone.Command("back"));
			phone.Command("tap preArrivalText");
			phone.Command("tap donePreArrivalTextView");
			screen = phone.Command("tap donePreArrivalList " + Row(phone.Command("screen"), "donePreArrivalList", "Birch B1"));
			Assert.Contains("Birch B1  >  Completed Inspection: Pre-Arrival Check", screen);
			// A completed pre-arrival check has no tenant-present box, unlike the summary for a
			// student's inspection.
			Assert.DoesNotContain("#TenantPresentCheckBox", screen);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void DueOpenAdhocAndPreArrivalInspectionsStartOrResumeOnTheEditScreen()
		{
			var phone = App.SignedIn();
			// The first student by name whose due inspection is not overdue, open or completed, so
			// starting it must create a new review.
			var student = (string)App.Device("SELECT StudentName FROM InspectionsToDo WHERE IsOverDue = 0 AND IsOpen = 0 AND IsCompleted = 0 ORDER BY StudentName LIMIT 1");
			// The review count is taken before any inspection starts, so the later comparison
			// counts only the reviews these starts add.
			var reviews = Convert.ToInt64(App.Device("SELECT COUNT(*) FROM Review"));

			Inspect(phone, "dueList", student, student);

			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM InspectionsToDo WHERE StudentName = @p0 AND IsOverDue = 0 AND IsOpen = 1", student));
			// The new open review is tied to the to-do row through its allocation and inspection
			// ids.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review r JOIN InspectionsToDo t ON t.AllocationId = r.allocationId AND t.InspectionId = r.inspectionId WHERE t.StudentName = @p0 AND t.IsOverDue = 0 AND r.isOpen = 1", student));
			Assert.Contains($"\"{student}\"", phone.Command("tap openTextView"));
			Inspect(phone, "openList", "Amelia Hughes", "Amelia Hughes");
			// Only one review was added overall: the fresh start created one, and resuming the
			// already open inspection created none.
			Assert.Equal(reviews + 1, App.Device("SELECT COUNT(*) FROM Review"));
			phone.Command("tap adhocInspectionsButton");
			phone.Command("tap adhocList " + Row(phone.Command("screen"), "adhocList", "Daniel Evans"));
			Assert.StartsWith("[InspectionReviewStatic]", phone.Command("tap inspectionTypeList 1"));
			phone.Command("tap InspectButton");
			Assert.StartsWith("[InspectionReviewEdit]", phone.Command("wait"));
			// The review started from the ad hoc dialog is flagged isAdHoc and left open.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = 1004 AND inspectionId = 3 AND isAdHoc = 1 AND isOpen = 1"));
			phone.Command("back");
			phone.Command("wait");
			phone.Command("back");
			// Each back is followed by a wait, leaving the edit screen and then the preview before
			// Main is used.
			phone.Command("wait");
			phone.Command("tap preArrivalText");
			// Pre-arrival rows are matched by room name, and the edit screen shows that room name
			// in its student name field.
			var screen = Inspect(phone, "duePreArrivalList", "Oak 2.02", "Oak 2.02");
			Assert.Contains("Current Inspection  >  Pre-Arrival Check", screen);
			// The pre-arrival review is keyed by residentialRoomId with allocationId -1 rather
			// than by a student's allocation.
			Assert.Equal(1L, App.Device("SELECT COUNT(*) FROM Review WHERE allocationId = -1 AND residentialRoomId = 104 AND inspectionId = 4 AND isOpen = 1"));
			Assert.Contains("\"Oak 2.02\"", phone.Command("tap openPreArrivalTextView"));
			Assert.Empty(phone.Crashes);
		}

		/// <summary>
		/// Taps the list's row showing that text, then Inspect; back on Main afterwards. Returns
		/// the edit screen, which must show the name.
		/// </summary>
		private static string Inspect(Phone phone, string list, string row, string name)
		{
			Assert.StartsWith("[InspectionReviewStatic]", phone.Command($"tap {list} {Row(phone.Command("screen"), list, row)}"));
			phone.Command("tap InspectButton");
			// The edit screen is read only after a wait, and that screen is what the caller
			// receives.
			var screen = phone.Command("wait");
			Assert.StartsWith("[InspectionReviewEdit]", screen);
			Assert.Contains($"#studentNameText TextView \"{name}\"", screen);
			phone.Command("back");
			phone.Command("wait");
			// Two backs, each followed by a wait, leave the edit screen and then the preview.
			phone.Command("back");
			Assert.StartsWith("[Main]", phone.Command("wait"));
			return screen;
		}

		/// <summary>
		/// Ben's completed welcome week check: its charge, condition update and notes.
		/// </summary>
		private static void AssertSummary(string screen, Phone phone)
		{
			Assert.StartsWith("[PreviousInspectionSummary]", screen);
			Assert.Contains("#PreviousInspectionChargesItemName TextView \"Repair\"", screen);
			Assert.Contains("#PreviousInspectionChargesItemAmount TextView \"£25.00\"", screen);
			// The tenant-present box is shown disabled, so the summary cannot be changed from
			// here.
			Assert.Contains("#TenantPresentCheckBox CheckBox \"Tenant present\" unchecked disabled", screen);
			screen = phone.Command("tap PreviousConditionUpdatesButton");
			// The item's name, previous condition and updated condition must appear in that order
			// as adjacent views.
			Assert.Contains("#PreviousInspectionConditionChangesItemName TextView \"Desk\"\n      #PreviousInspectionConditionChangesItemPreviousCondition TextView \"Good\"\n      #PreviousInspectionConditionChangesItemUpdatedCondition TextView \"Poor\"", screen);
			Assert.Contains("#StaffUseOnlyNotes EditText \"Desk drawer runner broken.\"", phone.Command("tap PreviousNoteButton"));
		}

		/// <summary>
		/// The header count equals the list's rows, and the list shows that text (or is empty).
		/// </summary>
		private static void AssertCounted(string screen, string list, string text)
		{
			var rows = App.Rows(screen, list);
			// The total's label is matched loosely, so "Total Inspections Due: 7" passes when the
			// list has 7 rows.
			Assert.Matches($"#inspectionTypeAndCount TextView \"Total [^\"]*: {rows.Count}\"", screen);
			// The screen is passed as the failure message, so a failed check prints the whole
			// dump.
			Assert.True(text == null ? rows.Count == 0 : rows.Any(r => r.Contains($"\"{text}\"")), screen);
		}

		private static int Row(string screen, string list, string text)
		{
			// The text must fill a whole quoted value, so "Oak 2.02" never matches inside a longer
			// name; the first matching row wins.
			var row = App.Rows(screen, list).FindIndex(r => r.Contains($"\"{text}\""));
			// A missing row fails here with its text named, rather than a tap on row -1 going
			// ahead.
			Assert.True(row >= 0, $"no row {text} in {list}");
			return row;
		}

		private static List<string> Values(string screen, string list, string id)
		{
			// A row without the view adds an empty entry rather than being skipped, so the result
			// stays aligned with row indexes.
			return App.Rows(screen, list).Select(r => Regex.Match(r, $"#{id} \\w+ \"([^\"]*)\"").Groups[1].Value).ToList();
		}

		private static long DisplayOrder(string room)
		{
			return (long)App.Device("SELECT DisplayOrder FROM ResidentialRoom WHERE name = @p0", room);
		}

		private static bool Sorted<T>(IEnumerable<T> values, bool ascending)
		{
			var list = values.ToList();
			var sorted = ascending ? list.OrderBy(v => v).ToList() : list.OrderByDescending(v => v).ToList();
			// Each value is compared with an ordered copy, so ["B","A"] passes as descending and
			// fails as ascending; fewer than two values always return false.
			return list.Count > 1 && list.Select((v, i) => Comparer<T>.Default.Compare(v, sorted[i]) == 0).All(same => same);
		}
	}
}
