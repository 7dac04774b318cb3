/*
 * Shows the student comments for one room and inventory item as an expandable list. Each comment
 * is a group with exactly one child. The collapsed group row shows the author, short date and a
 * truncated comment, and the expanded child shows the full text in an EditText. Comments are
 * loaded from the provider in the constructor. They are loaded again whenever NotifyDataSetChanged
 * is called, so after changing comments a caller refreshes the list through that call.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.UI.Helpers;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class InspectionReviewStudentCommentExpandableListAdapter
        : BaseExpandableListAdapter
    {
        private List<StudentComment> studentComments;
        private Activity context;
        /// <summary>
        /// Kept along with the three query keys below so NotifyDataSetChanged can repeat the same
        /// query.
        /// </summary>
        private readonly IStudentCommentProvider studentCommentProvider;
        private readonly int roomId;
        private readonly RoomType roomType;
        private readonly int inventoryItemId;

        public InspectionReviewStudentCommentExpandableListAdapter(Activity context,
            int roomId,
            RoomType roomType,
            int inventoryItemId,
            Guid review)
        {
            this.context = context;
            studentCommentProvider = new StudentCommentProvider();
            studentComments = studentCommentProvider.GetStudentCommentByRoomAndInventoryItemId(roomId, roomType, inventoryItemId);
            this.roomId = roomId;
            this.roomType = roomType;
            this.inventoryItemId = inventoryItemId;
        }

        public override int GroupCount => studentComments.Count;

        /// <summary>
        /// Ids are plain positions, which shift when the list is reloaded, so they are not stable.
        /// </summary>
        public override bool HasStableIds => false;

        /// <summary>
        /// childPosition is ignored since each group holds one child: its own comment.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => new ObjectRef<StudentComment>(studentComments[groupPosition]);

        /// <summary>
        /// Always 0, because GetChildrenCount is 1.
        /// </summary>
        public override long GetChildId(int groupPosition, int childPosition) => childPosition;

        public override int GetChildrenCount(int groupPosition) => 1;

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // A new view is inflated on every call, and the comment is shown in full here, unlike
            // the truncated group row.
            var view = (LinearLayout)context.LayoutInflater.Inflate(InspectionsConstants.Resource.Layout.inspection_info_item_comment_detail, null);

            var studentComment = studentComments[groupPosition];

            var comment = view.FindViewById<EditText>(InspectionsConstants.Resource.Id.edtComment);
            comment.Text = studentComment.Comment;

            return view;
        }

        public override Java.Lang.Object GetGroup(int groupPosition) => new ObjectRef<StudentComment>(studentComments[groupPosition]);

        public override long GetGroupId(int groupPosition) => groupPosition;

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // Each call inflates a fresh row and binds it through a new ViewHolder.
            var view = (LinearLayout)context.LayoutInflater.Inflate(InspectionsConstants.Resource.Layout.inspection_info_item_comment, parent, false);
            var holder = new ViewHolder();
            view.Tag = groupPosition;
            // Initialize must run before Bind, which writes to the text views Initialize finds.
            holder.Initialize(view);
            holder.Bind(studentComments, groupPosition);
            view.SetBackgroundColor(groupPosition % 2 == 0 ? Color.White : Color.Rgb(239, 239, 239));

            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition) => true;

        private class ViewHolder
        {
            private TextView commentBy;
            private TextView commentDate;
            private TextView comment;

            public void Initialize(View view)
            {
                commentBy = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblCommentBy);
                commentDate = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblCommentDate);
                comment = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblComment);
            }

            public void Bind(List<StudentComment> studentComments, int position)
            {
                var studentComment = studentComments[position];

                commentBy.Text = studentComment.CommentBy;
                // Date format follows the device's current culture.
                commentDate.Text = studentComment.CommentDateTime.ToShortDateString();
                // Comments over 40 characters are cut to 40 plus "...", so a 50-character comment
                // shows 43 characters; exactly 40 is shown unchanged. Comment must not be null,
                // since its Length is read.
                comment.Text = studentComment.Comment.Length > 40 ? studentComment.Comment.Substring(0, 40) + "..." : studentComment.Comment;
            }
        }

        public override void NotifyDataSetChanged()
        {
            // Reloading before the base call means the list redraws from fresh provider data.
            studentComments = studentCommentProvider.GetStudentCommentByRoomAndInventoryItemId(roomId, roomType, inventoryItemId);

            base.NotifyDataSetChanged();
        }
    }
}
