/*
 * Tests editing inside an open inspection on the synced sample data, through the same scripted
 * phone. Row indexes in commands address the expandable list as currently rendered, so expanding a
 * group shifts the indexes of the rows below it. The tests therefore expand first and then tap by
 * index, or look a row up by its text. Results are checked in two places: the screen dump (text,
 * colours and images) and small helpers that read the device or image database. Each helper folds
 * a matching row into one string and returns null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Device;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Jobs
{
	/// <summary>
	/// Inside an inspection, on the synced sample data: Amelia's open interim (due row 0, room 101,
	/// review ...0001) whose room group holds the kitchen (communal room 1, with student comments)
	/// and the lounge (communal room 2, shared by rooms 101 and 102); Ben (due row 1, room 102)
	/// has a note on his desk from his completed check.
	/// </summary>
	public class InspectionEditTests
	{
		const string Review = "b1a7c3d2-0001-4e5f-8a9b-000000000001";
		const string Residential = "residentialRoomExpandableListView";
		const string Communal = "communalRoomExpandableListView";

		[Fact]
		public void TheRoomButtonsSwitchBetweenTheStudentRoomTheCommunalRoomsAndGeneralNotes()
		{
			var phone = App.Inspecting(0);

			// Expanding group 0 inserts the bed's actions and "+ ADD NEW" directly after it.
			var screen = phone.Command($"expand {Residential} 0");
			Assert.Equal(new[] { "Bed", "Clean", "Repair", "Replace", "+ ADD NEW", "Mattress", "Desk", "Desk Chair", "Wardrobe", "Curtains", "Other Actions" }, Names(screen, Residential));
			// Room button 1 switches to the kitchen, so the residential list disappears.
			screen = phone.Command("tap 1");
			Assert.DoesNotContain($"#{Residential}", screen);
			Assert.Equal(new[] { "Room Comments", "Fridge Freezer", "Oven", "Table", "Other Actions" }, Names(screen, Communal));
			// The selected room button is shown with the colours in this dump.
			Assert.Contains("#1 Button \"Oak First Floor Kitchen\" fg=#ededed bg=#3b3b3b", screen);
			screen = phone.Command($"expand {Communal} 1");
			// Group 0 is the room's comments, so the fridge freezer is group 1 and its actions
			// follow it.
			Assert.Equal(new[] { "Room Comments", "Fridge Freezer", "Clean", "Repair", "Replace", "+ ADD NEW", "Oven", "Table", "Other Actions" }, Names(screen, Communal));
			Assert.Equal(new[] { "Sofa", "Table", "Other Actions" }, Names(phone.Command("tap 2"), Communal));
			// This button shows the general notes, with neither list on screen.
			screen = phone.Command("tap 2147483647");
			Assert.DoesNotContain($"#{Communal}", screen);
			Assert.Contains("#reportToStudentEditText EditText", screen);
			Assert.Contains("#staffUseEditText EditText", screen);
			// Room button 101 goes back to the student's own room.
			screen = phone.Command("tap 101");
			Assert.Contains("#inventoryItemName TextView \"Bed\"", screen);
			Assert.DoesNotContain("#staffUseEditText", screen);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ChoosingAConditionRecordsTheChangeAndChoosingTheRecordedOneRevertsIt()
		{
			var phone = App.Inspecting(0);

			var screen = phone.Command($"tap {Residential} 0 inventoryItemPoorCondition");
			Assert.Contains("#inventoryItemPoorCondition TextView \"Poor\" underlined fg=#bf000f", screen);
			// Choosing Poor stores history from 3 to 4 for the bed.
			Assert.Equal("3>4", History("residentialRoomId = 101 AND inventoryItemId = 1"));
			screen = phone.Command($"tap {Residential} 0 inventoryItemGoodCondition");
			Assert.Contains("#inventoryItemGoodCondition TextView \"Good\" underlined fg=#3f3f3f", screen);
			// Choosing Good, the base condition, deletes the history row rather than storing a
			// change from 3 to 3.
			Assert.Null(History("residentialRoomId = 101 AND inventoryItemId = 1"));
			phone.Command("tap 1");
			screen = phone.Command($"tap {Communal} 1 replace_condition");
			Assert.Contains("#replace_condition TextView \"Replace\" underlined fg=#bf000f", screen);
			// The communal side behaves the same for item 7 in the kitchen, from 3 to 5 and then
			// reverted.
			Assert.Equal("3>5", History("communalRoomId = 1 AND inventoryItemId = 7"));
			phone.Command($"tap {Communal} 1 good_condition");
			Assert.Null(History("communalRoomId = 1 AND inventoryItemId = 7"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void AConditionNoteIsAddedPublishedByDefaultThenEditedAndRemoved()
		{
			var phone = App.Inspecting(0);
			// The publish default is read from Configuration when the note dialog opens, so it is
			// set first.
			App.Device("UPDATE Configuration SET Value = 'True' WHERE Name = 'ConditionNotePublishDefault'");

			var screen = phone.Command($"tap {Residential} 0 inventoryItemAddText");
			Assert.Contains("#conditionNoteAddPublish CheckBox \"Published\" checked", screen);
			phone.Command("type inspectionReviewConditionNoteAddEditText Scratch on the headboard");
			phone.Command("tap inspectionReviewConditionNoteSaveTextView");
			// The note is stored as published (1), with creation user 3.
			Assert.Equal("Scratch on the headboard|1|3", Note(Review));
			screen = phone.Command($"tap {Residential} 0 inventoryItemAddText");
			Assert.Contains("#conditionNote_creationUserTextView TextView \"+ Aisha Khan\"", screen);
			phone.Command("expand inspectionReviewConditionNoteExpandableLitView 0");
			phone.Command("type inspectionReviewConditionNoteExpandableLitView 1 expandableListitem_inspectionReview_conditionNote_editable_note Deep scratch on the headboard");
			phone.Command("tap inspectionReviewConditionNoteExpandableLitView 1 expandableListitem_inspectionReview_conditionNote_editable_publishedCheckbox");
			screen = phone.Command("tap inspectionReviewConditionNoteExpandableLitView 1 expandableListitem_inspectionReview_conditionNote_editable_saveButton");
			// Editing changes the text and the published flag to 0, while the creation user stays
			// 3.
			Assert.Equal("Deep scratch on the headboard|0|3", Note(Review));
			Assert.Contains("#conditionNote_noteTextView TextView \"Deep scratch on the headboard\"", screen);
			phone.Command("expand inspectionReviewConditionNoteExpandableLitView 0");
			screen = phone.Command("tap inspectionReviewConditionNoteExpandableLitView 1 expandableListitem_inspectionReview_conditionNote_editable_removeButton");
			Assert.Null(Note(Review));
			// Remove deletes the row and leaves the note list empty.
			Assert.Contains("#inspectionReviewConditionNoteExpandableLitView ExpandableListView (0 rows)", screen);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ANoteFromAnEarlierReviewCannotBeOpenedForEditing()
		{
			var phone = App.Inspecting(1);

			// For due row 1, list row 2 is the desk, which carries a note from an earlier review.
			var screen = phone.Command($"tap {Residential} 2 inventoryItemAddText");
			Assert.Contains("#conditionNote_creationUserTextView TextView \"Tom Brown\"", screen);
			Assert.Contains("#conditionNote_noteTextView TextView \"Drawer runner broken\"", screen);
			screen = phone.Command("expand inspectionReviewConditionNoteExpandableLitView 0");
			Assert.Contains("ExpandableListView (1 rows)", screen);
			// The note expands, but it offers no save button, so it cannot be edited.
			Assert.DoesNotContain("editable_saveButton", screen);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void PhotosFillAnItemsThreeSlotsAndALongPressPreviewsOne()
		{
			// A real 320x240 JPEG in the temp folder stands in for the camera's result once
			// CAMERA_IMAGE points at it.
			var image = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N") + ".jpg");
			using (var bitmap = new Bitmap(320, 240))
			{
				using (var graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.SteelBlue);
				}
				bitmap.Save(image, ImageFormat.Jpeg);
			}
			var phone = App.Inspecting(0);

			phone.Command($"tap {Residential} 0 addPicture1");
			// Before CAMERA_IMAGE is set a tap stores nothing. "1 = 1" matches every row, and
			// group_concat over no rows is NULL, so the result is null.
			Assert.Null(Photos("1 = 1"));
			Environment.SetEnvironmentVariable("CAMERA_IMAGE", image);
			phone.Command($"tap {Residential} 0 addPicture1");
			phone.Command($"tap {Residential} 0 addPicture2");
			var screen = phone.Command($"tap {Residential} 0 addPicture3");
			// Each of the three slots in row 0 now shows a 40x40 thumbnail.
			Assert.Equal(3, Row(screen, Residential, 0).Split('\n').Count(l => l.Contains("image=bitmap 40x40")));
			Assert.Equal("1,2,3", Photos("residentialRoomId = 101 AND inventoryItemId = 1 AND reviewId = @p0", Review));
			// The photo in slot 1 has both a full image and a thumbnail stored.
			Assert.Equal(1L, TestDatabase.ScalarIn("Inspections-Images.s3db", "SELECT COUNT(*) FROM Photo WHERE length(photo) > 0 AND length(thumbnail) > 0 AND \"order\" = 1"));
			screen = phone.Command($"long {Residential} 0 addPicture2");
			// A long press previews the full 320x240 image, not the thumbnail.
			Assert.Contains("#imagePreviewImageView ImageView image=bitmap 320x240", screen);
			Assert.StartsWith("[InspectionReviewEdit]\n", phone.Command("tap imagePreviewCloseTextView"));
			// Row 1 got no photos, so a long press there opens no preview.
			Assert.StartsWith("[InspectionReviewEdit]\n", phone.Command($"long {Residential} 1 addPicture1"));
			File.Delete(image);
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ACommunalRoomShowsItsStudentCommentsForAnItemAndForTheRoom()
		{
			var phone = App.Inspecting(0);
			phone.Command("tap 1");

			// Group 0 of the communal list is the room's comments; tapping it opens a dialog with
			// the room-level comment and its author.
			var screen = phone.Command($"tap {Communal} 0");
			Assert.StartsWith("[InspectionReviewEdit] dialog", screen);
			Assert.Contains("\"The extractor fan is very loud.\"", screen);
			Assert.Contains("\"Ben Carter\"", screen);
			phone.Command("tap close");
			screen = phone.Command($"tap {Communal} 1 student_comment");
			Assert.Contains("#lblComment TextView \"The freezer door does not close properly...\"", screen);
			// An item's comment button shows only that item's comment and not the room-level one.
			Assert.DoesNotContain("extractor", screen);
			Assert.StartsWith("[InspectionReviewEdit]\n", phone.Command("tap close"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void AnActionIsChargedAtACustomPriceThenEditedToNoChargeAndRemoved()
		{
			var phone = App.Inspecting(0);
			phone.Command($"expand {Residential} 0");

			// With the bed expanded, row 3 is Replace. Its charge defaults to the top of the guide
			// range, £250.00, and a new action has no remove button.
			var screen = phone.Command($"tap {Residential} 3");
			Assert.StartsWith("[NewAction]", screen);
			Assert.Contains("#textGuidePrice TextView \"£50.00 - £250.00\"", screen);
			Assert.Contains("#textCharge TextView \"£250.00\"", screen);
			Assert.DoesNotContain("#textRemoveAction", screen);
			phone.Command("tap textQuantityCustom");
			phone.Command("type customQuantity ");
			// An emptied custom quantity falls back to 1.
			Assert.Contains("#textQuantity TextView \"1\"", phone.Command("tap textOk"));
			phone.Command("tap textChargeCustom");
			phone.Command("type customValue ");
			// An emptied custom value keeps the dialog open.
			Assert.StartsWith("[NewAction] dialog", phone.Command("tap textOk"));
			phone.Command("type customValue 40");
			phone.Command("type customQuantity 2");
			// The custom price 40 times quantity 2 gives £80.00.
			Assert.Contains("#textCharge TextView \"£80.00\"", phone.Command("tap textOk"));
			phone.Command("type textChargeDescription " + new string('x', 230));
			phone.Command("tap textApplyAction");
			screen = phone.Command("wait");
			Assert.Contains("#subItemName TextView \"Replace   £80.00\" fg=#c00012", screen);
			// The 230-character description is stored as 220 characters.
			Assert.Equal("Replace|40|2|220", Charge("t.taskInventoryItemId = 1"));

			screen = phone.Command($"tap {Residential} 3");
			Assert.Contains("#textQuantity TextView \"2\"", screen);
			Assert.Contains("#textRemoveAction TextView", screen);
			phone.Command("tap textDoNotCharge");
			phone.Command("type textChargeDescription Cleaned on the spot");
			phone.Command("tap textApplyAction");
			Assert.Contains("#subItemName TextView \"Replace   £0.00\"", phone.Command("wait"));
			// Do not charge stores amount 0 but keeps quantity 2. The description "Cleaned on the
			// spot" is 19 characters.
			Assert.Equal("Replace|0|2|19", Charge("t.taskInventoryItemId = 1"));

			phone.Command($"tap {Residential} 3");
			phone.Command("tap textRemoveAction");
			screen = phone.Command("wait");
			Assert.Contains("#subItemName TextView \"Replace\"\n", screen);
			// Removing deletes the task and its charge, and the row shows only the action name
			// again.
			Assert.Null(Charge("t.taskInventoryItemId = 1"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void ACommunalChargeIsSplitByTheRoomsInTheGroup()
		{
			var phone = App.Inspecting(0);
			// The lounge is shared by rooms 101 and 102, which gives the two-room split message.
			phone.Command("tap 2");
			phone.Command($"expand {Communal} 0");

			var screen = phone.Command($"tap {Communal} 2");
			Assert.Contains("#textCommunalChargeSplit TextView \"This charge has been split across the group containing 2 residential rooms.\"", screen);
			Assert.Contains("#textCharge TextView \"£30.00\"", screen);
			phone.Command("tap textApplyAction");
			phone.Command("wait");
			// The amount stored is the £30.00 shown.
			Assert.Equal("Repair|30|1|0", Charge("t.taskInventoryItemId = 9 AND t.taskId IN (SELECT taskId FROM CommunalRoomTask WHERE communalRoomId = 2)"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void AnAdHocChargeIsAddedOnAnItemAndOnTheRoomThenEditedAndRemoved()
		{
			var phone = App.Inspecting(0);
			phone.Command($"expand {Residential} 0");

			// Row 4 is the bed's "+ ADD NEW", so the item spinner starts on Bed.
			var screen = phone.Command($"tap {Residential} 4");
			Assert.StartsWith("[AdhocCharge]", screen);
			Assert.Contains("#inventoryItemSpinner Spinner \"Bed\"", screen);
			Assert.DoesNotContain("#titleValidationText", screen);
			// Apply without a title shows the validation message and adds nothing.
			Assert.Contains("#titleValidationText TextView \"Please enter a title\"", phone.Command("tap applyText"));
			phone.Command("type titleEditText Broken slat");
			phone.Command("type descriptionEditText Slat snapped");
			phone.Command("tap chargeText");
			phone.Command("type chargeValueEditText 12.50");
			phone.Command("type quantityEditText 2");
			// 12.50 times 2 gives £25.00.
			Assert.Contains("#chargeText TextView \"£25.00\"", phone.Command("tap okChargeText"));
			phone.Command("tap applyText");
			screen = phone.Command("wait");
			Assert.Contains("#subItemName TextView \"Broken slat    £25.00\" fg=#3d590e", screen);
			// The stored amount is the unit price 12.5 with quantity 2, and "Slat snapped" is 12
			// characters.
			Assert.Equal("Broken slat|12.5|2|12", Charge("t.taskInventoryItemId = 1"));
			Assert.Equal("1", App.Device("SELECT IsCustomAction FROM ActionInventoryItem a JOIN Task t ON t.inventoryItemActionId = a.inventoryItemActionId WHERE t.name = 'Broken slat'").ToString());

			// The new ad hoc charge now sits at row 1, directly under the bed.
			screen = phone.Command($"tap {Residential} 1");
			Assert.Contains("#titleEditText EditText \"Broken slat\"", screen);
			Assert.Contains("#chargeText TextView \"£25.00\"", screen);
			phone.Command("type titleEditText Broken slats");
			phone.Command("tap enterQuantityText");
			phone.Command("type quantityEditText 3");
			phone.Command("tap okChargeText");
			phone.Command("tap applyText");
			// 12.50 times 3 gives £37.50.
			Assert.Contains("#subItemName TextView \"Broken slats    £37.50\"", phone.Command("wait"));
			Assert.Equal("Broken slats|12.5|3|12", Charge("t.taskInventoryItemId = 1"));

			phone.Command($"tap {Residential} 1");
			screen = phone.Command("tap removeText");
			Assert.DoesNotContain("Broken slats", screen);
			Assert.Null(Charge("t.taskInventoryItemId = 1"));

			phone.Command($"expand {Residential} 6");
			// The second "+ ADD NEW" row is found by its text because its index depends on what is
			// expanded; it belongs to the room rather than an item.
			screen = phone.Command($"tap {Residential} {Row(phone.Command("screen"), Residential, "+ ADD NEW", 1)}");
			Assert.Contains("#inventoryItemSpinner Spinner \"Room\"", screen);
			phone.Command("type titleEditText Smoke alarm cover");
			phone.Command("tap applyText");
			Assert.Contains("#subItemName TextView \"Smoke alarm cover    £0.00\"", phone.Command("wait"));
			// With no charge entered, the row is stored with amount 0, quantity 1, an empty
			// description and no inventory item.
			Assert.Equal("Smoke alarm cover|0|1|0", Charge("t.taskInventoryItemId IS NULL"));
			Assert.Empty(phone.Crashes);
		}

		[Fact]
		public void GeneralNotesAreSavedWhenTheBoxLosesFocusAndOnSave()
		{
			var phone = App.Inspecting(0);
			phone.Command("tap 2147483647");

			phone.Command("type reportToStudentEditText Please report the broken slat.");
			// Tapping the staff box moves focus away from the student box, which saves the student
			// note.
			phone.Command("tap staffUseEditText");
			Assert.Equal("Please report the broken slat.", App.Device("SELECT summaryNotes FROM Review WHERE reviewId = @p0", Review));
			phone.Command("type staffUseEditText Slat ordered.");
			// The staff note is saved by Save.
			Assert.StartsWith("[InspectionSave]", phone.Command("tap saveText"));
			Assert.Equal("Slat ordered.", App.Device("SELECT operationalNotes FROM Review WHERE reviewId = @p0", Review));
			Assert.Empty(phone.Crashes);
		}

		/// <summary>
		/// The condition change stored for this review, as old>new, or null.
		/// </summary>
		private static string History(string where)
		{
			// The as-cast returns null when there is no row or the value is NULL.
			return App.Device($"SELECT oldConditionId || '>' || newConditionId FROM InventoryItemConditionHistory WHERE reviewId = @p0 AND {where}", Review) as string;
		}

		private static string Note(string reviewId)
		{
			// Returns text|published|creator for item 1's note in the given review.
			return App.Device("SELECT Note || '|' || Published || '|' || CreationUser FROM InventoryItemConditionNote WHERE ReviewId = @p0 AND inventoryItemId = 1", reviewId) as string;
		}

		/// <summary>
		/// The task and charge stored for this review: name|amount|quantity|description length.
		/// </summary>
		private static string Charge(string where)
		{
			// SQL || yields NULL if any part is NULL, so a result needs all four values present.
			return App.Device("SELECT t.name || '|' || c.amount || '|' || c.Quantity || '|' || length(c.description) FROM Task t JOIN Charge c ON c.taskId = t.taskId " +
				$"WHERE t.reviewId = @p0 AND {where}", Review) as string;
		}

		private static string Photos(string where, params object[] values)
		{
			// Photos live in the separate image database; slots are listed in order, for example
			// "1,2,3".
			return TestDatabase.ScalarIn("Inspections-Images.s3db", $"SELECT group_concat(\"order\") FROM (SELECT \"order\" FROM Photo WHERE {where} ORDER BY \"order\")", values) as string;
		}

		/// <summary>
		/// The names shown in a list's rows (an item, action or group name per row).
		/// </summary>
		private static List<string> Names(string screen, string list)
		{
			// Takes the first name TextView in each row among the four ids; a row without one
			// gives an empty name.
			return App.Rows(screen, list).Select(r => System.Text.RegularExpressions.Regex.Match(r, "#(?:inventoryItemName|subItemName|item_name|action_name) TextView \"([^\"]*)\"").Groups[1].Value).ToList();
		}

		private static string Row(string screen, string list, int row)
		{
			// The raw dumped text of one row.
			return App.Rows(screen, list)[row];
		}

		/// <summary>
		/// The index of the nth row (from 0) of a list showing that text.
		/// </summary>
		private static int Row(string screen, string list, string text, int nth)
		{
			var rows = App.Rows(screen, list);
			// For example, with "+ ADD NEW" at rows 4 and 9, an nth of 1 returns 9. Fewer than
			// nth+1 matches fail the test with the message below.
			var found = Enumerable.Range(0, rows.Count).Where(i => rows[i].Contains($"\"{text}\"")).ToList();
			Assert.True(found.Count > nth, $"no row {text} in {list}");
			return found[nth];
		}
	}
}
