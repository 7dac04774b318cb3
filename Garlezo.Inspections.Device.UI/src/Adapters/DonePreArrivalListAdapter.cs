/*
 * Builds a list adapter over rooms whose pre-arrival check is done. The constructor asks a room
 * provider for the filtered rooms, sorts them by the chosen key and direction, and keeps the
 * result. Count, GetItemAtPosition and GetView then read that list by position. Because the list
 * is only set during construction, showing a new filter or sort needs a new adapter. Each row
 * shows the room's name, block, sub-block and area.
 */
using System.Collections.Generic;
using System.Linq;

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
    /// <summary>
    /// Lists rooms whose pre-arrival check is done, filtered and sorted once when built.
    /// </summary>
    public class DonePreArrivalListAdapter
        : BaseAdapter
    {
        private readonly Activity context;
        /// <summary>
        /// Assigned only by PopulateRooms from the constructor. A null list from the provider would
        /// make the LINQ calls there throw.
        /// </summary>
        private List<Room> rooms;

        public DonePreArrivalListAdapter(Activity context,
            string filter,
            SortOrder orderBy,
            SortDirection sortDirection)
        {
            this.context = context;
            // Runs inside the constructor because Count and GetView read rooms and would throw
            // while it is still null.
            PopulateRooms(filter, orderBy, sortDirection);
        }

        #region BaseAdapter impl

        public override int Count => rooms.Count;

        /// <summary>
        /// Returns the position; GetItemAtPosition gives the room.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position;

        public override long GetItemId(int position) => position;

        #endregion BaseAdapter impl
        
        /// <summary>
        /// Callers use this rather than GetItem to get the Room itself. The position must be from 0
        /// to Count minus one or the list indexer throws.
        /// </summary>
        public Room GetItemAtPosition(int position) => rooms[position];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var room = rooms[position];

            // Recycled rows are overwritten in full below; all rows share one light blue
            // background with no alternation.
            var view = (LinearLayout)(convertView ?? context.LayoutInflater.Inflate(InspectionsConstants.Resource.Layout.confirm_vacant_item, parent, false));

            // The inflated layout must hold these four ids as TextViews, or the casts or the
            // SetText calls below fail.
            var txtName = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblName);
            var txtBlock = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblBlock);
            var txtSubBlock = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblSubBlock);
            var txtArea = (TextView)view.FindViewById(InspectionsConstants.Resource.Id.lblArea);

            txtName.SetText(room.Name, TextView.BufferType.Normal);
            txtBlock.SetText(room.Block, TextView.BufferType.Normal);
            txtSubBlock.SetText(room.SubBlock, TextView.BufferType.Normal);
            txtArea.SetText(room.Area, TextView.BufferType.Normal);

            // Fixed colour on every call, so a recycled row never keeps a colour set elsewhere.
            view.SetBackgroundColor(Color.Rgb(211, 244, 251));

            return view;
        }

        /// <summary>
        /// Loads the filtered rooms and orders them. Each OrderBy is stable, so equal keys keep the
        /// provider's order.
        /// </summary>
        private void PopulateRooms(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IRoomProvider roomProvider = new RoomProvider();
            var notVacantList = roomProvider.GetDonePreArrivalInspections(filter);

            // Example: with Block and Desc, rooms in blocks A, C, B come out as C, B, A. Rooms
            // sharing a block stay in the order the provider gave them.
            switch (orderBy)
            {
                // Number sorts by DisplayOrder rather than by room name.
                case SortOrder.Room:
                    // Descending reverses the key order only. Ties still keep provider order,
                    // because OrderByDescending is stable too.
                    rooms = sortDirection == SortDirection.Asc
                        ? notVacantList.OrderBy(x => x.DisplayOrder).ToList()
                        : notVacantList.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;

                case SortOrder.Block:
                    rooms = sortDirection == SortDirection.Asc
                        ? notVacantList.OrderBy(x => x.Block).ToList()
                        : notVacantList.OrderByDescending(x => x.Block).ToList();
                    break;

                case SortOrder.SubBlock:
                    rooms = sortDirection == SortDirection.Asc
                        ? notVacantList.OrderBy(x => x.SubBlock).ToList()
                        : notVacantList.OrderByDescending(x => x.SubBlock).ToList();
                    break;

                case SortOrder.Area:
                    rooms = sortDirection == SortDirection.Asc
                        ? notVacantList.OrderBy(x => x.Area).ToList()
                        : notVacantList.OrderByDescending(x => x.Area).ToList();
                    break;

                // Any other sort order, Name included, falls back to DisplayOrder.
                default:
                    // Same ordering as the Room case, so Room and any unlisted order produce
                    // identical lists.
                    rooms = sortDirection == SortDirection.Asc
                        ? notVacantList.OrderBy(x => x.DisplayOrder).ToList()
                        : notVacantList.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
            }
        }
    }
}
