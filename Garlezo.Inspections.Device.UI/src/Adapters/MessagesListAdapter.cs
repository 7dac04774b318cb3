/*
 * Lists messages from MessageProvider in an Android list, one row per message with its title and
 * text. The messages are fetched once in the constructor and never reloaded. Rows alternate white
 * and light grey by position, and GetItemAtPosition maps a tapped position back to its Message.
 */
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
    public class MessagesListAdapter
        : BaseAdapter
    {
        private readonly Activity context;
        /// <summary>
        /// Fetched once, so messages added later show up only in a new adapter.
        /// </summary>
        private readonly List<Message> messages;

        public MessagesListAdapter(Activity context, string filter)
        {
            this.context = context;

            IMessageProvider messageProvider = new MessageProvider();
            messages = messageProvider.Get();
        }

        #region BaseAdapter impl

        public override int Count => messages.Count;

        /// <summary>
        /// Returns the position; the Message comes from GetItemAtPosition.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position;

        public override long GetItemId(int position) => position;

        #endregion BaseAdapter impl

        public Message GetItemAtPosition(int position) => messages[position];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var message = messages[position];

            // The recycled row is reused when given, else one is inflated without attaching to the
            // parent.
            var view = (LinearLayout)convertView ?? (LinearLayout)context.LayoutInflater.Inflate(
                    InspectionsConstants.Resource.Layout.messages_item,
                    parent,
                    false);

            var txtTitle = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblTitle);
            var txtDetail = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblDetail);

            txtTitle.SetText(message.Title, TextView.BufferType.Normal);
            txtDetail.SetText(message.Text, TextView.BufferType.Normal);

            // Odd positions are grey and even ones white; both branches set a colour because
            // recycled rows keep their old one.
            if (position % 2 != 0)
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }
            else
            {
                view.SetBackgroundColor(Color.White);
            }

            return view;
        }
    }
}
