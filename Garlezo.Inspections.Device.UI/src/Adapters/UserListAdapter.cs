/*
 * Shows every user returned by a UserProvider backed by a UserConnector, one name per row. The
 * list is loaded once in the constructor. GetItemAtPosition returns the User for a tapped row,
 * while GetItem and GetItemId return only the position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Data.Connectors;
using Android.Graphics;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class UserListAdapter : BaseAdapter
    {
        private Activity context;
        private List<User> users;

        public UserListAdapter(Activity context)
        {
            this.context = context;

            IUserProvider provider = new UserProvider(new UserConnector());
            this.users = provider.Get();
        }

        public override int Count
        {
            get
            {
                return this.users.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public User GetItemAtPosition(int position)
        {
            return this.users[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            User user = this.users[position];

            // Reuses the recycled row when given one; otherwise it inflates the user item layout.
            LinearLayout view = (LinearLayout)(convertView ?? context.LayoutInflater.Inflate(Resource.Layout.UserItem, parent, false));
            TextView nameTextView = (TextView)view.FindViewById(Resource.Id.UserItemName);

            nameTextView.SetText(user.Name, TextView.BufferType.Normal);
            // Colours are fixed as grey text on a dark background with no striping, so every row
            // looks the same and a recycled row needs nothing reset.
            nameTextView.SetTextColor(Color.Rgb(159, 163, 164));
            view.SetBackgroundColor(Color.Rgb(57, 57, 57));

            return view;
        }
    }
}
