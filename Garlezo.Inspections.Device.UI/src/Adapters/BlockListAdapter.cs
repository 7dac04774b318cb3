/*
 * Backs an Android list of blocks that can be chosen, built from lists of area ids and block ids.
 * Each block gets an in-memory selection flag. The constructor queries the provider for every
 * area/block id pair and gives each result the same starting flag, autoSelect. Rows reuse the area
 * row layout and its view ids. ToggleSelected flips a flag, GetView draws from it, and
 * SelectedBlocks collects the ids of the flagged blocks.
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
    public class BlockListAdapter
        : BaseAdapter
    {
        /// <summary>
        /// Positions index this list directly; its order is the nested query order from
        /// PopulateBlockList.
        /// </summary>
        private readonly List<SelectableBlock> blocks = new List<SelectableBlock>();
        private readonly Activity context;

        public BlockListAdapter(Activity context, List<int> areasSelected, List<int> blocksSelected, bool autoSelect)
        {
            this.context = context;
            PopulateBlockList(areasSelected, blocksSelected, autoSelect);
        }

        #region BaseAdapter impl

        public override int Count => blocks.Count;

        /// <summary>
        /// Returns the position, not the block; use GetBlockAtPosition for the Block.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var block = blocks[position];

            // The area row layout is shared here, so the checkbox and labels are found by the area
            // ids.
            var view = (LinearLayout)convertView ?? (LinearLayout)context.LayoutInflater.Inflate(
                InspectionsConstants.Resource.Layout.area_fragment_item,
                parent,
                false);

            var chkSelected = view.FindViewById<CheckBox>(InspectionsConstants.Resource.Id.chkAreaSelected);
            var txtName = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblAreaName);
            var txtId = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblAreaId);

            chkSelected.Checked = block.Selected;
            // A lone block's checkbox is disabled in the view only; ToggleSelected still works on
            // it.
            chkSelected.Enabled = blocks.Count > 1;
            // Without this the checkbox would take the tap and the row's item click would not
            // fire.
            chkSelected.Focusable = false;
            chkSelected.FocusableInTouchMode = false;
            chkSelected.Clickable = false;
            txtName.Text = block.Block.Name;
            txtId.Text = block.Block.Id.ToString(new CultureInfo("en-GB"));

            // Even positions are white and odd ones light grey; this is reset each time because
            // recycled rows keep their colour.
            view.SetBackgroundColor(position % 2 == 0 ? Color.White : Color.Rgb(239, 239, 239));

            return view;
        }

        #endregion BaseAdapter impl

        public Block GetBlockAtPosition(int position) => blocks[position].Block;

        public void ToggleSelected(int position)
        {
            blocks[position].Selected = !blocks[position].Selected;
        }

        public List<int> SelectedBlocks()
        {
            var result = new List<int>();

            // Ids are returned in list order, and a block added more than once is reported once
            // per entry.
            blocks.Where(x => x.Selected)
                  .ToList()
                  .ForEach(x => result.Add(x.Block.Id));

            return result;
        }

        private void PopulateBlockList(IEnumerable<int> areasSelected, List<int> blocksSelected, bool autoSelect)
        {
            var blockProvider = new BlockProvider();

            // One provider call is made per area/block pair, so 2 areas and 3 block ids give 6
            // calls, appended area by area. An empty list on either side yields no rows. Results
            // are not deduplicated across pairs.
            foreach (var area in areasSelected)
            {
                foreach (var block in blocksSelected)
                {
                    var autoAssignedBlocks = blockProvider.GetBlocks(area, block);
                    autoAssignedBlocks.ForEach(b =>
                    {
                        blocks.Add(new SelectableBlock
                        {
                            Block = b,
                            Selected = autoSelect
                        });
                    });
                }
            }
        }

        private class SelectableBlock
        {
            public bool Selected { get; set; }

            public Block Block { get; set; }
        }
    }
}
