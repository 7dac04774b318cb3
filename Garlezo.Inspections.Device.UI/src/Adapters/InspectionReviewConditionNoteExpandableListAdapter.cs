/*
 * Backs an expandable list of condition notes for one inventory item in one room and room type.
 * The constructor loads all users and that item's notes into static fields, which the nested
 * ViewHolder reads when binding group rows. Each note is a group, and only notes whose ReviewId
 * matches the current review get one editable child row. Save and remove handlers write through
 * the provider and then call NotifyDataSetChanged, which reloads the notes before the list
 * refreshes. Because these fields are static, creating another adapter replaces the data every
 * existing instance reads.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Data.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.UI.Helpers;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class InspectionReviewConditionNoteExpandableListAdapter : BaseExpandableListAdapter
    {
        private readonly     IInventoryItemConditionNoteProvider conditionNoteProvider;
        private readonly     int                                 roomId;
        private readonly     RoomType                            roomType;
        private readonly     int                                 inventoryItemId;
        /// <summary>
        /// Static so the nested ViewHolder, which holds no reference to the adapter, can read the
        /// notes, users and review id in Bind.
        /// </summary>
        private static       List<InventoryItemConditionNote>   conditionNotes;
        private static       List<User>                         users;
        private static       Guid  reviewId;
        private static       Activity                           globalContext;

        /// <param name="roomId">Id of the room being inspected.</param>
        /// <param name="roomType">Type of room being inspected.</param>
        /// <param name="inventoryItemId">The inventory item id being inspected.</param>
        /// <param name="review">Id of the current inspection session.</param>
        public InspectionReviewConditionNoteExpandableListAdapter(Activity context, int roomId,
                                                                  RoomType roomType, int inventoryItemId, Guid review)
        {
            globalContext = context;
            // Loaded once per construction; Bind looks up each note's creator name in this list by
            // CreationUser.
            IUserProvider           userProvider        = new UserProvider(new UserConnector());
            users = userProvider.Get();

            var conditionNoteConnector = new InventoryItemConditionNoteConnector();
            conditionNoteProvider = new InventoryItemConditionNoteProvider(conditionNoteConnector);
            conditionNotes        = conditionNoteProvider.GetByRoomRoomTypeAndInventoryItemId(roomId, roomType, inventoryItemId);
            reviewId              = review;
            this.roomId           = roomId;
            this.roomType         = roomType;
            this.inventoryItemId  = inventoryItemId;
        }

        /// <summary>
        /// One group per note, so the group count follows the list reloaded in
        /// NotifyDataSetChanged.
        /// </summary>
        public override int GroupCount => conditionNotes.Count;

        /// <summary>
        /// Ids are positions, which shift when the note list is reloaded, so they are not stable.
        /// </summary>
        public override bool HasStableIds => false;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // The child's data is the same note as its group; childPosition is not used because a
            // group has at most one child.
            return new ObjectRef<InventoryItemConditionNote>(conditionNotes[groupPosition]);
        }

        public override long GetChildId(int groupPosition, int childPosition) { return childPosition; }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // A new view is inflated on every call instead of reusing convertView, so click
            // handlers are attached only to this fresh view and never pile up on a recycled one.
            LinearLayout view = (LinearLayout)globalContext.LayoutInflater.Inflate(Resource.Layout.expandableListitem_inspectionReview_conditionNote_editable, null);
            var          conditionNote    = conditionNotes[groupPosition];
            var          conditionNoteEditText    = view.FindViewById<EditText>(Resource.Id.expandableListitem_inspectionReview_conditionNote_editable_note);
            conditionNoteEditText.Text = conditionNote.Note;
            var          publishedCheckBox        = view.FindViewById<CheckBox>(Resource.Id.expandableListitem_inspectionReview_conditionNote_editable_publishedCheckbox);
            publishedCheckBox.Checked  = conditionNote.Published;
            // The handler reads the EditText and CheckBox when clicked, so it saves what the user
            // has typed rather than the values set above.
            view.FindViewById<TextView>(Resource.Id.expandableListitem_inspectionReview_conditionNote_editable_saveButton)
                .Click += (a, b) => SaveTextViewClick(conditionNote, conditionNoteEditText.Text, publishedCheckBox.Checked);

            view.FindViewById<TextView>(Resource.Id.expandableListitem_inspectionReview_conditionNote_editable_removeButton)
                .Click += (a, b) => RemoveTextViewClick(conditionNote);
            return view;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // A note whose ReviewId equals the current review id gets one editable child; any
            // other note gets 0 and cannot expand.
            return conditionNotes[groupPosition].ReviewId == reviewId ? 1 : 0;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return new ObjectRef<InventoryItemConditionNote>(conditionNotes[groupPosition]);
        }

        public override long GetGroupId(int groupPosition) { return groupPosition; }

        /// <summary>
        ///     Get a view representing a grouped inventory item in the condition not list.
        /// </summary>
        /// <param name="groupPosition">The position/index of the item in the list.</param>
        /// <param name="isExpanded">True if the object should be expanded. Otherwise false.</param>
        /// <param name="convertView">The view being inflated.A</param>
        /// <param name="parent">Object being inflated to.</param>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            LinearLayout view       = (LinearLayout)globalContext.LayoutInflater.Inflate(Resource.Layout.expandableListitem_inspectionReview_conditionNote_grouped, parent, false);
            var viewHolder = new ViewHolder();
            // The Tag holds the group position, which changes when the list is reloaded.
            view.Tag = groupPosition;

            viewHolder.Initialize(view);
            viewHolder.Bind(groupPosition);

            // Rows alternate: position 2 is white, position 3 is light grey (239, 239, 239).
            view.SetBackgroundColor(groupPosition % 2 == 0 ? Android.Graphics.Color.White : Android.Graphics.Color.Rgb(239, 239, 239));

            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition) { return true; }

        public override void NotifyDataSetChanged()
        {
            // Reloading before the base call makes the list read the refreshed counts and rows,
            // including edits and deletions just written by the provider.
            conditionNotes = conditionNoteProvider.GetByRoomRoomTypeAndInventoryItemId(roomId, roomType, inventoryItemId);
            base.NotifyDataSetChanged();
        }

        private void SaveTextViewClick(InventoryItemConditionNote conditionNote, string noteText, bool published)
        {
            var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(globalContext);

            // The user id is kept as a string under "UserId" in the default shared preferences and
            // parsed here.
            var          userId = Convert.ToInt32(sharedPreferences.GetString("UserId", null));
            conditionNote.Note          = noteText;
            conditionNote.Published     = published;
            // CreationUser is replaced with the user who saves, so the group row then shows the
            // last editor's name.
            conditionNote.CreationUser  = userId;
            conditionNoteProvider.UpdateConditionNote(conditionNote);
            NotifyDataSetChanged();
            NotifyDataSetInvalidated();
        }

        private void RemoveTextViewClick(InventoryItemConditionNote conditionNote)
        {
            // After the delete, NotifyDataSetChanged reloads the notes, so the group count drops
            // by one.
            conditionNoteProvider.Delete(conditionNote.Id);
            NotifyDataSetChanged();
            NotifyDataSetInvalidated();
        }

        /// <summary>
        /// Holds the controls of one group row; it is created fresh in each GetGroupView call and
        /// only used there.
        /// </summary>
        private class ViewHolder
        {
            private TextView creationUser;
            private TextView creationDate;
            private TextView note;
            private CheckBox published;

            public void Initialize(View view)
            {
                creationUser = view.FindViewById<TextView>(Resource.Id.conditionNote_creationUserTextView);
                creationDate = view.FindViewById<TextView>(Resource.Id.conditionNote_creationDateTextView);
                note         = view.FindViewById<TextView>(Resource.Id.conditionNote_noteTextView);
                published    = view.FindViewById<CheckBox>(Resource.Id.expandableListitem_inspectionReview_conditionNote_editable_publishedCheckbox);
            }

            public void Bind(int position)
            {
                var conditionNote = conditionNotes[position];

                // Notes from the current review are marked with a leading "+ ", so "Sam" would
                // show as "+ Sam".
                creationUser.Text = conditionNote.ReviewId == reviewId ? $"+ {users.Find(u => u.Id == conditionNote.CreationUser).Name}" : users.Find(u => u.Id == conditionNote.CreationUser).Name;
                creationDate.Text = conditionNote.CreationDate.ToShortDateString();
                // A note of 50 characters shows its first 40 plus "..." (43 in all); a note of 40
                // characters or fewer is shown unchanged.
                note.Text         = conditionNote.Note.Length > 40 ? conditionNote.Note.Substring(0, 40) + "..." : conditionNote.Note;
                published.Checked = conditionNote.Published;
                // In the group row the checkbox only displays the value; editing happens in the
                // child row.
                published.Enabled = false;
            }
        }
    }
}
