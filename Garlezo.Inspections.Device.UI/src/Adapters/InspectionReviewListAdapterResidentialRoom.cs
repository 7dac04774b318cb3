/*
 * Supplies the rows of an Android list that reviews a residential room's inventory during an
 * inspection. The constructor loads inventory items through provider classes and, when a review is
 * set, adds extra rows built from charged actions and ad hoc tasks, all held in one list. Two
 * sentinel ConditionID values mark those extra rows: -1 for charges and -2 for tasks, both
 * appended after the inventory items. GetView inflates a row per position, hands it to a
 * ViewHolder for texts and colours, then picks a background from the sentinel or the row's parity.
 * ViewHolder.Bind underlines each item's condition among five labels and, when a review is set,
 * queries the condition recorded for the item in that review. If that condition differs, the
 * helper methods underline the new condition in red and the previous one in grey.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Enums;
using ConditionProvider = Garlezo.Inspections.Device.Business.Providers.ConditionProvider;
using Charge = Garlezo.Inspections.Device.Domain.Entities.Charge;
using InventoryItem = Garlezo.Inspections.Device.Domain.Entities.InventoryItem;
using InventoryItemAction = Garlezo.Inspections.Device.Domain.Entities.InventoryItemAction;
using Review = Garlezo.Inspections.Device.Domain.Entities.Review;
using Task = Garlezo.Inspections.Device.Domain.Entities.Task;
using Garlezo.Inspections.Device.UI.Helpers;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Nothing in the class rebuilds the list after the constructor, so later data changes only
    /// show up in a new instance.
    /// </summary>
    public class InspectionReviewListAdapterResidentialRoom : BaseAdapter
    {
        /// <summary>
        /// Inventory items first, then charge rows (ConditionID -1), then task rows (ConditionID
        /// -2); list positions index straight into it.
        /// </summary>
        private Collection<InventoryItem> items;
        /// <summary>
        /// Guid.Empty means no current review: no charge or task rows are added and Bind skips the
        /// updated-condition lookup.
        /// </summary>
        private Guid reviewId;
        /// <summary>
        /// Passed to Bind for the per-row condition lookup.
        /// </summary>
        private int residentialRoomId;
        /// <summary>
        /// Supplies the LayoutInflater used in GetView.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Created once here and shared by every ViewHolder to resolve the five condition labels.
        /// </summary>
        private InspectionConditionDescriptions conditionDescriptions;

        /// <summary>
        /// Loads all data before returning, through providers it creates itself. roomId and
        /// inspectionId pick the last review in the room group, whose Id is passed together with
        /// newReviewId when the inventory items are fetched; newReviewId also decides whether
        /// charge and task rows are added.
        /// </summary>
        public InspectionReviewListAdapterResidentialRoom(Activity context, int roomId, Guid newReviewId, int inspectionId)
        {
            this.context = context;
            conditionDescriptions = new InspectionConditionDescriptions(new ConditionProvider());
            IActionProvider actionProvider = new ActionProvider();
            IChargeProvider chargeProvider = new ChargeProvider();
            IInventoryItemProvider inventoryItemProvider = new InventoryItemProvider();
            IReviewProvider reviewProvider = new ReviewProvider();
            ITaskProvider taskProvider = new TaskProvider();
            IConfigurationProvider configurationProvider = new ConfigurationProvider();
            // The symbol is put in front of amounts in charge and task row names; a null or empty
            // configuration value falls back to the literal below.
            string currency = configurationProvider.GetConfiguration("CurrencySymbol", null);
            if(string.IsNullOrEmpty(currency))
            {
                currency = "£";
            }

            // Both ids are kept for GetView, which passes them on to every Bind call.
            reviewId = newReviewId;
            residentialRoomId = roomId;
            // The constructor relies on this call returning a review, since its Id is read on the
            // next line without a check.
            Review review = reviewProvider.GetLastReviewInRoomGroup(residentialRoomId, inspectionId);
            // These inventory items form the start of the list; the rows added below are appended
            // after them.
            items = inventoryItemProvider.GetByRoomIdAndReviewIdWithNumberUsed(roomId, RoomType.Residential, reviewId, review.Id);
            // Tasks and actions are loaded whatever reviewId is, but only read inside the branch
            // below.
            Collection<Task> tasks = taskProvider.GetAdhocByReviewAndRoomId(reviewId, RoomType.Residential, roomId);
            Collection<InventoryItemAction> inventoryItemActions = actionProvider.GetByResidentialRoomId(roomId);
            // With Guid.Empty the list keeps only the inventory items returned above.
            if (reviewId != Guid.Empty)
            {
                foreach (InventoryItemAction action in inventoryItemActions)
                {
                    // Only actions not tied to an inventory item (id below 1) become rows of their
                    // own.
                    if (action.InventoryItemID < 1)
                    {
                        // Looks up the charge raised for this action under the current review.
                        Charge charge = chargeProvider.GetByActionIdAndReviewId(action.InventoryItemActionId, reviewId);
                        // A charge whose Id is Guid.Empty counts as no charge, so the action adds
                        // no row.
                        if (charge.Id != Guid.Empty)
                        {
                            InventoryItem item = new InventoryItem();
                            // The copied id is 0 or negative, so it cannot match a real inventory
                            // item.
                            item.InventoryItemID = action.InventoryItemID;
                            item.Description = action.TaskDescription;
                            item.InventoryItemActionId = action.InventoryItemActionId;
                            // -1 marks a charge row: GetView leaves its background unset and Bind
                            // writes only its name.
                            item.ConditionID = -1;
                            // Example: a charge named Labour, an amount whose ToString gives 40
                            // and the symbol £ give "Labour    £40", with four spaces between name
                            // and amount.
                            item.Name = charge.Name + "    " + currency + charge.Amount.ToString();
                            // Inserting at Count appends, so charge rows follow every inventory
                            // item in the order the actions came back.
                            items.Insert(items.Count, item);
                        }
                    }
                }

                // Task rows go after all charge rows.
                foreach(Task task in tasks)
                {
                    // Tasks without an item id, or with one below 1, become rows; tasks linked to
                    // an item are not listed.
                    if(task.InventoryItemID == null || task.InventoryItemID < 1)
                    {
                        InventoryItem inventoryItem = new InventoryItem();
                        // A null id becomes 0 here, since Convert.ToInt32 maps a null object to 0.
                        inventoryItem.InventoryItemID = Convert.ToInt32(task.InventoryItemID);
                        inventoryItem.Name = task.Title + "    " + currency + task.Amount.ToString();
                        inventoryItem.Description = task.Description;
                        // -2 marks a task row: GetView gives it a light green background and Bind
                        // a dark green name.
                        inventoryItem.ConditionID = -2;
                        items.Insert(items.Count, inventoryItem);
                    }
                }
            }
        }

        /// <summary>
        /// Counts inventory, charge and task rows together.
        /// </summary>
        public override int Count => items.Count;

         /// <summary>
         /// Returns the position itself, not the item; GetItemAtPosition gives the entity.
         /// </summary>
         public override Java.Lang.Object GetItem(int position)
         {
             return position;
         }

         /// <summary>
         /// Row ids equal positions.
         /// </summary>
         public override long GetItemId(int position)
         {
             return position;
         }

         /// <summary>
         /// Returns the entity, including the synthetic charge and task rows; a position outside
         /// 0..Count-1 throws from the collection indexer.
         /// </summary>
         public InventoryItem GetItemAtPosition(int position)
         {
             return items[position];
         }

         /// <summary>
         /// Builds a new row on every call: convertView is not reused, so each row shown inflates a
         /// layout and, for inventory rows under a review, makes Bind run a condition query.
         /// </summary>
         public override View GetView(int position, View convertView, ViewGroup parent)
         {
             var view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.ListViewRow, parent, false);
             var holder = new ViewHolder();
             // Initialize must run before Bind, which reads the labels it looks up.
             holder.Initialize(view, conditionDescriptions);
             view.Tag = holder;
             // Bind sets texts and text colours; the background is chosen below from the same
             // item.
             holder.Bind(items, position, reviewId, residentialRoomId);
             InventoryItem item = items[position];
             // Task rows (-2) get light green. Inventory rows alternate white at even positions
             // and light grey at odd ones, so position 0 is white and 1 grey. Charge rows (-1)
             // match neither test and keep the layout's background.
             if (item.ConditionID == -2)
             {
                 view.SetBackgroundColor(Color.Rgb(242, 255, 217));
             }
             else if (position%2 == 0 && item.ConditionID > -1)
             {
                 view.SetBackgroundColor(Color.White);
             }
             else if(position%2 != 0 && item.ConditionID > -1)
             {
                 view.SetBackgroundColor(Color.Rgb(239, 239, 239));
             }

             return view;
         }

         /// <summary>
         /// Holds the row's six text views. Bind is given the adapter's items, reviewId and
         /// residentialRoomId.
         /// </summary>
         private class ViewHolder : Java.Lang.Object
         {
             /// <summary>
             /// Name label; its colour shows the row kind and whether the review changed the
             /// condition.
             /// </summary>
             private TextView itemName;
             /// <summary>
             /// Each of the five condition labels shows one description; the current condition is
             /// the one underlined.
             /// </summary>
             private TextView unspecifiedCondition;
             private TextView newCondition;
             private TextView goodCondition;
             private TextView poorCondition;
             private TextView replaceCondition;
             /// <summary>
             /// The shared instance passed in from the adapter.
             /// </summary>
             private InspectionConditionDescriptions conditionDescriptions;

             /// <summary>
             /// Looks up the labels in the inflated row by resource id and keeps the descriptions
             /// object for Bind and the helper methods.
             /// </summary>
             public void Initialize(View view, InspectionConditionDescriptions conditionDescriptions)
             {
                 itemName = (TextView)view.FindViewById(Resource.Id.itemDescription);
                 unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecifiedCondition);
                 newCondition = (TextView)view.FindViewById(Resource.Id.newCondition);
                 goodCondition = (TextView)view.FindViewById(Resource.Id.goodCondition);
                 poorCondition = (TextView)view.FindViewById(Resource.Id.poorCondition);
                 replaceCondition = (TextView)view.FindViewById(Resource.Id.replaceCondition);
                 this.conditionDescriptions = conditionDescriptions;
             }

             /// <summary>
             /// Chooses by ConditionID: values above -1 are inventory items with condition labels,
             /// -1 charge rows get only the name, -2 task rows get the name in dark green. Any
             /// other negative value leaves the row as inflated.
             /// </summary>
             public void Bind(Collection<InventoryItem> items, int position, Guid reviewId, int residentialRoomId)
             {
                 InventoryItem item = items[position];
                 // Every label is first reset to its plain description in grey (145,145,145) and
                 // the name to black, so the steps below only add underline and highlight colours
                 // on top.
                 if (item.ConditionID > -1)
                 {
                     itemName.Text = item.Name;
                     itemName.SetTextColor(Color.Black);
                     unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified),
                         TextView.BufferType.Normal);
                     unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                     newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New),
                         TextView.BufferType.Normal);
                     newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                     goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good),
                         TextView.BufferType.Normal);
                     goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                     poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor),
                         TextView.BufferType.Normal);
                     poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                     replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace),
                         TextView.BufferType.Normal);
                     replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                     // With a review, the condition recorded for this item in it is compared with
                     // the item's own ConditionID.
                     if(reviewId != Guid.Empty)
                     {
                         // A new provider and one query per bound row, keyed by room type, room,
                         // review and item id.
                         var conditionProvider = new ConditionProvider();
                         int updatedCondition = conditionProvider.GetInventoryItemUpdatedCondition(RoomType.Residential, residentialRoomId, reviewId, item.InventoryItemID);
                         // A change counts only when the lookup is not Unknown and differs from
                         // ConditionID. Example: item Good, lookup Poor: the name turns red, Poor
                         // is underlined in red and Good underlined in grey. A lookup outside the
                         // five conditions turns only the name red.
                         if (updatedCondition != (int)ConditionId.Unknown && item.ConditionID != updatedCondition)
                         {
                             // Red (191,0,15) flags the changed condition on the name and on the
                             // new label.
                             itemName.SetTextColor(Color.Rgb(191, 0, 15));
                             if (updatedCondition == (int)ConditionId.Unspecified)
                             {
                                 UnspecifiedConditionSet(item);
                             }
                             else if (updatedCondition == (int)ConditionId.New)
                             {
                                 NewConditionSet(item);
                             }
                             else if (updatedCondition == (int)ConditionId.Good)
                             {
                                 GoodConditionSet(item);
                             }
                             else if (updatedCondition == (int)ConditionId.Poor)
                             {
                                 PoorConditionSet(item);
                             }
                             else if (updatedCondition == (int)ConditionId.Replace)
                             {
                                 ReplaceConditionSet(item);
                             }
                         }
                         else
                         {
                             // No change, or an Unknown lookup: the item's own condition is
                             // underlined in dark grey (63,63,63), the same look as when no review
                             // is set.
                             if (item.ConditionID == (int)ConditionId.Unspecified)
                             {
                                 unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));
                                 SpannableString unspecifiedSpannableString =
                                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId
                                         .Unspecified));
                                 UnderlineSpan unspecifiedUnderlineSpan = new UnderlineSpan();
                                 // The underline covers the whole description, from index 0 to its
                                 // length.
                                 unspecifiedSpannableString.SetSpan(unspecifiedUnderlineSpan, 0,
                                     unspecifiedSpannableString.Length(), 0);
                                 // TextFormatted replaces the plain text set above with the
                                 // underlined copy.
                                 unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                             }
                             else if (item.ConditionID == (int)ConditionId.New)
                             {
                                 newCondition.SetTextColor(Color.Rgb(63, 63, 63));
                                 SpannableString newSpannableString =
                                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                                 UnderlineSpan newUnderlineSpan = new UnderlineSpan();
                                 newSpannableString.SetSpan(newUnderlineSpan, 0,
                                     newSpannableString.Length(), 0);
                                 newCondition.TextFormatted = newSpannableString;
                             }
                             else if (item.ConditionID == (int)ConditionId.Good)
                             {
                                 goodCondition.SetTextColor(Color.Rgb(63, 63, 63));
                                 SpannableString goodSpannableString =
                                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                                 var goodUnderlineSpan = new UnderlineSpan();
                                 goodSpannableString.SetSpan(goodUnderlineSpan, 0, goodSpannableString.Length(),
                                     0);
                                 goodCondition.TextFormatted = goodSpannableString;
                             }
                             else if (item.ConditionID == (int)ConditionId.Poor)
                             {
                                 poorCondition.SetTextColor(Color.Rgb(63, 63, 63));
                                 SpannableString poorSpannableString =
                                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                                 UnderlineSpan poorUnderlineSpan = new UnderlineSpan();
                                 poorSpannableString.SetSpan(poorUnderlineSpan, 0, poorSpannableString.Length(),
                                     0);
                                 poorCondition.TextFormatted = poorSpannableString;
                             }
                             else if (item.ConditionID == (int)ConditionId.Replace)
                             {
                                 replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));
                                 SpannableString replaceSpannableString =
                                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                                 UnderlineSpan replaceUnderlineSpan = new UnderlineSpan();
                                 replaceSpannableString.SetSpan(replaceUnderlineSpan, 0,
                                     replaceSpannableString.Length(), 0);
                                 replaceCondition.TextFormatted = replaceSpannableString;
                             }
                         }
                     }
                     else
                     {
                         // No review: the item's own condition is underlined in dark grey; a
                         // ConditionID outside the five conditions leaves every label plain.
                         if (item.ConditionID == (int)ConditionId.Unspecified)
                         {
                             unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));
                             SpannableString unspecifiedSpannableString =
                                 new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                             UnderlineSpan unspecifiedUnderlineSpan = new UnderlineSpan();
                             unspecifiedSpannableString.SetSpan(unspecifiedUnderlineSpan, 0,
                                 unspecifiedSpannableString.Length(), 0);
                             unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                         }
                         else if (item.ConditionID == (int)ConditionId.New)
                         {
                             newCondition.SetTextColor(Color.Rgb(63, 63, 63));
                             SpannableString newSpannableString =
                                 new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                             UnderlineSpan newUnderlineSpan = new UnderlineSpan();
                             newSpannableString.SetSpan(newUnderlineSpan, 0,
                                 newSpannableString.Length(), 0);
                             newCondition.TextFormatted = newSpannableString;
                         }
                         else if (item.ConditionID == (int)ConditionId.Good)
                         {
                             goodCondition.SetTextColor(Color.Rgb(63, 63, 63));
                             SpannableString goodSpannableString =
                                 new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                             var goodUnderlineSpan = new UnderlineSpan();
                             goodSpannableString.SetSpan(goodUnderlineSpan, 0, goodSpannableString.Length(),
                                 0);
                             goodCondition.TextFormatted = goodSpannableString;
                         }
                         else if (item.ConditionID == (int)ConditionId.Poor)
                         {
                             poorCondition.SetTextColor(Color.Rgb(63, 63, 63));
                             SpannableString poorSpannableString =
                                 new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                             UnderlineSpan poorUnderlineSpan = new UnderlineSpan();
                             poorSpannableString.SetSpan(poorUnderlineSpan, 0, poorSpannableString.Length(),
                                 0);
                             poorCondition.TextFormatted = poorSpannableString;
                         }
                         else if (item.ConditionID == (int)ConditionId.Replace)
                         {
                             replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));
                             SpannableString replaceSpannableString =
                                 new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                             UnderlineSpan replaceUnderlineSpan = new UnderlineSpan();
                             replaceSpannableString.SetSpan(replaceUnderlineSpan, 0,
                                 replaceSpannableString.Length(), 0);
                             replaceCondition.TextFormatted = replaceSpannableString;
                         }
                     }
                 }
                 else if (item.ConditionID == -1)
                 {
                     // Charge rows: only the name is written; its colour and the condition labels
                     // stay as the layout defines them.
                     itemName.Text = item.Name;
                 }
                 else if (item.ConditionID == -2)
                 {
                     // Task rows: name in dark green; the condition labels stay as the layout
                     // defines them.
                     itemName.Text = item.Name;
                     itemName.SetTextColor(Color.Rgb(61, 89, 14));
                 }
             }

             /// <summary>
             /// Reached from Bind only when the review's condition is Unspecified and differs from
             /// item.ConditionID. Underlines Unspecified in red, then underlines the item's
             /// previous condition in grey so the old and new values both show.
             /// </summary>
             private void UnspecifiedConditionSet(InventoryItem item)
             {
                 UnderlineSpan unspecifiedUnderlineSpan = new UnderlineSpan();
                 SpannableString unspecifiedSpannableString =
                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                 unspecifiedSpannableString.SetSpan(unspecifiedUnderlineSpan, 0,
                     unspecifiedSpannableString.Length(), 0);
                 unspecifiedCondition.SetTextColor(Color.Rgb(191, 0, 15));
                 unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                 // Switches on the previous condition; there is no Unspecified case because Bind
                 // calls this only when the two differ. A previous value outside the cases leaves
                 // only the red label underlined.
                 switch (item.ConditionID)
                 {
                     case (int)ConditionId.New:
                     {
                         SpannableString newSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                         // The same UnderlineSpan object is also set on this second string.
                         newSpannableString.SetSpan(unspecifiedUnderlineSpan, 0, newSpannableString.Length(),
                             0);
                         // Grey marks the previous value while red marks the updated one.
                         newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         newCondition.TextFormatted = newSpannableString;
                         break;
                     }
                     case (int)ConditionId.Good:
                     {
                         SpannableString goodSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                         goodSpannableString.SetSpan(unspecifiedUnderlineSpan, 0,
                             goodSpannableString.Length(), 0);
                         goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         goodCondition.TextFormatted = goodSpannableString;
                         break;
                     }
                     case (int)ConditionId.Poor:
                     {
                         SpannableString poorSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                         poorSpannableString.SetSpan(unspecifiedUnderlineSpan, 0,
                             poorSpannableString.Length(), 0);
                         poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         poorCondition.TextFormatted = poorSpannableString;
                         break;
                     }
                     case (int)ConditionId.Replace:
                     {
                         SpannableString replaceSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                         replaceSpannableString.SetSpan(unspecifiedUnderlineSpan, 0,
                             replaceSpannableString.Length(), 0);
                         replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         replaceCondition.TextFormatted = replaceSpannableString;
                         break;
                     }
                 }
             }

             /// <summary>
             /// Same pattern as UnspecifiedConditionSet, with New as the updated condition in red.
             /// </summary>
             private void NewConditionSet(InventoryItem item)
             {
                 UnderlineSpan newUnderlineSpan = new UnderlineSpan();
                 SpannableString newSpannableString =
                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                 newSpannableString.SetSpan(newUnderlineSpan, 0, newSpannableString.Length(),
                     0);
                 newCondition.SetTextColor(Color.Rgb(191, 0, 15));
                 newCondition.TextFormatted = newSpannableString;
                 // No New case: Bind reaches this method only when the previous condition is not
                 // New.
                 switch (item.ConditionID)
                 {
                     case (int)ConditionId.Unspecified:
                     {
                         SpannableString unspecifiedSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                         unspecifiedSpannableString.SetSpan(newUnderlineSpan, 0, unspecifiedSpannableString.Length(),
                             0);
                         unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                         break;
                     }
                     case (int)ConditionId.Good:
                     {
                         SpannableString goodSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                         goodSpannableString.SetSpan(newUnderlineSpan, 0,
                             goodSpannableString.Length(), 0);
                         goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         goodCondition.TextFormatted = goodSpannableString;
                         break;
                     }
                     case (int)ConditionId.Poor:
                     {
                         SpannableString poorSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                         poorSpannableString.SetSpan(newUnderlineSpan, 0,
                             poorSpannableString.Length(), 0);
                         poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         poorCondition.TextFormatted = poorSpannableString;
                         break;
                     }
                     case (int)ConditionId.Replace:
                     {
                         SpannableString replaceSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                         replaceSpannableString.SetSpan(newUnderlineSpan, 0,
                             replaceSpannableString.Length(), 0);
                         replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         replaceCondition.TextFormatted = replaceSpannableString;
                         break;
                     }
                 }
             }

             /// <summary>
             /// Same pattern with Good as the updated condition in red.
             /// </summary>
             private void GoodConditionSet(InventoryItem item)
             {
                 UnderlineSpan goodUnderlineSpan = new UnderlineSpan();
                 SpannableString goodSpannableString =
                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                 goodSpannableString.SetSpan(goodUnderlineSpan, 0, goodSpannableString.Length(),
                     0);
                 goodCondition.SetTextColor(Color.Rgb(191, 0, 15));
                 goodCondition.TextFormatted = goodSpannableString;
                 // No Good case: Bind reaches this method only when the previous condition is not
                 // Good.
                 switch (item.ConditionID)
                 {
                     case (int)ConditionId.Unspecified:
                     {
                         SpannableString unspecifiedSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                         unspecifiedSpannableString.SetSpan(goodUnderlineSpan, 0, unspecifiedSpannableString.Length(),
                             0);
                         unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                         break;
                     }
                     case (int)ConditionId.New:
                     {
                         SpannableString newSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                         newSpannableString.SetSpan(goodUnderlineSpan, 0,
                             newSpannableString.Length(), 0);
                         newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         newCondition.TextFormatted = newSpannableString;
                         break;
                     }
                     case (int)ConditionId.Poor:
                     {
                         SpannableString poorSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                         poorSpannableString.SetSpan(goodUnderlineSpan, 0,
                             poorSpannableString.Length(), 0);
                         poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         poorCondition.TextFormatted = poorSpannableString;
                         break;
                     }
                     case (int)ConditionId.Replace:
                     {
                         SpannableString replaceSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                         replaceSpannableString.SetSpan(goodUnderlineSpan, 0,
                             replaceSpannableString.Length(), 0);
                         replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         replaceCondition.TextFormatted = replaceSpannableString;
                         break;
                     }
                 }
             }

             /// <summary>
             /// Same pattern with Poor as the updated condition in red.
             /// </summary>
             private void PoorConditionSet(InventoryItem item)
             {
                 UnderlineSpan poorUnderlineSpan = new UnderlineSpan();
                 SpannableString poorSpannableString =
                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                 poorSpannableString.SetSpan(poorUnderlineSpan, 0, poorSpannableString.Length(),
                     0);
                 poorCondition.SetTextColor(Color.Rgb(191, 0, 15));
                 poorCondition.TextFormatted = poorSpannableString;
                 // No Poor case: Bind reaches this method only when the previous condition is not
                 // Poor.
                 switch (item.ConditionID)
                 {
                     case (int)ConditionId.Unspecified:
                     {
                         SpannableString unspecifiedSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                         unspecifiedSpannableString.SetSpan(poorUnderlineSpan, 0, unspecifiedSpannableString.Length(),
                             0);
                         unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                         break;
                     }
                     case (int)ConditionId.New:
                     {
                         SpannableString newSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                         newSpannableString.SetSpan(poorUnderlineSpan, 0,
                             newSpannableString.Length(), 0);
                         newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         newCondition.TextFormatted = newSpannableString;
                         break;
                     }
                     case (int)ConditionId.Good:
                     {
                         SpannableString goodSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                         goodSpannableString.SetSpan(poorUnderlineSpan, 0,
                             goodSpannableString.Length(), 0);
                         goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         goodCondition.TextFormatted = goodSpannableString;
                         break;
                     }
                     case (int)ConditionId.Replace:
                     {
                         SpannableString replaceSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                         replaceSpannableString.SetSpan(poorUnderlineSpan, 0,
                             replaceSpannableString.Length(), 0);
                         replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         replaceCondition.TextFormatted = replaceSpannableString;
                         break;
                     }
                 }
             }

             /// <summary>
             /// Same pattern with Replace as the updated condition in red.
             /// </summary>
             private void ReplaceConditionSet(InventoryItem item)
             {
                 UnderlineSpan replaceUnderlineSpan = new UnderlineSpan();
                 SpannableString replaceSpannableString =
                     new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                 replaceSpannableString.SetSpan(replaceUnderlineSpan, 0,
                     replaceSpannableString.Length(), 0);
                 replaceCondition.SetTextColor(Color.Rgb(191, 0, 15));
                 replaceCondition.TextFormatted = replaceSpannableString;
                 // No Replace case: Bind reaches this method only when the previous condition is
                 // not Replace; any other previous value outside the cases leaves only Replace
                 // underlined.
                 switch (item.ConditionID)
                 {
                     case (int)ConditionId.Unspecified:
                     {
                         SpannableString unspecifiedSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                         unspecifiedSpannableString.SetSpan(replaceUnderlineSpan, 0,
                             unspecifiedSpannableString.Length(), 0);
                         unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         unspecifiedCondition.TextFormatted = unspecifiedSpannableString;
                         break;
                     }
                     case (int)ConditionId.New:
                     {
                         SpannableString newSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                         newSpannableString.SetSpan(replaceUnderlineSpan, 0,
                             newSpannableString.Length(), 0);
                         newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         newCondition.TextFormatted = newSpannableString;
                         break;
                     }
                     case (int)ConditionId.Good:
                     {
                         SpannableString goodSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                         goodSpannableString.SetSpan(replaceUnderlineSpan, 0,
                             goodSpannableString.Length(), 0);
                         goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         goodCondition.TextFormatted = goodSpannableString;
                         break;
                     }
                     case (int)ConditionId.Poor:
                     {
                         SpannableString poorSpannableString =
                             new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                         poorSpannableString.SetSpan(replaceUnderlineSpan, 0,
                             poorSpannableString.Length(), 0);
                         // The previous Poor label keeps its underline but goes back to the grey
                         // set in Bind.
                         poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                         poorCondition.TextFormatted = poorSpannableString;
                         break;
                     }
                 }
             }
         }
     }
}
