/*
 * Backs an Android list of a site's areas, where each row has a selection flag kept only in
 * memory. The constructor loads the areas once and wraps each in an unselected SelectableArea.
 * GetView draws a row from that flag, and ToggleSelected flips it. The row checkbox cannot be
 * clicked, so ToggleSelected is the only way the flag changes, and the caller must redraw the list
 * for the change to show. SelectedAreas returns the ids of the flagged rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Garlezo.Inspections.Device.Business;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.UI.Helpers;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class AreaListAdapter
        : BaseAdapter
    {
        /// <summary>
        /// Row order here is the position used by GetView, ToggleSelected and GetAreaAtPosition; it
        /// is filled once and never reordered.
        /// </summary>
        private readonly List<SelectableArea> areas = new List<SelectableArea>();
        private readonly Activity context;

        public AreaListAdapter(Activity context, int siteId)
        {
            this.context = context;
            PopulateAreaList(siteId);
        }

        #region BaseAdapter impl

        public override int Count => areas.Count;

        /// <summary>
        /// Returns the position itself rather than the area; callers wanting the Area use
        /// GetAreaAtPosition.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var area = areas[position];

            // A recycled row is reused when given; otherwise one is inflated with attachToRoot
            // false so the list attaches it itself.
            var view = (LinearLayout)convertView ?? (LinearLayout)context.LayoutInflater.Inflate(
                    InspectionsConstants.Resource.Layout.area_fragment_item,
                    parent,
                    false);

            var chkSelected = view.FindViewById<CheckBox>(InspectionsConstants.Resource.Id.chkAreaSelected);
            var txtName = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblAreaName);
            var txtId = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblAreaId);

            chkSelected.Checked = area.Selected;
            // With a single area the checkbox is shown disabled, though ToggleSelected can still
            // flip its flag.
            chkSelected.Enabled = areas.Count > 1;
            // Taking focus and clicks away from the checkbox lets a tap fall through to the list
            // row's item click instead of being consumed by the checkbox.
            chkSelected.Focusable = false;
            chkSelected.FocusableInTouchMode = false;
            chkSelected.Clickable = false;
            txtName.Text = area.Area.Name;
            // A fixed culture keeps the id's text the same whatever the device locale.
            txtId.Text = area.Area.Id.ToString(new CultureInfo("en-GB"));

            // Background is set on every call because a recycled row keeps its old colour;
            // position 3 gives 3 % 2 = 1, so it is light grey.
            view.SetBackgroundColor(position % 2 == 0 ? Color.White : Color.Rgb(239, 239, 239));

            return view;
        }

        #endregion BaseAdapter impl

        public Area GetAreaAtPosition(int position) => areas[position].Area;

        public void ToggleSelected(int position)
        {
            areas[position].Selected = !areas[position].Selected;
        }

        public List<int> SelectedAreas()
        {
            var result = new List<int>();

            // Ids come back in list order; an empty list when nothing is selected.
            areas.Where(x => x.Selected)
                 .ToList()
                 .ForEach(x => result.Add(x.Area.Id));

            return result;
        }

        private void PopulateAreaList(int siteId)
        {
            var areaProvider = new AreaProvider();
            var autoAssignedAreas = areaProvider.GetAreas(siteId);
            autoAssignedAreas.ForEach(a =>
            {
                // Every area starts unselected.
                areas.Add(new SelectableArea
                {
                    Area = a,
                    Selected = false
                });
            });
        }

        private class SelectableArea
        {
            public bool Selected { get; set; }

            public Area Area { get; set; }
        }
    }
}
