/*
 * Builds and draws the list rows for reviewing one communal room's inventory. The constructor
 * loads the room's inventory items through the providers. When a review id is given, it also
 * appends rows for charged actions and ad hoc tasks that have no inventory item, marked with
 * ConditionID -1 and -2. GetView inflates a fresh row for each position and hands it to a
 * ViewHolder, which fills the name and the five condition labels; GetView then picks a background
 * by row kind and position. For inventory rows the holder asks a condition provider on every bind
 * for a changed condition, and shows the new one in red beside the original in grey.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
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
    /// List adapter whose rows are the entries of items, in order: the room's inventory items
    /// first, then any charge rows, then any task rows. Count and GetItemAtPosition both index
    /// straight into that collection.
    /// </summary>
    public class InspectionReviewListAdapterCommunalRoom : BaseAdapter
    {

        /// <summary>
        /// Holds the inventory items returned for the room, with charge and task rows appended
        /// after them by the constructor; every row kind is told apart only by its ConditionID.
        /// </summary>
        Collection<InventoryItem> items;
        /// <summary>
        /// Kept so that every bind can look up the updated condition for this room.
        /// </summary>
        int communalRoomId;
        /// <summary>
        /// Decides whether extra rows are appended at all, and is passed to each bind for the
        /// condition lookup; Guid.Empty means no review rows are added.
        /// </summary>
        Guid reviewId;
        Activity context;
        /// <summary>
        /// Built once here and shared with every ViewHolder, so each row reads its condition labels
        /// from the same instance.
        /// </summary>
        InspectionConditionDescriptions conditionDescriptions;
        /// <summary>
        /// inspectionId and residentialRoomId are used only for the lookups in this constructor and
        /// are not stored.
        /// </summary>
        public InspectionReviewListAdapterCommunalRoom(Activity context, int roomId, Guid newReviewId, int inspectionId, int residentialRoomId)
            : base()
        {
            this.context = context;
            communalRoomId = roomId;
            reviewId = newReviewId;

            // Every provider is created directly here rather than passed in, so this constructor
            // always works against the concrete provider classes.
            IChargeProvider chargeProvider = new ChargeProvider();
            IConditionProvider conditionProvider = new ConditionProvider();
            conditionDescriptions = new InspectionConditionDescriptions(conditionProvider);
            CommunalRoomProvider communalRoomProvider = new CommunalRoomProvider();
            ReviewProvider reviewProvider = new ReviewProvider();

            ITaskProvider taskProvider = new TaskProvider();
            IConfigurationProvider configurationProvider = new ConfigurationProvider();

            //Get the currency symbol from the config table
            string currencySymbol = configurationProvider.GetConfiguration("CurrencySymbol");
            // A missing or empty configuration value falls back to the pound sign, so the charge
            // and task names below always carry some symbol.
            if (String.IsNullOrEmpty(currencySymbol))
            {
                currencySymbol = "£";
            }

            // The review's Id is read with no null check, so this lookup has to return a review
            // for the room group.
            Review review = reviewProvider.GetLastReviewInRoomGroup(residentialRoomId, inspectionId);
                
            // The result's Actions collection is read below along with its inventory items, so
            // both come from this one call.
            CommunalRoom communalRoom = communalRoomProvider.GetById(communalRoomId, residentialRoomId, inspectionId,false ,newReviewId, review.Id);
            items = communalRoom.InventoryItems;


            // Tasks are fetched whatever the review id is, but they are only turned into rows
            // inside the check below.
            Collection<Task> taskItems = taskProvider.GetAdhocByReviewAndRoomId(reviewId, RoomType.Communal, roomId);

            Collection<InventoryItemAction> actions = communalRoom.Actions;
            // With an empty review id the list holds only the room's own inventory items.
            if (reviewId != Guid.Empty)
            {
                // Each action adds at most one row, and only when the action is not linked to an
                // inventory item and a charge exists for it under this review.
                foreach (InventoryItemAction action in actions)
                {
                    // An id below 1 marks an action with no inventory item behind it; actions tied
                    // to an item are shown through that item's own row.
                    if (action.InventoryItemID < 1)
                    {
                        // The lookup is keyed on both the action and the review, so the same
                        // action can carry different charges in different reviews.
                        Charge charge = chargeProvider.GetByActionIdAndReviewId(action.InventoryItemActionId, reviewId);
                        // A charge whose Id is Guid.Empty counts as "no charge", and the action
                        // then gets no row.
                        if (charge.Id != Guid.Empty)
                        {
                            InventoryItem item = new InventoryItem();
                            item.InventoryItemID = action.InventoryItemID;
                            item.Description = action.TaskDescription;
                            item.InventoryItemActionId = action.InventoryItemActionId;
                            // -1 is the sentinel for a charge row: Bind shows only its name, and
                            // GetView leaves the inflated row's own background in place.
                            item.ConditionID = -1;
                            // The name and price share one line, joined by four spaces; for
                            // example a name "Clean", symbol "£" and an amount whose text is "25"
                            // give "Clean    £25".
                            item.Name = charge.Name + "    " + currencySymbol + charge.Amount.ToString();
                            // Inserting at index Count places the row at the end, after the
                            // inventory items and any charge rows added before it.
                            items.Insert(items.Count, item);


                        }
                    }
                }

                // Each ad hoc task not linked to an inventory item becomes one row, appended after
                // all charge rows.
                foreach (Task task in taskItems)
                {

                    // Covers both a null id and one below 1, so a task linked to a real inventory
                    // item (id 1 or more) gets no separate row.
                    if (task.InventoryItemID < 1 || task.InventoryItemID == null)
                    {
                        InventoryItem item = new InventoryItem();
                        // Convert.ToInt32 turns a null id into 0 and leaves any other value
                        // unchanged.
                        item.InventoryItemID = Convert.ToInt32(task.InventoryItemID);
                        item.Name = task.Title + "    " + currencySymbol + task.Amount.ToString();
                        item.Description = task.Description;
                        // The task's Id is kept on the row so that a task row can be traced back
                        // to its task.
                        item.TaskId = task.Id;
                        
                        // -2 is the sentinel for a task row: Bind colours its name green and
                        // GetView gives it a light green background.
                        item.ConditionID = -2;
                        items.Insert(items.Count, item);
                    }
                }
            }
        }

        /// <summary>
        /// Counts every row kind, since charge and task rows sit in the same collection as the
        /// inventory items.
        /// </summary>
        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Returns the position itself rather than the entry; callers that need the InventoryItem
        /// use GetItemAtPosition.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        /// <summary>
        /// Row ids are simply positions, so they change whenever rows are inserted or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Throws for a position outside 0 to Count-1, the same way the collection indexer does.
        /// </summary>
        public InventoryItem GetItemAtPosition(int position)
        {
            return items[position];
        }

        /// <summary>
        /// Row kind decides the background: task rows are light green, inventory rows alternate
        /// white and light grey by position, and charge rows keep the layout's default.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is ignored and a new row is inflated on every call, so colours and
            // underlines set by an earlier bind never carry over to another position.
            LinearLayout view = context.LayoutInflater.Inflate(Resource.Layout.InspectionReviewListRow, parent, false) as LinearLayout;
            ViewHolder holder;

            // A new holder is made for each inflated view and stored in its Tag, matching the
            // fresh inflate above.
            holder = new ViewHolder();
            holder.Initialize(view, conditionDescriptions);
            view.Tag = holder;



            // Bind must run after Initialize, because it writes to the label views that Initialize
            // looked up.
            holder.Bind(items, position, communalRoomId, reviewId);
            var item = items[position];
            // Task rows are checked first, so the parity rules below apply only to inventory rows
            // (ConditionID 0 or above).
            if (item.ConditionID == -2)
            {
                view.SetBackgroundColor(Color.Rgb(242, 255, 217));

            }
            else if ((position % 2 == 0) && (item.ConditionID > -1))
            {
                // Even positions are white; for example rows 0, 2 and 4 are white and rows 1, 3
                // and 5 are light grey.
                view.SetBackgroundColor(Color.White);
            }
            else if ((position % 2 != 0) && (item.ConditionID > -1))
            {
                // Odd positions get the light grey (239, 239, 239) that makes neighbouring
                // inventory rows stand apart.
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return view;
        }

        /// <summary>
        /// Holds the name label and one label per condition (Unspecified, New, Good, Poor, Replace)
        /// for a single row, and sets their text, colour and underline from that row's item.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            private TextView itemName;
            private TextView unspecifiedCondition;
            private TextView newCondition;
            private TextView goodCondition;
            private TextView poorCondition;
            private TextView replaceCondition;
            private InspectionConditionDescriptions conditionDescriptions;

            /// <summary>
            /// Looks up the six text views in the inflated row once and keeps the shared
            /// descriptions, so Bind and the helper methods can write to them directly.
            /// </summary>
            public void Initialize(View view, InspectionConditionDescriptions conditionDescriptions)
            {
                this.itemName = view.FindViewById<TextView>(Resource.Id.txtTitle);
                this.unspecifiedCondition = view.FindViewById<TextView>(Resource.Id.quoteUnspecified);
                this.newCondition = view.FindViewById<TextView>(Resource.Id.quoteNew);
                this.goodCondition = view.FindViewById<TextView>(Resource.Id.quoteGood);
                this.poorCondition = view.FindViewById<TextView>(Resource.Id.quotePoor);
                this.replaceCondition = view.FindViewById<TextView>(Resource.Id.quoteReplace);
                this.conditionDescriptions = conditionDescriptions;
            }

            /// <summary>
            /// Takes the whole list plus a position, not just the item, and uses the room and
            /// review ids only for the condition lookup on inventory rows.
            /// </summary>
            public void Bind(Collection<InventoryItem> items, int position, int communalRoomId, Guid reviewId)
            {
                var item = items[position];
                this.itemName.Text = item.Name;
                // Only inventory rows show condition labels; charge (-1) and task (-2) rows fall
                // through to the else branch at the end.
                if (item.ConditionID > -1)
                {
                    // Every label is first reset to plain grey text with no underline; the
                    // branches below then mark at most two of them, the original and the updated
                    // condition.
                    this.itemName.SetTextColor(Color.Black);
                    this.unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
                    this.unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                    this.newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
                    this.newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                    this.goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
                    this.goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                    this.poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
                    this.poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                    this.replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
                    this.replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

                    // The updated condition is looked up per row on each bind, using the adapter's
                    // room and review ids.
                    ConditionProvider conditionProvider = new ConditionProvider();
                    // Returns ConditionId.Unknown when no updated condition applies, which sends
                    // the row to the else branch below.
                    int updatedCondition = conditionProvider.GetInventoryItemUpdatedCondition(RoomType.Communal, communalRoomId, reviewId, item.InventoryItemID);
                    // A changed condition is shown only when one was found and it differs from the
                    // item's own; an updated value equal to the original is treated as no change.
                    if (updatedCondition != (int)ConditionId.Unknown && item.ConditionID != updatedCondition)//Does this item have an updated condition
                    {
                        // The red name marks the row as changed; if the updated value matches none
                        // of the five conditions, only the name turns red and no label is
                        // underlined.
                        itemName.SetTextColor(Color.Rgb(191, 0, 15));
                        if (updatedCondition == (int)ConditionId.Unspecified)
                        {
                            //Set new Unspecified condition
                            UnspecifiedConditionSet(item);
                        }
                        else if (updatedCondition == (int)ConditionId.New)
                        {
                            //Set new New condition
                            NewConditionSet(item);
                        }
                        else if (updatedCondition == (int)ConditionId.Good)
                        {
                            //Set new Good condition
                            GoodConditionSet(item);
                        }
                        else if (updatedCondition == (int)ConditionId.Poor)
                        {
                            //Set new Poor condition
                            PoorConditionSet(item);
                        }
                        else if (updatedCondition == (int)ConditionId.Replace)
                        {
                            //Set new Replace condition
                            ReplaceConditionSet(item);
                        }
                    }
                    else//item doesn't have an updated condition
                    {
                        // Unchanged rows underline only their current condition, in dark grey (63,
                        // 63, 63); the other four labels keep the grey reset made above.
                        if (item.ConditionID == (int)ConditionId.Unspecified)
                        {
                            this.unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));
                            SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                            UnderlineSpan underlineSpan = new UnderlineSpan();
                            // The span runs from index 0 to the full string length, so the whole
                            // label is underlined; flags of 0 are passed as given.
                            currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                            this.unspecifiedCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                        }
                        else if (item.ConditionID == (int)ConditionId.New)
                        {
                            this.newCondition.SetTextColor(Color.Rgb(63, 63, 63));
                            SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                            UnderlineSpan underlineSpan = new UnderlineSpan();
                            currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                            this.newCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                        }
                        else if (item.ConditionID == (int)ConditionId.Good)
                        {
                            this.goodCondition.SetTextColor(Color.Rgb(63, 63, 63));
                            SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                            UnderlineSpan underlineSpan = new UnderlineSpan();
                            currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                            this.goodCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                        }
                        else if (item.ConditionID == (int)ConditionId.Poor)
                        {
                            this.poorCondition.SetTextColor(Color.Rgb(63, 63, 63));
                            SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                            UnderlineSpan underlineSpan = new UnderlineSpan();
                            currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                            this.poorCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                        }
                        else if (item.ConditionID == (int)ConditionId.Replace)
                        {
                            this.replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));
                            SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                            UnderlineSpan underlineSpan = new UnderlineSpan();
                            currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                            this.replaceCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                        }
                    }
                }
                else
                {
                    // Both sentinel rows show only the name; the condition labels keep whatever
                    // text and colour the layout gives them.
                    if (item.ConditionID == -1)
                    {

                        this.itemName.Text = item.Name;

                    }
                    else if (item.ConditionID == -2)
                    {
                        this.itemName.Text = item.Name;
                        // The dark green text pairs with the light green background that GetView
                        // gives task rows.
                        this.itemName.SetTextColor(Color.Rgb(61, 89, 14));

                    }
                }
            }

            /// <summary>
            /// Shows a change to Unspecified: the Unspecified label is underlined in red, then the
            /// item's original condition is underlined in grey so both old and new are visible. For
            /// example, an item recorded as Good leaves Good underlined in grey.
            /// </summary>
            private void UnspecifiedConditionSet(InventoryItem item)
            {
                // One span object is created here and applied both to the new condition's text and
                // to the original condition's text in the switch.
                UnderlineSpan underlineSpan = new UnderlineSpan();
                SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                this.unspecifiedCondition.SetTextColor(Color.Rgb(191, 0, 15));
                this.unspecifiedCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                // The switch picks which label holds the original condition; there is no
                // Unspecified case, because that label already carries the red new value.
                switch (item.ConditionID)
                {
                    case ((int)ConditionId.New):
                        SpannableString newConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newConditionUnderlineString.SetSpan(underlineSpan, 0, newConditionUnderlineString.Length(), 0);
                        this.newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.newCondition.SetText(newConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Good):
                        SpannableString goodConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodConditionUnderlineString.SetSpan(underlineSpan, 0, goodConditionUnderlineString.Length(), 0);
                        this.goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.goodCondition.SetText(goodConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Poor):
                        SpannableString poorConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorConditionUnderlineString.SetSpan(underlineSpan, 0, poorConditionUnderlineString.Length(), 0);
                        this.poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.poorCondition.SetText(poorConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Replace):
                        SpannableString replaceConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceConditionUnderlineString.SetSpan(underlineSpan, 0, replaceConditionUnderlineString.Length(), 0);
                        this.replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.replaceCondition.SetText(replaceConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    // An original value that matches none of the listed labels leaves every other
                    // label with its grey reset and no underline.
                    default:
                        break;
                }
            }

            /// <summary>
            /// Shows a change to New: New is underlined in red and the item's original condition,
            /// looked up in the switch, is underlined in grey. For example, a Poor item updated to
            /// New shows Poor underlined in grey beside a red New.
            /// </summary>
            private void NewConditionSet(InventoryItem item)
            {
                UnderlineSpan underlineSpan = new UnderlineSpan();
                SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                this.newCondition.SetTextColor(Color.Rgb(191, 0, 15));
                this.newCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                // There is no New case here, because New is the updated condition and already
                // carries the red underline.
                switch (item.ConditionID)
                {
                    case ((int)ConditionId.Unspecified):
                        SpannableString unspecifiedConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedConditionUnderlineString.SetSpan(underlineSpan, 0, unspecifiedConditionUnderlineString.Length(), 0);
                        this.unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.unspecifiedCondition.SetText(unspecifiedConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Good):
                        SpannableString goodConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodConditionUnderlineString.SetSpan(underlineSpan, 0, goodConditionUnderlineString.Length(), 0);
                        this.goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.goodCondition.SetText(goodConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Poor):
                        SpannableString poorConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorConditionUnderlineString.SetSpan(underlineSpan, 0, poorConditionUnderlineString.Length(), 0);
                        this.poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.poorCondition.SetText(poorConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Replace):
                        SpannableString replaceConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceConditionUnderlineString.SetSpan(underlineSpan, 0, replaceConditionUnderlineString.Length(), 0);
                        this.replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.replaceCondition.SetText(replaceConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Shows a change to Good: Good is underlined in red, and the switch underlines the
            /// item's original condition in grey; the Good case is left out because it is the new
            /// value.
            /// </summary>
            private void GoodConditionSet(InventoryItem item)
            {

                UnderlineSpan underlineSpan = new UnderlineSpan();
                SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                this.goodCondition.SetTextColor(Color.Rgb(191, 0, 15));
                this.goodCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                // For example, an item recorded as Replace lands in the Replace case, so Replace
                // is underlined in grey while Good shows red.
                switch (item.ConditionID)
                {
                    case ((int)ConditionId.Unspecified):
                        SpannableString unspecifiedConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedConditionUnderlineString.SetSpan(underlineSpan, 0, unspecifiedConditionUnderlineString.Length(), 0);
                        this.unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.unspecifiedCondition.SetText(unspecifiedConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.New):
                        SpannableString newConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newConditionUnderlineString.SetSpan(underlineSpan, 0, newConditionUnderlineString.Length(), 0);
                        this.newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.newCondition.SetText(newConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Poor):
                        SpannableString poorConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorConditionUnderlineString.SetSpan(underlineSpan, 0, poorConditionUnderlineString.Length(), 0);
                        this.poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.poorCondition.SetText(poorConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Replace):
                        SpannableString replaceConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceConditionUnderlineString.SetSpan(underlineSpan, 0, replaceConditionUnderlineString.Length(), 0);
                        this.replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.replaceCondition.SetText(replaceConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Shows a change to Poor: Poor is underlined in red and the item's original condition
            /// is underlined in grey. For example, a Good item updated to Poor shows Good in grey
            /// and Poor in red, with the name already turned red by Bind.
            /// </summary>
            private void PoorConditionSet(InventoryItem item)
            {
                UnderlineSpan underlineSpan = new UnderlineSpan();
                SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                this.poorCondition.SetTextColor(Color.Rgb(191, 0, 15));
                this.poorCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                // Only the four conditions other than Poor are cases here; any other original
                // value leaves the remaining labels as Bind reset them.
                switch (item.ConditionID)
                {
                    case ((int)ConditionId.Unspecified):
                        SpannableString unspecifiedConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedConditionUnderlineString.SetSpan(underlineSpan, 0, unspecifiedConditionUnderlineString.Length(), 0);
                        this.unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.unspecifiedCondition.SetText(unspecifiedConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.New):
                        SpannableString newConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newConditionUnderlineString.SetSpan(underlineSpan, 0, newConditionUnderlineString.Length(), 0);
                        this.newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.newCondition.SetText(newConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Good):
                        SpannableString goodConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodConditionUnderlineString.SetSpan(underlineSpan, 0, goodConditionUnderlineString.Length(), 0);
                        this.goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.goodCondition.SetText(goodConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Replace):
                        SpannableString replaceConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceConditionUnderlineString.SetSpan(underlineSpan, 0, replaceConditionUnderlineString.Length(), 0);
                        this.replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.replaceCondition.SetText(replaceConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Shows a change to Replace: Replace is underlined in red and the switch marks the
            /// item's original condition in grey. For example, an Unspecified item updated to
            /// Replace shows Unspecified underlined in grey.
            /// </summary>
            private void ReplaceConditionSet(InventoryItem item)
            {
                UnderlineSpan underlineSpan = new UnderlineSpan();
                SpannableString currentConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                currentConditionUnderlineString.SetSpan(underlineSpan, 0, currentConditionUnderlineString.Length(), 0);
                this.replaceCondition.SetTextColor(Color.Rgb(191, 0, 15));
                this.replaceCondition.SetText(currentConditionUnderlineString, TextView.BufferType.Normal);
                // The Replace case is left out because Replace is the updated value; the four
                // other conditions each have their own case.
                switch (item.ConditionID)
                {
                    case ((int)ConditionId.Unspecified):
                        SpannableString unspecifiedConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedConditionUnderlineString.SetSpan(underlineSpan, 0, unspecifiedConditionUnderlineString.Length(), 0);
                        this.unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.unspecifiedCondition.SetText(unspecifiedConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.New):
                        SpannableString newConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newConditionUnderlineString.SetSpan(underlineSpan, 0, newConditionUnderlineString.Length(), 0);
                        this.newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.newCondition.SetText(newConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Good):
                        SpannableString goodConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodConditionUnderlineString.SetSpan(underlineSpan, 0, goodConditionUnderlineString.Length(), 0);
                        this.goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.goodCondition.SetText(goodConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    case ((int)ConditionId.Poor):
                        SpannableString poorConditionUnderlineString = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorConditionUnderlineString.SetSpan(underlineSpan, 0, poorConditionUnderlineString.Length(), 0);
                        this.poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        this.poorCondition.SetText(poorConditionUnderlineString, TextView.BufferType.Normal);
                        break;
                    // Reached for an original value outside the four cases, in which case only the
                    // red Replace label is underlined.
                    default:
                        break;
                }
            }
        }
    }
}
