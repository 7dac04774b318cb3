/*
 * Shows one residential room's review as an expandable list with a group per inventory item, then
 * an "Other Actions" group for room-level tasks. The constructor loads the review, items, tasks,
 * outstanding tasks, actions and photos into static fields. GetGroupView passes each row to
 * ViewHolder, which draws the condition labels and photo thumbnails and attaches the handlers.
 * GetChildrenCount and GetChildView each rebuild the same sorted child list on every call.
 * Condition taps rewrite the stored condition history, photo taps capture and save images, and
 * child rows start NewAction or AdhocCharge. The static click methods act on whatever the latest
 * constructor loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.UI.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Adapter for one residential room within one review. Each inventory item is a group, and its
    /// children are its actions, one-off tasks and outstanding tasks, followed by a trailing "+ ADD
    /// NEW" row. A synthetic "Other Actions" group comes last and holds the room-level tasks. All
    /// state is static, so each new instance replaces the data used by every static click handler.
    /// </summary>
    public class InspectionReviewExpandableListAdapterResidentialRoom : BaseExpandableListAdapter
    {
        /// <summary>
        /// Static, so the most recently constructed adapter's activity is the one used for dialogs,
        /// inflation and StartActivity.
        /// </summary>
        private static Activity globalContext;
        /// <summary>
        /// Groups in display order: the room's items, then the sentinel. GroupCount, GetGroup,
        /// GetGroupId and Bind all index it by group position, so it must not be reordered between
        /// a count and a draw.
        /// </summary>
        private static Collection<InventoryItem> items;
        /// <summary>
        /// One-off tasks for this review and room. A task with an item id of 1 or more is drawn
        /// under that item, and every other task is drawn under "Other Actions".
        /// NotifyDataSetChanged reloads this list.
        /// </summary>
        private static Collection<Task> tasks;
        /// <summary>
        /// Assigned only in the constructor and not reloaded by NotifyDataSetChanged, so a change
        /// to outstanding tasks shows only after a new adapter is built.
        /// </summary>
        private static Collection<Task> outStandingTasks;
        private static Collection<InventoryItemAction> actions;

        /// <summary>
        /// Room id used in every provider query, photo record, note and intent extra. Each new
        /// adapter overwrites it for all static handlers, including those attached to rows that are
        /// still on screen.
        /// </summary>
        private static int residentialRoomId;
        private static string studentName;
        /// <summary>
        /// Loaded from reviewId in the constructor. Photo, condition-history and note-check code
        /// read review.Id, while task, charge, note-insert and intent code use reviewId directly.
        /// </summary>
        private static Review review;
        private static Guid reviewId;

        /// <summary>
        /// Kept static so the close handlers, which only receive sender and event args, can dismiss
        /// the dialog that opened most recently.
        /// </summary>
        private static Dialog conditionNoteDialog;
        private static Dialog imagePreviewDialog;

        /// <summary>
        /// Dismissed by both Save and Cancel. AddTextViewClick replaces it each time it opens a new
        /// add dialog.
        /// </summary>
        private static Dialog addConditionNoteDialog;
        private static ExpandableListView conditionNoteListView;

        /// <summary>
        /// Reassigned on each note-icon tap. AddItemNoteClick reads its GroupCount to choose
        /// between the notes list and the add dialog.
        /// </summary>
        private static InspectionReviewConditionNoteExpandableListAdapter conditionNoteListAdapter;
        /// <summary>
        /// Label text source for the static condition click handlers. ViewHolder builds its own
        /// instance for drawing rows.
        /// </summary>
        private static InspectionConditionDescriptions conditionDescriptions;

        /// <summary>
        /// Shared by the notes-list dialog and the image preview, so it refers to whichever close
        /// label was looked up last.
        /// </summary>
        private static TextView closeTextView;

        private static TextView addTextView;
        /// <summary>
        /// Read inside the Save handler when it is tapped. Each AddTextViewClick reassigns these
        /// fields to the views of the dialog it just opened.
        /// </summary>
        private static EditText conditionNoteEditText;
        private static TextView saveTextView;
        private static TextView cancelTextView;
        private static CheckBox publishedCheckBox;

        //1 image variables
        private static Bitmap bitmap;

        /// <summary>
        /// Cache of every photo for this review and room. Bind draws thumbnails from it, SavePhoto
        /// uses it to choose between insert and update, and the long-click preview reads full
        /// images from it. UpdatePhotosCollection replaces it whole.
        /// </summary>
        private static Collection<Photo> photos;
        /// <summary>
        /// Reassigned by each long-click preview to the image view of the dialog it opens.
        /// </summary>
        private static ImageView previewImage;

        /// <summary>
        /// Chooses which review loaders the constructor uses and filters outstanding tasks. For
        /// pre-arrival it also hides the publish box. Every activity this adapter launches receives
        /// it as an extra.
        /// </summary>
        private static int inspectionTypeId;
        /// <summary>
        /// Holds the latest instance so the static photo handler can call
        /// NotifyDataSetInvalidated/NotifyDataSetChanged on it.
        /// </summary>
        private static InspectionReviewExpandableListAdapterResidentialRoom adapter;

        /// <summary>
        /// Instance providers used by the list-building methods. The static handlers cannot reach
        /// these fields, so they create their own providers.
        /// </summary>
        private readonly IActionProvider actionProvider;
        private readonly IChargeProvider chargeProvider;
        private readonly ITaskProvider taskProvider;
        private readonly IConfigurationProvider configurationProvider;
        /// <summary>
        /// Default symbol, kept when the "CurrencySymbol" configuration value is null or empty.
        /// </summary>
        private string currencySymbol = "£";

        //Properties
        public override int GroupCount
        {
            // The count includes the sentinel, so a room with 3 items reports 4 groups. After
            // construction it is never below 1.
            get { return items.Count(); }

        }

        public override bool HasStableIds
        {
            get
            {
                return true;
            }
        }

        //Constructor
        public InspectionReviewExpandableListAdapterResidentialRoom(Activity context, int roomId, Guid newReviewId, string studentsName, int tempinspectionTypeId)
        {
            // Assigned first, so every later dialog and StartActivity call uses this activity,
            // including calls from handlers on rows built by an earlier adapter.
            globalContext = context;

            // Replaces the shared label source that the static condition click handlers use.
            conditionDescriptions = new InspectionConditionDescriptions(new ConditionProvider());

            actionProvider = new ActionProvider();
            chargeProvider = new ChargeProvider();

            taskProvider = new TaskProvider();
            IInventoryItemProvider itemProvider = new InventoryItemProvider();
            IReviewProvider reviewProvider = new ReviewProvider();
            configurationProvider = new ConfigurationProvider();
            // Assigned in one of the two branches below. Its Id limits the item query to data
            // relative to the previous review.
            Review lastInspectionLastReview = null;
            // The statics are filled before any provider call, because UpdatePhotosCollection and
            // the handlers read the statics rather than the constructor arguments.
            residentialRoomId = roomId;
            reviewId = newReviewId;
            inspectionTypeId = tempinspectionTypeId;

            // Inspection type 4 loads the review and the previous review with the "Only" provider
            // calls; every other type uses the full loads. The same id also hides the publish
            // checkbox in AddTextViewClick.
            if (inspectionTypeId == (int)Inspection.InspectionTypes.PreArrival)
            {
                review = reviewProvider.GetReviewOnlyById(reviewId);
                // The previous review is found by room group and this review's InspectionID, so
                // review has to be loaded first.
                lastInspectionLastReview = reviewProvider.GetLastReviewOnlyInRoomGroup(residentialRoomId, review.InspectionID);
            }
            else
            {
                review = reviewProvider.GetById(reviewId);
                lastInspectionLastReview = reviewProvider.GetLastReviewInRoomGroup(residentialRoomId, review.InspectionID);
            }

            // This needs a previous review in the room group. lastInspectionLastReview is
            // dereferenced here with no null check.
            items = itemProvider.GetByRoomIdAndReviewIdWithNumberUsed(
                roomId, RoomType.Residential,
                reviewId, lastInspectionLastReview.Id);


            // Only one-off tasks for this review, this room and the residential room type.
            tasks = taskProvider.GetAdhocByReviewAndRoomId(
                reviewId, RoomType.Residential, roomId);
            // Chosen by room, inspection type and room type, without a review id, unlike the
            // one-off tasks above.
            outStandingTasks = taskProvider.GetOutStandingTasks(residentialRoomId, inspectionTypeId, RoomType.Residential);

            actions = actionProvider.GetByResidentialRoomId(
                roomId);

            // Sentinel group added after the real items, so it is always the last group. It is
            // recognised everywhere by the exact name "Other Actions", so renaming it here means
            // changing every comparison too. Its InventoryItemID is left at the type default.
            InventoryItem otherActions = new InventoryItem();
            otherActions.Name = "Other Actions";

            items.Insert(items.Count, otherActions);

            // Used only as the studentName extra that ActionClick passes to NewAction.
            studentName = studentsName;

            // Must run after review is assigned, because it reads review.Id.
            UpdatePhotosCollection();

            // Read once per adapter, so every row built later uses this symbol. A changed
            // configuration value appears only in a new adapter.
            var currencySymbolConfig = configurationProvider.GetConfiguration("CurrencySymbol");

            if (!string.IsNullOrEmpty(currencySymbolConfig))
            {
                currencySymbol = currencySymbolConfig;
            }

            // From here on the static handlers refresh this instance.
            adapter = this;
        }

        //BaseExpandableAdapter Methods
        public static InventoryItem GetGroupItem(
            int groupPosition)
        {
            // Gives static callers access to a group by position. The last position returns the
            // sentinel, and a position outside 0 to GroupCount - 1 makes the Collection indexer
            // throw ArgumentOutOfRangeException.
            return items[groupPosition];
        }

        /// <summary>
        /// For the "Other Actions" group this builds room-level tasks plus a trailing "+ ADD NEW".
        /// For any other group it returns only the provider's actions, without tasks. The list is
        /// rebuilt on every call.
        /// </summary>
        public override Java.Lang.Object GetChild(
            int groupPosition, int childPosition)
        {
            var item = items.ElementAt(groupPosition);
            var subActions = new Collection<InventoryItemAction>();

            // Any group whose Name is exactly "Other Actions" takes this branch, because the check
            // uses the name and not the position.
            if (item.Name == "Other Actions")
            {
                foreach (var task in tasks)
                {
                    // A task belongs to the room rather than an item when InventoryItemID is null
                    // or below 1. Those are the only tasks shown under "Other Actions".
                    if (task.InventoryItemID >= 1 && task.InventoryItemID != null)
                    {
                        continue; //only room level tasks
                    }

                    InventoryItemAction itemAction = new InventoryItemAction();
                    // Convert.ToInt32 of a null id gives 0, so room-level entries carry item id 0
                    // or the id of zero or below that they already had.
                    itemAction.InventoryItemID =
                        Convert.ToInt32(task.InventoryItemID);
                    // The amount always shows two decimals. For example, a Total of 12.5 gives
                    // "Title    £12.50", and a Total of 0 gives "Title    £0.00".
                    itemAction.Name = task.Title + "    " + (task.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) != "0" ? currencySymbol + task.Total.ToString("0.00") : currencySymbol + "0.00");
                    // Here TaskDescription holds the task's description text. GetChildView stores
                    // the task id there instead, because its click handler parses it.
                    itemAction.TaskDescription = task.Description;

                    subActions.Insert(
                        subActions.Count, itemAction);
                }

                //Sort Combined
                if (subActions != null)
                {
                    // Sorting before "+ ADD NEW" is appended keeps that row last. The ordering
                    // matches the Name sort in GetChildView, so the same position names the same
                    // task in both methods.
                    subActions = SortCombinedActions(subActions);
                }

                //Add "Add New Action"
                InventoryItemAction otherAction = new InventoryItemAction();
                // Only Name is set. Every other field keeps its default, because this method
                // returns nothing but the name.
                otherAction.Name = "+ ADD NEW";
                subActions.Insert(subActions.Count, otherAction);
            }
            else
            {
                subActions = actionProvider.GetByInventoryItemId(item.InventoryItemID);
            }

            // The string Name is converted implicitly to a Java object, which is the type the base
            // adapter expects.
            return subActions[childPosition].Name;
        }

        /// <summary>
        /// Uses the item id as the group id. The sentinel group takes whatever default id it was
        /// created with.
        /// </summary>
        public override long GetGroupId(int groupPosition)
        {
            // The int id widens to long. For example, an item with id 57 reports group id 57.
            return items[groupPosition].InventoryItemID;
        }

        /// <summary>
        /// Child ids are positions, so they change whenever the sorted child list changes.
        /// </summary>
        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        /// <summary>
        /// Inflates a fresh row on every call and ignores convertView. Because of this, the click
        /// handlers that ViewHolder.Bind attaches never pile up on a reused view.
        /// </summary>
        public override View GetGroupView(int groupPosition, bool isExpanded,
            View convertView, ViewGroup parent)
        {
            // Inflating with the parent but attachToRoot false gives the row its list layout
            // parameters and leaves adding the row to the list view.
            LinearLayout view = globalContext.LayoutInflater.Inflate(
                Resource.Layout.InspectionReviewExpandableListItemMultiple,
                parent, false) as LinearLayout;

            var viewHolder = new ViewHolder();

            // Initialize must run before Bind, because Bind uses the views that Initialize looks
            // up.
            viewHolder.Initialize(view);

            // Tag takes a Java object, which is why ViewHolder derives from Java.Lang.Object.
            view.Tag = viewHolder;

            viewHolder.Bind(groupPosition, view);

            var item = items[groupPosition];

            // ConditionID -2 gets the green highlight. Only values above -1 get the alternating
            // white/grey stripes. -1 keeps the layout's own background.
            if (item.ConditionID == -2)
            {
                view.SetBackgroundColor(Color.Rgb(242, 255, 217));
            }
            else if (groupPosition % 2 == 0 && item.ConditionID > -1)
            {
                view.SetBackgroundColor(Color.White);
            }
            else if (groupPosition % 2 != 0 && item.ConditionID > -1)
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }
            return view;
        }

        /// <summary>
        /// Reloads every photo for the current review and room from storage. It must run after any
        /// insert or update so that Bind and the long-click preview see the new image.
        /// </summary>
        public static void UpdatePhotosCollection()
        {
            // A new provider is created on every call. The query result replaces the cached list
            // whole rather than merging into it.
            IPhotoProvider photoProvider = new PhotoProvider(new InventoryPhotoConnector());
            photos = photoProvider.GetPhotosByReviewAndResidentialRoom(review.Id, residentialRoomId);
        }

        /// <summary>
        /// Must produce exactly GetChildrenCount(groupPosition) rows, which is the sorted list plus
        /// one. Any position at or past the list length renders the "+ ADD NEW" row.
        /// </summary>
        public override View GetChildView(int groupPosition,
            int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // Inflated with a null parent, so the root element's layout attributes from the XML
            // are ignored. A new view is made for every child and convertView is never used, so
            // Click handlers never stack on one view.
            View view = globalContext.LayoutInflater.Inflate(
                Resource.Layout.InspectionReviewExpandableListSubItemsMultipleMultiple,
                null);

            // The click delegates below capture this object, so a tap acts on the item this row
            // was drawn for.
            var item = items[groupPosition];

            if (item.Name != "Other Actions")
            {
                // Provider actions come first, then the review's tasks for this item, then
                // outstanding tasks. Sorting by Name afterwards mixes all three.
                var subActions = actionProvider.GetByInventoryItemId(item.InventoryItemID);

                //Add Tasks
                foreach (var task in tasks)
                {
                    // The nullable id is compared with an int, and a null id never matches. As a
                    // result, room-level tasks never appear under a real item.
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        // TaskDescription carries the task id as text so the click handler can
                        // parse it back into a Guid. The Details marker decides how the row is
                        // drawn further down.
                        InventoryItemAction itemAction = new InventoryItemAction
                        {
                            InventoryItemID = Convert.ToInt32(task.InventoryItemID), 
                            Name = task.Title + "    " + (task.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) != "0" ? currencySymbol + task.Total.ToString("0.00") : currencySymbol + "0.00"), 
                            Details = "IsAdhoc", 
                            TaskDescription = task.Id.ToString()
                        };

                        subActions.Insert(
                            subActions.Count, itemAction);
                    }
                }

                //Add Outstanding Tasks
                foreach (var task in outStandingTasks)
                {
                    // Outstanding rows show the title only, with no amount. GetChildrenCount
                    // builds a name with an amount for them, but only the number of entries is
                    // compared.
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        InventoryItemAction itemAction = new InventoryItemAction
                        {
                            InventoryItemID = Convert.ToInt32(task.InventoryItemID), 
                            Name = task.Title, 
                            Details = "outStandingTask", 
                            TaskDescription = task.Id.ToString()
                        };

                        subActions.Insert(subActions.Count, itemAction);
                    }
                }

                //Sort Combined
                if (subActions != null)
                {
                    // Example: actions "Clean" and "Repaint" plus a task "Bulb    £3.00" sort as
                    // Bulb, Clean, Repaint. Positions 0 to 2 draw those three rows and position 3
                    // draws "+ ADD NEW".
                    subActions = SortCombinedActions(subActions);
                }

                // An empty list only reaches here while ConditionID is -1, which falls through to
                // the final return of the bare inflated view. For any other condition the single
                // "+ ADD NEW" row opens the charge screen for this item.
                if (subActions.Count == 0 && item.ConditionID != -1)
                {
                    TextView otherAction = (TextView)view.FindViewById(Resource.Id.subItemName);
                    otherAction.Text = "+ ADD NEW";
                    otherAction.SetTextColor(Color.Rgb(61, 89, 14));
                    otherAction.SetPadding(25, 0, 0, 0);
                    view.SetBackgroundColor(Color.Rgb(242, 255, 217));
                    // Sends the group item's own InventoryItemActionId along with its item id, so
                    // AdhocCharge opens for this item.
                    view.Click += delegate { AdhocActionClick(item.InventoryItemActionId, item.InventoryItemID); };
                    return view;
                }
                else if (childPosition - subActions.Count() <= subActions.Count())
                {
                    if (childPosition >= subActions.Count())
                    {
                        TextView otherAction = (TextView)view.FindViewById(Resource.Id.subItemName);
                        otherAction.Text = "+ ADD NEW";
                        otherAction.SetTextColor(Color.Rgb(61, 89, 14));
                        otherAction.SetPadding(25, 0, 0, 0);
                        view.SetBackgroundColor(Color.Rgb(242, 255, 217));
                        view.Click += delegate { AdhocActionClick(item.InventoryItemActionId, item.InventoryItemID); };
                        return view;
                    }
                    else
                    {
                        // The click delegates capture subAction, so the row opens the action it
                        // showed when it was drawn.
                        var subAction = subActions[childPosition];
                        // The charge is looked up by action, review and room. A Guid.Empty id
                        // means no charge exists, and the action is shown without an amount.
                        var charge = chargeProvider.GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(
                            subAction.InventoryItemActionId,
                            reviewId,
                            residentialRoomId);

                        // Only plain provider actions show a charge amount in red. Tasks are
                        // handled by the branches below, even if a charge id is found for them.
                        if ((charge.Id != Guid.Empty) &&
                            subAction.Details != "IsAdhoc" && subAction.Details != "outStandingTask")
                        {
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            // ToString("0.00") follows the device's current culture for the
                            // decimal separator, while the zero test uses the invariant culture.
                            // For example, a charge of 7 shows "£7.00".
                            action.Text = subAction.Name + "   " + (charge.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) != "0" ? currencySymbol + charge.Total.ToString("0.00") : currencySymbol + "0.00");
                            action.SetTextColor(Color.Rgb(192, 0, 18));
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(239, 239, 239));
                            // A row that already has a charge still opens NewAction for its
                            // action, the same as an action with no charge.
                            view.Click += delegate { ActionClick(subAction, item); };
                        }
                        else if (subAction.Details == "outStandingTask")
                        {
                            // This branch attaches no Click handler, so tapping an outstanding row
                            // starts nothing.
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            action.Text = subAction.Name;
                            action.SetTextColor(Color.Rgb(192, 0, 18));
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(239, 239, 239));
                        }
                        else if (subAction.Details == "IsAdhoc")
                        {
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            action.Text = subAction.Name;
                            action.SetTextColor(Color.Rgb(61, 89, 14));
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(242, 255, 217));
                            // Parses back the task id written into TaskDescription when the entry
                            // was built, and opens AdhocCharge to edit that task.
                            view.Click += delegate { AdhocActionClick(System.Guid.Parse(subAction.TaskDescription)); };
                        }
                        else
                        {
                            // A plain action with no charge keeps the layout's default text colour
                            // and opens NewAction when tapped.
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            action.Text = subAction.Name;
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(239, 239, 239));
                            view.Click += delegate { ActionClick(subAction, item); };
                        }
                        return view;
                    }
                }
            }
            else
            {
                // "Other Actions" children are the room-level tasks only, sorted by Name.
                var subActions = new List<InventoryItemAction>();

                foreach (var task in tasks)
                {
                    // Example: tasks with item id null, 0 or -1 are kept, and a task with item id
                    // 5 is skipped.
                    if (task.InventoryItemID >= 1 && task.InventoryItemID != null)
                    {
                        continue; //only room level tasks
                    }

                    // TaskDescription holds the task id for the click handler. GetChild stores the
                    // description there instead.
                    InventoryItemAction itemAction = new InventoryItemAction
                    {
                        InventoryItemID = Convert.ToInt32(task.InventoryItemID), 
                        Name = task.Title + "    " + (task.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) != "0" ? currencySymbol + task.Total.ToString("0.00") : currencySymbol + "0.00"), 
                        Details = "IsAdhoc", 
                        TaskDescription = task.Id.ToString()
                    };

                    subActions.Insert(
                        subActions.Count, itemAction);
                }
                //Sort Combined
                if (subActions != null)
                {
                    // List.OrderBy returns a new sorted list, so the earlier list is replaced
                    // rather than changed in place.
                    subActions = subActions.OrderBy(r => r.Name).ToList();
                }

                // With no room-level tasks, the only row is "+ ADD NEW", which opens the charge
                // screen without item or action ids.
                if (subActions.Count == 0)
                {
                    TextView otherAction = (TextView)view.FindViewById(Resource.Id.subItemName);
                    otherAction.Text = "+ ADD NEW";
                    otherAction.SetTextColor(Color.Rgb(61, 89, 14));
                    otherAction.SetPadding(25, 0, 0, 0);
                    view.SetBackgroundColor(Color.Rgb(242, 255, 217));
                    view.Click += AdhocActionClick;
                    return view;
                }
                else if (childPosition - subActions.Count() <= subActions.Count())
                {
                    if (childPosition >= subActions.Count())
                    {
                        TextView otherAction = (TextView)view.FindViewById(Resource.Id.subItemName);
                        otherAction.Text = "+ ADD NEW";
                        otherAction.SetTextColor(Color.Rgb(61, 89, 14));
                        otherAction.SetPadding(25, 0, 0, 0);
                        view.SetBackgroundColor(Color.Rgb(242, 255, 217));
                        // This passes the sentinel group's own InventoryItemActionId and
                        // InventoryItemID, whatever defaults they hold.
                        view.Click += delegate { AdhocActionClick(item.InventoryItemActionId, item.InventoryItemID); };
                        return view;
                    }
                    else
                    {
                        // Positions below the count index the sorted list. That list holds only
                        // tasks built from the room-level filter above.
                        var subAction = subActions[childPosition];
                        // Room-level rows look up the charge by action and review only, with no
                        // room or item.
                        var charge = chargeProvider.GetByActionIdAndReviewId(
                            subAction.InventoryItemActionId, reviewId);

                        if ((charge.Id != Guid.Empty) &&
                            subAction.Details != "IsAdhoc")
                        {
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            action.Text = subAction.Name + "   " + (charge.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) != "0" ? currencySymbol + charge.Total.ToString("0.00") : currencySymbol + "0.00");
                            action.SetTextColor(Color.Rgb(192, 0, 18));
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(239, 239, 239));
                            view.Click += delegate { ActionClick(subAction, item); };
                        }
                        else if (subAction.Details == "IsAdhoc")
                        {
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            action.Text = subAction.Name;
                            action.SetTextColor(Color.Rgb(61, 89, 14));
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(242, 255, 217));
                            // The task id comes back out of TaskDescription, where it was stored
                            // when the entry was built.
                            view.Click += delegate { AdhocActionClick(System.Guid.Parse(subAction.TaskDescription)); };
                        }
                        else
                        {
                            TextView action = (TextView)view.FindViewById(Resource.Id.subItemName);
                            action.Text = subAction.Name;
                            action.SetPadding(25, 0, 0, 0);
                            view.SetBackgroundColor(Color.Rgb(239, 239, 239));
                            view.Click += delegate { ActionClick(subAction, item); };
                        }

                        return view;
                    }
                }
            }

            // Returns the bare inflated layout when none of the branches above returned first.
            return view;
        }

        public override bool IsChildSelectable(int groupPosition,
            int childPosition)
        {
            // Every child reports itself as selectable, including outstanding rows that have no
            // Click handler.
            return true;
        }

        /// <summary>
        /// Rebuilds the same list as GetChildView and adds one for the trailing "+ ADD NEW" row.
        /// For example, 2 actions, 1 task and 0 outstanding tasks give 4 children. Both methods
        /// must add the same entries or the list shows wrong rows.
        /// </summary>
        public override int GetChildrenCount(int groupPosition)
        {
            // This method must rebuild the child list exactly as GetChildView does, so it repeats
            // the same filters and sources.
            var item = items[groupPosition];

            if (item.Name != "Other Actions")
            {
                var subActions = actionProvider.GetByInventoryItemId(item.InventoryItemID);

                //Add Tasks
                foreach (var task in tasks)
                {
                    // The same nullable comparison as GetChildView, so room-level tasks are never
                    // counted under a real item.
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        // Names here use "#.##", so 12.5 gives "£12.5" where GetChildView shows
                        // "£12.50". Only the count is returned, so the text does not change the
                        // result.
                        InventoryItemAction itemAction = new InventoryItemAction
                        {
                            InventoryItemID = Convert.ToInt32(task.InventoryItemID), 
                            Name = task.Title + "    " + currencySymbol + (task.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) == "0" ? "0.00" : task.Total.ToString("#.##")), 
                            Details = "IsAdhoc", 
                            TaskDescription = task.Id.ToString()
                        };

                        subActions.Insert(
                            subActions.Count, itemAction);
                    }
                }

                //Add outstanding Tasks
                foreach (var task in outStandingTasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        InventoryItemAction itemAction = new InventoryItemAction();
                        itemAction.InventoryItemID =
                            Convert.ToInt32(task.InventoryItemID);
                        // Unlike GetChildView, this name includes an amount. It does not matter,
                        // because each outstanding task still adds exactly one entry.
                        itemAction.Name = task.Title + "    " + currencySymbol + (task.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) == "0" ? "0.00" : task.Total.ToString("#.##"));
                        itemAction.Details = "outStandingTask";
                        itemAction.TaskDescription = task.Id.ToString();

                        subActions.Insert(
                            subActions.Count, itemAction);
                    }
                }

                //Sort Combined
                if (subActions != null)
                {
                    // Sorting does not change the count returned below.
                    subActions = SortCombinedActions(subActions);
                }

                // The extra row is "+ ADD NEW".
                return subActions.Count() + 1;
            }
            else
            {
                // Room-level filter shared with GetChild and GetChildView. All three must keep the
                // same rule, or a row count and its drawn rows disagree.
                var subActions = new List<InventoryItemAction>();

                //Add Tasks
                foreach (var task in tasks)
                {
                    // Same test as GetChild and GetChildView: the task is skipped only when its
                    // item id is present and at least 1.
                    if (task.InventoryItemID >= 1 && task.InventoryItemID != null)
                    {
                        continue; //only room level tasks
                    }

                    InventoryItemAction itemAction = new InventoryItemAction();
                    itemAction.InventoryItemID =
                        Convert.ToInt32(task.InventoryItemID);
                    itemAction.Name = task.Title + "    " + currencySymbol + (task.Total.ToString(System.Globalization.CultureInfo.InvariantCulture) == "0" ? "0.00" : task.Total.ToString("#.##"));
                    itemAction.Details = "IsAdhoc";
                    itemAction.TaskDescription = task.Id.ToString();

                    subActions.Insert(
                        subActions.Count, itemAction);
                }

                //Sort Combined
                if (subActions != null)
                {
                    subActions = subActions.OrderBy(r => r.Name).ToList();
                }

                // The same plus-one rule applies to the "Other Actions" group.
                return subActions.Count() + 1;
            }
        }

        /// <summary>
        /// Reloads tasks and actions before the base notify, so child rows are rebuilt from fresh
        /// data. Items, outstanding tasks and photos are not reloaded here.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            // Reloads with the current static ids. If a newer adapter has replaced them, this
            // instance reloads that adapter's room.
            tasks = taskProvider.GetAdhocByReviewAndRoomId(
                reviewId, RoomType.Residential, residentialRoomId);

            actions = actionProvider.GetByResidentialRoomId(
                residentialRoomId);

            // The base call comes last, so the list view asks for counts and rows only after the
            // fresh tasks are in place.
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Wraps the item because the base adapter must return a Java object.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return new ObjectRef<InventoryItem>(items[groupPosition]);
        }

        //Private Methods
        private static void AddItemNoteClick(InventoryItem item)
        {
            // This first adapter is used only to check GroupCount. The list view below gets a new
            // adapter.
            conditionNoteListAdapter = new InspectionReviewConditionNoteExpandableListAdapter(
                globalContext, residentialRoomId, RoomType.Residential,
                item.InventoryItemID, reviewId);

            // When there are no notes yet, the list dialog is skipped and the add dialog opens
            // straight away.
            if (conditionNoteListAdapter.GroupCount == 0)
            {
                AddTextViewClick(item);
            }
            else
            {
                // A new dialog is built on each tap, and the static field then points at it, so
                // CloseTextViewClick and SaveTextViewClick dismiss this one.
                conditionNoteDialog = new Dialog(globalContext);
                // RequestFeature has to come before SetContentView for the window to accept it,
                // which this order keeps.
                conditionNoteDialog.Window.RequestFeature(WindowFeatures.NoTitle);
                // LayoutNoLimits lets the dialog window extend past the screen decorations. The
                // transparent background below leaves only the layout's own drawing visible.
                conditionNoteDialog.Window.SetFlags(
                    WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
                conditionNoteDialog.SetContentView(Resource.Layout.InspectionReviewConditionNote);
                conditionNoteDialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(
                    Color.Transparent));

                conditionNoteListView = (ExpandableListView)conditionNoteDialog.
                    FindViewById(Resource.Id.inspectionReviewConditionNoteExpandableLitView);
                conditionNoteListAdapter = new InspectionReviewConditionNoteExpandableListAdapter(
                    globalContext, residentialRoomId, RoomType.Residential, item.InventoryItemID, reviewId);
                // This adapter lists the notes for the tapped item in this room and review.
                conditionNoteListView.SetAdapter(conditionNoteListAdapter);

                closeTextView = (TextView)conditionNoteDialog.FindViewById(Resource.Id.conditionNoteCloseTextView);
                // Handlers are attached to views of a newly created dialog, so they do not
                // accumulate.
                closeTextView.Click += CloseTextViewClick;

                addTextView = (TextView)conditionNoteDialog.FindViewById(Resource.Id.conditionNoteAddTextView);

                // The note is added to the item captured here, whichever group the list is showing
                // when Add is tapped.
                addTextView.Click += delegate { AddTextViewClick(item); };

                // The dialog opens without waiting. Saving or closing dismisses it through the
                // static field.
                conditionNoteDialog.Show();
            }
        }

        /// <summary>
        /// Takes a photo for one of the three slots, given by displayOrder (1 to 3). It returns
        /// quietly when there is no camera, when permission is refused, or when the user cancels.
        /// </summary>
        private static async System.Threading.Tasks.Task AddImage_ClickAsync(InventoryItem item, View view, int displayOrder)
        {
            // The file name depends on item, review and room only, so all three slots use the same
            // name.
            string photoName = $"P_{item.InventoryItemID}_{review.Id}_{residentialRoomId}.jpg";

            try
            {
                // CrossMedia reports both whether a camera exists and whether capture is
                // supported. If either is missing, the method ends without a message.
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                // Asks for camera permission only when it is not already granted. The photo is
                // taken only when the final status is Granted.
                var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                // CheckStatusAsync returns without a prompt. A prompt appears only through
                // RequestAsync, and only when the current status is not Granted.
                if (cameraStatus != PermissionStatus.Granted)
                {
                    cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                }

                if (cameraStatus == PermissionStatus.Granted)
                {
                    // The plugin stores the capture under the InventoryPhoto directory with
                    // photoName. PhotoSize.Medium asks it to resize the image.
                    var file = await CrossMedia.Current.TakePhotoAsync(
                        new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Medium,
                            Directory = "InventoryPhoto",
                            Name = photoName
                        });

                    // A null file means the capture was cancelled. Nothing is saved in that case.
                    if (file == null)
                    {
                        return;
                    }

                    // Caption joins item name and slot, so an item "Desk" in slot 2 gets "Desk 2".
                    // Image feeds the long-click preview and Thumbnail feeds the slot icon in
                    // Bind, and both are WebP encodings of the saved file.
                    var photo = new Photo()
                    {
                        InventoryItemId = item.InventoryItemID,
                        ResidentialRoomId = residentialRoomId,
                        ReviewId = reviewId,
                        FileName = photoName,
                        Caption = item.Name + " " + displayOrder.ToString(),
                        Timestamp = DateTime.Now,
                        DisplayOrder = displayOrder,
                        Image = BitmapHelpers.ImageToByteArray(file.Path, Bitmap.CompressFormat.Webp, 20),
                        Thumbnail = BitmapHelpers.ImageToByteArray(file.Path, Bitmap.CompressFormat.Webp, 10, 40, 40)
                    };

                    // Saves before disposing the media file, because the byte arrays are read from
                    // file.Path above.
                    SavePhoto(photo, displayOrder);

                    // Disposed only after SavePhoto, because both byte arrays above were read from
                    // this file's path.
                    file.Dispose();

                    //now notify the data set has changed so photo now shows fully
                    adapter.NotifyDataSetInvalidated();

                    adapter.NotifyDataSetChanged();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Shows the stored photo for this item and slot in a full-screen dialog. First throws when
        /// the slot has no photo, and the empty catch turns that into doing nothing.
        /// </summary>
        private static void AddPicture_LongClick(InventoryItem item, View view, int displayOrder)
        {
            try
            {
                // Searches only the cached list, so a photo saved without a later
                // UpdatePhotosCollection call would not be found.
                var photo = photos.First(t => t.InventoryItemId == item.InventoryItemID && t.DisplayOrder == displayOrder);

                if (photo != null)
                {

                    // A new preview dialog is built on each long click and stored for
                    // CloseImagePreviewClick to dismiss.
                    imagePreviewDialog = new Dialog(globalContext);
                    imagePreviewDialog.Window.RequestFeature(WindowFeatures.NoTitle);
                    imagePreviewDialog.Window.SetFlags(
                        WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
                    imagePreviewDialog.SetContentView(Resource.Layout.InspectionReviewImagePreview);
                    imagePreviewDialog.Window.SetBackgroundDrawable(
                        new Android.Graphics.Drawables.ColorDrawable(Color.Transparent));

                    // From here on, closeTextView refers to the preview's close label rather than
                    // any notes-list label.
                    closeTextView =
                        (TextView)imagePreviewDialog.FindViewById(Resource.Id.imagePreviewCloseTextView);
                    // Centres the close label's text. The preview image view is found next.
                    closeTextView.Gravity = GravityFlags.Center;
                    closeTextView.Click += CloseImagePreviewClick;

                    previewImage =
                        (ImageView)imagePreviewDialog.FindViewById(Resource.Id.imagePreviewImageView);

                    // DecodeByteArray returns null for undecodable bytes. The dialog still opens
                    // in that case, with an empty image and no tap-to-close on it.
                    var previewBitmap = BitmapFactory.DecodeByteArray(
                        photo.Image, 0, photo.Image.Length);

                    if (previewBitmap != null)
                    {
                        previewImage.SetImageBitmap(previewBitmap);
                        // Tapping the image also closes the dialog, the same as the close label.
                        previewImage.Click += CloseImagePreviewClick;
                    }

                    // The dialog opens even when no bitmap could be decoded.
                    imagePreviewDialog.Show();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Upserts the photo for an item slot. The match is on item, display order and room, not on
        /// review, and an update reuses the existing Id. The cached photo list is refreshed
        /// afterwards.
        /// </summary>
        private static void SavePhoto(Photo photo, int order)
        {
            IPhotoProvider photoProvider = new PhotoProvider(new InventoryPhotoConnector());

            // Example: a second capture for item 12 in slot 2 finds the first photo by item, order
            // 2 and room, and replaces it. The cache only holds this review's photos, so the match
            // stays within the current review.
            var existingPhoto = photos.FirstOrDefault(
                t => t.InventoryItemId == photo.InventoryItemId &&
                t.DisplayOrder == order &&
                t.ResidentialRoomId == photo.ResidentialRoomId);

            if (existingPhoto == null)
            {
                photoProvider.InsertInventoryImage(photo);
            }
            else
            {
                // Reusing the Id makes the update target the stored row. Caption, timestamp and
                // both images are taken from the new capture.
                photo.Id = existingPhoto.Id;
                photoProvider.UpdateInventoryImage(photo);
            }

            // Reloaded so that Bind and the long-click preview see the saved image.
            UpdatePhotosCollection();
        }

        //Click Methods
        private static void CloseTextViewClick(object sender, EventArgs e)
        {
            // Dismisses the notes-list dialog held in the static field, which is the one opened
            // most recently.
            conditionNoteDialog.Dismiss();
        }

        private static void CloseImagePreviewClick(object sender, EventArgs e)
        {
            // Dismisses the preview dialog held in the static field, which is the one opened most
            // recently.
            imagePreviewDialog.Dismiss();
        }

        /// <summary>
        /// Opens the add-note dialog. The publish box starts from "ConditionNotePublishDefault",
        /// and Convert.ToBoolean gives false for a null setting and throws for text other than
        /// true/false.
        /// </summary>
        private static void AddTextViewClick(InventoryItem item)
        {
            // A separate provider for the publish default, because this static method cannot use
            // the adapter's configurationProvider field.
            ConfigurationProvider configProvider = new ConfigurationProvider();

            // A new add dialog is built on each call, and the static field is pointed at it for
            // Save and Cancel to dismiss.
            addConditionNoteDialog = new Dialog(globalContext);
            addConditionNoteDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            addConditionNoteDialog.Window.SetFlags(
                WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
            addConditionNoteDialog.SetContentView(Resource.Layout.InspectionReviewConditionNoteAdd);
            addConditionNoteDialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(
                Color.Transparent));

            if (inspectionTypeId == (int)Inspection.InspectionTypes.PreArrival)
            {
                // Looks up the same view that publishedCheckBox holds a few steps later.
                Android.Widget.CheckBox check = (Android.Widget.CheckBox)addConditionNoteDialog.FindViewById(Resource.Id.conditionNoteAddPublish);
                // Invisible keeps the checkbox's space in the layout. Its Checked value is still
                // passed when saving.
                check.Visibility = ViewStates.Invisible;
            }

            conditionNoteEditText = (EditText)addConditionNoteDialog.
                FindViewById(Resource.Id.inspectionReviewConditionNoteAddEditText);
            publishedCheckBox = (CheckBox)addConditionNoteDialog.
                FindViewById(Resource.Id.conditionNoteAddPublish);
            publishedCheckBox.Checked = Convert.ToBoolean(configProvider.GetConfiguration("ConditionNotePublishDefault"));
            // Save and Cancel are found on the new dialog, so their handlers are attached once per
            // dialog.
            saveTextView = (TextView)addConditionNoteDialog.FindViewById(Resource.Id.inspectionReviewConditionNoteSaveTextView);
            cancelTextView = (TextView)addConditionNoteDialog.FindViewById(Resource.Id.inspectionReviewConditionNoteCancelTextView);

            // Reads the text and checkbox when Save is tapped, not when the handler is attached.
            saveTextView.Click += delegate { SaveTextViewClick(item, conditionNoteEditText.Text, publishedCheckBox.Checked); };
            // Cancel closes only the add dialog and leaves any notes list underneath open.
            cancelTextView.Click += CancelTextViewClick;

            addConditionNoteDialog.Show();
        }

        /// <summary>
        /// Inserts a note for this item, room and review. It then closes the add dialog and any
        /// notes list dialog, so the list is not left showing stale notes.
        /// </summary>
        private static void SaveTextViewClick(InventoryItem item, string note, bool published)
        {
            // The user id comes from the "UserId" preference. Convert.ToInt32(null) gives 0 when
            // the preference is missing.
            int userId = Convert.ToInt32(PreferenceManager.GetDefaultSharedPreferences(globalContext).GetString("UserId", null));

            // A provider and connector are created for this one insert.
            InventoryItemConditionNoteProvider conditionNoteProvider = new InventoryItemConditionNoteProvider(new InventoryItemConditionNoteConnector());
            InventoryItemConditionNote conditionNote = new InventoryItemConditionNote();
            conditionNote.InventoryItemId = item.InventoryItemID;
            conditionNote.ResidentialRoomId = residentialRoomId;
            conditionNote.Note = note;
            conditionNote.Published = published;
            // Stamps the preference-based user id. The room and review come from the static fields
            // set by the latest adapter.
            conditionNote.CreationUser = userId;
            conditionNote.ReviewId = reviewId;
            conditionNoteProvider.InsertConditionNote(conditionNote);

            // The add dialog is closed first, then the list dialog, so both disappear after a save
            // even when the list was open underneath.
            addConditionNoteDialog.Dismiss();
            // Null only when no notes list has been opened since the class loaded. Dismiss on a
            // dialog that is already closed has no effect.
            if (conditionNoteDialog != null)
            {
                conditionNoteDialog.Dismiss();
            }
        }

        private static void CancelTextViewClick(object sender, EventArgs e)
        {
            // Closes the add dialog without saving anything.
            addConditionNoteDialog.Dismiss();
        }

        /// <summary>
        /// The five condition handlers follow one pattern. Existing history for the item in this
        /// review is always deleted first. When the chosen condition equals the item's recorded
        /// ConditionID, nothing more is stored, which reverts the change. Otherwise one history row
        /// records the change from the recorded condition to the chosen one.
        /// </summary>
        private static void UnspecifiedConditionClick(InventoryItem item, View view)
        {
            // A provider is created per click. History is written straight to storage, and the
            // labels below are restyled by hand rather than by a list redraw.
            ConditionProvider conditionProvider = new ConditionProvider();

            // Views are looked up on the group row that Bind passed in, so only that row's labels
            // change.
            TextView itemName = (TextView)view.FindViewById(Resource.Id.inventoryItemName);
            TextView unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemUnspecifiedCondition);
            TextView newCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemNewCondition);
            TextView goodCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemGoodCondition);
            TextView poorCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemPoorCondition);
            TextView replaceCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemReplaceCondition);

            // Every label is reset to grey and plain text first, so only the labels set below end
            // up underlined.
            itemName.SetTextColor(Color.Black);

            unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
            unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));

            newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
            newCondition.SetTextColor(Color.Rgb(145, 145, 145));

            goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
            goodCondition.SetTextColor(Color.Rgb(145, 145, 145));

            poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
            poorCondition.SetTextColor(Color.Rgb(145, 145, 145));

            replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
            replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

            // Choosing the recorded condition shows it underlined in dark grey and the item name
            // in black.
            if (item.ConditionID == (int)ConditionId.Unspecified)
            {
                itemName.SetTextColor(Color.Black);

                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                UnderlineSpan underline = new UnderlineSpan();
                text.SetSpan(underline, 0, text.Length(), 0);
                unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));
                unspecifiedCondition.TextFormatted = text;

                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
            }
            else
            {
                // Deleting first means a second tap replaces the earlier change instead of adding
                // another history row next to it.
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
                // The arguments are the recorded condition, then the chosen one. For example,
                // recorded Good and tapped Unspecified stores Good to Unspecified.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID, item.ConditionID, (int)ConditionId.Unspecified);

                // A changed condition shows the new choice and the item name in red. The original
                // condition stays underlined in grey so both are visible.
                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underline, 0, text.Length(), 0);
                unspecifiedCondition.SetTextColor(Color.Rgb(191, 0, 15));
                unspecifiedCondition.TextFormatted = text;

                // Only the four other conditions have cases. A recorded value that matches none of
                // them, such as -1 or 0, leaves the other labels plain.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }
        }

        /// <summary>
        /// Same delete-then-record pattern for New. Example: an item recorded as Poor and tapped
        /// New stores one row from Poor to New, draws New and the name in red, and underlines Poor
        /// in grey.
        /// </summary>
        private static void NewConditionClick(InventoryItem item, View view)
        {
            ConditionProvider conditionProvider = new ConditionProvider();

            TextView itemName = (TextView)view.FindViewById(Resource.Id.inventoryItemName);
            TextView unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemUnspecifiedCondition);
            TextView newCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemNewCondition);
            TextView goodCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemGoodCondition);
            TextView poorCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemPoorCondition);
            TextView replaceCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemReplaceCondition);

            itemName.SetTextColor(Color.Black);

            unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
            unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));

            newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
            newCondition.SetTextColor(Color.Rgb(145, 145, 145));

            goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
            goodCondition.SetTextColor(Color.Rgb(145, 145, 145));

            poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
            poorCondition.SetTextColor(Color.Rgb(145, 145, 145));

            replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
            replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

            // Tapping New on an item recorded as New only deletes history, which undoes an earlier
            // change such as New to Good.
            if (item.ConditionID == (int)ConditionId.New)
            {
                itemName.SetTextColor(Color.Black);

                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                UnderlineSpan underline = new UnderlineSpan();
                text.SetSpan(underline, 0, text.Length(), 0);
                newCondition.SetTextColor(Color.Rgb(63, 63, 63));
                newCondition.TextFormatted = text;

                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
            }
            else
            {
                // item.ConditionID is never updated here, so every tap compares against the
                // recorded condition. Tapping New and then Good stores only the change to Good.
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID, item.ConditionID, (int)ConditionId.New);

                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underline, 0, text.Length(), 0);
                newCondition.SetTextColor(Color.Rgb(191, 0, 15));
                newCondition.TextFormatted = text;

                // Underlines the recorded label in grey beside the red choice. For example,
                // recorded Replace underlines Replace.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern for Good. Example: an item recorded as Replace and tapped Good stores
        /// Replace to Good, draws Good and the name in red, and underlines Replace in grey.
        /// </summary>
        private static void GoodConditionClick(InventoryItem item, View view)
        {
            ConditionProvider conditionProvider = new ConditionProvider();

            TextView itemName = (TextView)view.FindViewById(Resource.Id.inventoryItemName);
            TextView unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemUnspecifiedCondition);
            TextView newCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemNewCondition);
            TextView goodCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemGoodCondition);
            TextView poorCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemPoorCondition);
            TextView replaceCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemReplaceCondition);

            itemName.SetTextColor(Color.Black);

            unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
            unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));

            newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
            newCondition.SetTextColor(Color.Rgb(145, 145, 145));

            goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
            goodCondition.SetTextColor(Color.Rgb(145, 145, 145));

            poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
            poorCondition.SetTextColor(Color.Rgb(145, 145, 145));

            replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
            replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

            // The reset above has already cleared every underline, so a red choice from an earlier
            // tap disappears when the recorded condition is tapped.
            if (item.ConditionID == (int)ConditionId.Good)
            {
                itemName.SetTextColor(Color.Black);

                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                UnderlineSpan underline = new UnderlineSpan();
                text.SetSpan(underline, 0, text.Length(), 0);
                goodCondition.SetTextColor(Color.Rgb(63, 63, 63));
                goodCondition.TextFormatted = text;

                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
            }
            else
            {
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
                // One history row is written for each tap that moves away from the recorded
                // condition.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID, item.ConditionID, (int)ConditionId.Good);

                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underline, 0, text.Length(), 0);
                goodCondition.SetTextColor(Color.Rgb(191, 0, 15));
                goodCondition.TextFormatted = text;

                // Finds the recorded condition's label and underlines it in grey, leaving the
                // other three plain.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern for Poor. Example: an item recorded as New and tapped Poor stores New to
        /// Poor, draws Poor and the name in red, and underlines New in grey.
        /// </summary>
        private static void PoorConditionClick(InventoryItem item, View view)
        {
            ConditionProvider conditionProvider = new ConditionProvider();

            TextView itemName = (TextView)view.FindViewById(Resource.Id.inventoryItemName);
            TextView unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemUnspecifiedCondition);
            TextView newCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemNewCondition);
            TextView goodCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemGoodCondition);
            TextView poorCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemPoorCondition);
            TextView replaceCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemReplaceCondition);

            itemName.SetTextColor(Color.Black);

            unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
            unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));

            newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
            newCondition.SetTextColor(Color.Rgb(145, 145, 145));

            goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
            goodCondition.SetTextColor(Color.Rgb(145, 145, 145));

            poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
            poorCondition.SetTextColor(Color.Rgb(145, 145, 145));

            replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
            replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

            // Choosing the recorded condition stores nothing, so Bind later finds no change and
            // draws the plain recorded state.
            if (item.ConditionID == (int)ConditionId.Poor)
            {
                itemName.SetTextColor(Color.Black);

                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                UnderlineSpan underline = new UnderlineSpan();
                text.SetSpan(underline, 0, text.Length(), 0);
                poorCondition.SetTextColor(Color.Rgb(63, 63, 63));
                poorCondition.TextFormatted = text;

                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
            }
            else
            {
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
                // The arguments are the recorded condition, then Poor, so Bind can later tell a
                // change apart from the recorded value.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID, item.ConditionID, (int)ConditionId.Poor);

                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underline, 0, text.Length(), 0);
                poorCondition.SetTextColor(Color.Rgb(191, 0, 15));
                poorCondition.TextFormatted = text;

                // Underlines the recorded condition's label in grey, leaving the other three
                // plain.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern for Replace. Example: an item recorded as Good and tapped Replace stores
        /// Good to Replace, draws Replace and the name in red, and underlines Good in grey.
        /// </summary>
        private static void ReplaceConditionClick(InventoryItem item, View view)
        {
            ConditionProvider conditionProvider = new ConditionProvider();

            TextView itemName = (TextView)view.FindViewById(Resource.Id.inventoryItemName);
            TextView unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemUnspecifiedCondition);
            TextView newCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemNewCondition);
            TextView goodCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemGoodCondition);
            TextView poorCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemPoorCondition);
            TextView replaceCondition = (TextView)view.FindViewById(Resource.Id.inventoryItemReplaceCondition);

            itemName.SetTextColor(Color.Black);

            unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
            unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));

            newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
            newCondition.SetTextColor(Color.Rgb(145, 145, 145));

            goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
            goodCondition.SetTextColor(Color.Rgb(145, 145, 145));

            poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
            poorCondition.SetTextColor(Color.Rgb(145, 145, 145));

            replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
            replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

            // Tapping Replace on an item recorded as Replace clears any stored change and draws
            // the recorded state in dark grey.
            if (item.ConditionID == (int)ConditionId.Replace)
            {
                itemName.SetTextColor(Color.Black);

                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                UnderlineSpan underline = new UnderlineSpan();
                text.SetSpan(underline, 0, text.Length(), 0);
                replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));
                replaceCondition.TextFormatted = text;

                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
            }
            else
            {
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);
                // The arguments are the recorded condition, then Replace. The delete above runs
                // first in both branches.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID, item.ConditionID, (int)ConditionId.Replace);

                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underline, 0, text.Length(), 0);
                replaceCondition.SetTextColor(Color.Rgb(191, 0, 15));
                replaceCondition.TextFormatted = text;

                // Underlines the recorded condition's label in grey beside the red Replace.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                }
            }
        }

        /// <summary>
        /// Opens NewAction for a provider action. The extra keys here must match what that activity
        /// reads.
        /// </summary>
        private static void ActionClick(InventoryItemAction action, InventoryItem item)
        {
            // Extras: reviewId is sent as a string, while room, action, item and inspection type
            // are sent as ints, alongside the room type and student name.
            var intent = new Intent();
            intent.PutExtra("reviewId", Convert.ToString(reviewId));
            intent.PutExtra("residentialRoomId", residentialRoomId);
            intent.PutExtra("roomType", "Residential");
            intent.PutExtra("inventoryItemActionId", action.InventoryItemActionId);
            intent.PutExtra("inventoryItemId", item.InventoryItemID);
            intent.PutExtra("studentName", studentName);
            intent.PutExtra("inspectionTypeId", inspectionTypeId);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetClass(globalContext, typeof(NewAction));
            globalContext.StartActivity(intent);
            // OverridePendingTransition has to follow StartActivity to apply to that transition.
            // Here it is posted to the UI thread of the same activity.
            globalContext.RunOnUiThread(() => { globalContext.OverridePendingTransition(Resource.Animation.animationEnterLeft, Resource.Animation.animationLeaveRight); });
        }

        /// <summary>
        /// Event-handler overload used for the room-level "+ ADD NEW" row. It opens AdhocCharge
        /// with no item, action or task.
        /// </summary>
        private static void AdhocActionClick(object sender, EventArgs e)
        {
            // Carries only review, room, room type and inspection type, with no item, action or
            // task extras.
            var intent = new Intent();
            intent.PutExtra("reviewId", Convert.ToString(reviewId));
            intent.PutExtra("residentialRoomId", residentialRoomId);
            intent.PutExtra("roomType", "Residential");
            intent.PutExtra("inspectionTypeId", inspectionTypeId);
            intent.AddFlags(ActivityFlags.NewTask);
            // AdhocCharge is started from the latest adapter's activity, using the same slide
            // transition as the other launches.
            intent.SetClass(globalContext, typeof(AdhocCharge));
            globalContext.StartActivity(intent);
            globalContext.RunOnUiThread(() => { globalContext.OverridePendingTransition(Resource.Animation.animationEnterLeft, Resource.Animation.animationLeaveRight); });
        }

        /// <summary>
        /// Opens AdhocCharge to create a charge against a specific item.
        /// </summary>
        private static void AdhocActionClick(int inventoryItemActionId, int inventoryItemId)
        {
            var intent = new Intent();
            intent.PutExtra("reviewId", Convert.ToString(reviewId));
            intent.PutExtra("residentialRoomId", residentialRoomId);
            // The sentinel's "+ ADD NEW" row and item rows both pass whatever ids their group
            // object holds.
            intent.PutExtra("inventoryItemActionId", inventoryItemActionId);
            intent.PutExtra("inventoryItemId", inventoryItemId);
            intent.PutExtra("roomType", "Residential");
            intent.PutExtra("inspectionTypeId", inspectionTypeId);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetClass(globalContext, typeof(AdhocCharge));
            globalContext.StartActivity(intent);
            globalContext.RunOnUiThread(() => { globalContext.OverridePendingTransition(Resource.Animation.animationEnterLeft, Resource.Animation.animationLeaveRight); });
        }

        /// <summary>
        /// Opens AdhocCharge for an existing one-off task. The id is sent as a string.
        /// </summary>
        private static void AdhocActionClick(System.Guid taskId)
        {
            var intent = new Intent();
            intent.PutExtra("reviewId", Convert.ToString(reviewId));
            intent.PutExtra("residentialRoomId", residentialRoomId);
            intent.PutExtra("roomType", "Residential");
            // Only this overload sends taskId, and it sends no item or action extras.
            intent.PutExtra("taskId", Convert.ToString(taskId));
            intent.PutExtra("inspectionTypeId", inspectionTypeId);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetClass(globalContext, typeof(AdhocCharge));
            globalContext.StartActivity(intent);
            globalContext.RunOnUiThread(() => { globalContext.OverridePendingTransition(Resource.Animation.animationEnterLeft, Resource.Animation.animationLeaveRight); });
        }


        //ViewHolder Class
        private class ViewHolder : Java.Lang.Object
        {
            private TextView itemName;
            private ImageView addItemNote;
            private TextView unspecifiedCondition;
            private TextView newCondition;
            private TextView goodCondition;
            private TextView poorCondition;
            private TextView replaceCondition;
            /// <summary>
            /// The three photo slots stand for display orders 1, 2 and 3 in Bind,
            /// AddImage_ClickAsync and the long-click preview.
            /// </summary>
            private ImageView addPicture1;
            private ImageView addPicture2;
            private ImageView addPicture3;

            /// <summary>
            /// A description source separate from the static one, built in Initialize from this
            /// holder's provider.
            /// </summary>
            private InspectionConditionDescriptions conditionDescriptions;

            /// <summary>
            /// Used for the label text and for reading the stored condition change in Bind.
            /// </summary>
            readonly ConditionProvider conditionProvider = new ConditionProvider();

            /// <summary>
            /// Looks up the row's child views once, so Bind and the ConditionSet methods can use
            /// the fields instead of searching the row again.
            /// </summary>
            public void Initialize(View view)
            {
                itemName = (TextView)view.FindViewById(Resource.Id.inventoryItemName);
                addItemNote = (ImageView)view.FindViewById(Resource.Id.inventoryItemAddText);
                unspecifiedCondition =
                    (TextView)view.FindViewById(Resource.Id.inventoryItemUnspecifiedCondition);
                newCondition =
                    (TextView)view.FindViewById(Resource.Id.inventoryItemNewCondition);
                goodCondition =
                    (TextView)view.FindViewById(Resource.Id.inventoryItemGoodCondition);
                poorCondition =
                    (TextView)view.FindViewById(Resource.Id.inventoryItemPoorCondition);
                replaceCondition =
                    (TextView)view.FindViewById(Resource.Id.inventoryItemReplaceCondition);
                conditionDescriptions =
                    new InspectionConditionDescriptions(conditionProvider);

                addPicture1 = (ImageView)view.FindViewById(Resource.Id.addPicture1);
                addPicture2 = (ImageView)view.FindViewById(Resource.Id.addPicture2);
                addPicture3 = (ImageView)view.FindViewById(Resource.Id.addPicture3);  
            }

            /// <summary>
            /// Attaches new click handlers on every call. This relies on GetGroupView inflating a
            /// fresh view each time.
            /// </summary>
            public void Bind(int groupPosition, View view)
            {
                // Reads the static items list when Bind runs, so the holder draws whatever group
                // sits at this position in the latest list.
                var item = items[groupPosition];

                // Everything starts hidden. Only real items with ConditionID above -1 get notes
                // and photos, and the "Other Actions" row shows just its name.
                addItemNote.Visibility = ViewStates.Invisible;

                // The name is set for every group, including the sentinel, before any branch is
                // taken.
                itemName.Text = item.Name;

                addPicture1.Visibility = ViewStates.Invisible;
                addPicture2.Visibility = ViewStates.Invisible;
                addPicture3.Visibility = ViewStates.Invisible;

                if (item.Name != "Other Actions")
                {
                    if (item.ConditionID > -1)
                    {
                        addItemNote.Visibility = ViewStates.Visible;

                        addPicture1.Visibility = ViewStates.Visible;
                        addPicture2.Visibility = ViewStates.Visible;
                        addPicture3.Visibility = ViewStates.Visible;

                        // A new provider and connector are created for each bound row, and the
                        // note check below runs on every bind.
                        var notes = new InventoryItemConditionNoteProvider(new InventoryItemConditionNoteConnector());

                        // plus_icon2 marks an item that already has a note in this review.
                        if (notes.GetByRoomRoomTypeAndInventoryItemId(residentialRoomId, RoomType.Residential, item.InventoryItemID).Exists(cn => cn.ReviewId == review.Id))
                        {
                            addItemNote.SetImageResource(Resource.Drawable.plus_icon2);
                        }
                        else
                        {
                            addItemNote.SetImageResource(Resource.Drawable.plus_icon1);
                        }

                        // Icons are reset to the camera before thumbnails are applied, so a slot
                        // with no cached photo shows the camera.
                        addPicture1.SetImageResource(Resource.Drawable.camera);
                        addPicture2.SetImageResource(Resource.Drawable.camera);
                        addPicture3.SetImageResource(Resource.Drawable.camera);

                        // Slots with no photo keep the camera icon. Display orders other than 1, 2
                        // or 3 are ignored.
                        foreach (var photo in photos.Where
                            (t => t.InventoryItemId == item.InventoryItemID).ToList())
                        {
                            // DecodeByteArray returns null for bytes it cannot read, and setting a
                            // null bitmap leaves that slot empty rather than showing the camera.
                            // If two photos share a slot, the later one in the list wins.
                            var previewBitmap = BitmapFactory.DecodeByteArray(
                                photo.Thumbnail, 0, photo.Thumbnail.Length);

                            switch (photo.DisplayOrder)
                            {
                                case 1:
                                    addPicture1.SetImageBitmap(previewBitmap);
                                    break;
                                case 2:
                                    addPicture2.SetImageBitmap(previewBitmap);
                                    break;
                                case 3:
                                    addPicture3.SetImageBitmap(previewBitmap);
                                    break;
                            }
                        }

                        itemName.SetTextColor(Color.Black);

                        unspecifiedCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified), TextView.BufferType.Normal);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));

                        newCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.New), TextView.BufferType.Normal);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));

                        goodCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Good), TextView.BufferType.Normal);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));

                        poorCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Poor), TextView.BufferType.Normal);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));

                        replaceCondition.SetText(conditionDescriptions.GetConditionDescription(ConditionId.Replace), TextView.BufferType.Normal);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));

                        // A value of 0 means no change has been stored for this review. Values 1
                        // to 5 are handled in the order Unspecified, New, Good, Poor, Replace.
                        var updatedCondition = conditionProvider.GetInventoryItemUpdatedCondition(RoomType.Residential, residentialRoomId, review.Id, item.InventoryItemID);

                        // The change is shown in red only when the stored condition differs from
                        // the item's recorded one. Otherwise the recorded condition is underlined
                        // in dark grey.
                        if (updatedCondition != (int)ConditionId.Unknown &&
                            item.ConditionID != updatedCondition)
                        {
                            // Example: recorded Good with a stored change to Poor gives a red
                            // name, Poor underlined in red and Good underlined in grey.
                            itemName.SetTextColor(Color.Rgb(191, 0, 15));

                            // A stored value outside the five conditions matches no branch, which
                            // leaves only the red name.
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
                        else if (item.ConditionID == (int)ConditionId.Unspecified)
                        {
                            // With no stored change, or a stored value equal to the recorded one,
                            // only the recorded condition is underlined, in dark grey.
                            unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));

                            SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                            UnderlineSpan underline = new UnderlineSpan();
                            text.SetSpan(underline, 0, text.Length(), 0);
                            unspecifiedCondition.TextFormatted = text;
                        }
                        else if (item.ConditionID == (int)ConditionId.New)
                        {
                            newCondition.SetTextColor(Color.Rgb(63, 63, 63));

                            SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                            UnderlineSpan underline = new UnderlineSpan();
                            text.SetSpan(underline, 0, text.Length(), 0);
                            newCondition.TextFormatted = text;
                        }
                        else if (item.ConditionID == (int)ConditionId.Good)
                        {
                            goodCondition.SetTextColor(Color.Rgb(63, 63, 63));

                            SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                            UnderlineSpan underline = new UnderlineSpan();
                            text.SetSpan(underline, 0, text.Length(), 0);
                            goodCondition.TextFormatted = text;
                        }
                        else if (item.ConditionID == (int)ConditionId.Poor)
                        {
                            poorCondition.SetTextColor(Color.Rgb(63, 63, 63));

                            SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                            UnderlineSpan underline = new UnderlineSpan();
                            text.SetSpan(underline, 0, text.Length(), 0);
                            poorCondition.TextFormatted = text;
                        }
                        else if (item.ConditionID == (int)ConditionId.Replace)
                        {
                            replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));

                            SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                            UnderlineSpan underline = new UnderlineSpan();
                            text.SetSpan(underline, 0, text.Length(), 0);
                            replaceCondition.TextFormatted = text;
                        }
                    }


                    // An item with a task in this review always has its name in red, overriding
                    // the colours set above.
                    if (new TaskProvider().HasReviewResidentialRoomInventoryItemTask(review.Id, residentialRoomId, item.InventoryItemID))
                    {
                        itemName.SetTextColor(Color.Rgb(191, 0, 15));
                    }


                    // Handlers are attached for every real item, even when ConditionID is -1 and
                    // the note and photo icons stay hidden. The sentinel gets none.
                    addItemNote.Click += delegate { AddItemNoteClick(item); };
                    // Each condition handler receives the whole row so it can restyle all five
                    // labels and the item name.
                    unspecifiedCondition.Click += delegate { UnspecifiedConditionClick(item, view); };
                    newCondition.Click += delegate { NewConditionClick(item, view); };
                    goodCondition.Click += delegate { GoodConditionClick(item, view); };
                    poorCondition.Click += delegate { PoorConditionClick(item, view); };
                    replaceCondition.Click += delegate { ReplaceConditionClick(item, view); };

                    addPicture1.Click += async delegate {
                        // The returned task is awaited, so a failure is not lost; the click still
                        // returns as soon as the camera flow starts.
                        await AddImage_ClickAsync(item, view, 1);
                    };
                    // Slots 2 and 3 follow the same flow with their own display order.
                    addPicture2.Click += async delegate {await AddImage_ClickAsync(item, view, 2);};
                    addPicture3.Click += async delegate { await AddImage_ClickAsync(item, view, 3); };

                    // A long click shows the stored photo for that slot. An empty slot does
                    // nothing.
                    addPicture1.LongClick += delegate { AddPicture_LongClick(item, view, 1); };
                    addPicture2.LongClick += delegate { AddPicture_LongClick(item, view, 2); };
                    addPicture3.LongClick += delegate { AddPicture_LongClick(item, view, 3); };
                }
            }

            /// <summary>
            /// Each *ConditionSet method underlines the stored change in red and underlines the
            /// recorded condition in grey, matching what the click handlers draw.
            /// </summary>
            private void UnspecifiedConditionSet(InventoryItem item)
            {
                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                text.SetSpan(underline, 0, text.Length(), 0);
                unspecifiedCondition.SetTextColor(Color.Rgb(191, 0, 15));
                unspecifiedCondition.TextFormatted = text;

                // Bind calls these only when the stored change differs from the recorded
                // condition, so the switch never has to handle the chosen condition itself.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }

            /// <summary>
            /// Draws a stored change to New. For example, recorded Unspecified shows New in red and
            /// Unspecified underlined in grey. The red item name is set by Bind before this call.
            /// </summary>
            private void NewConditionSet(InventoryItem item)
            {
                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                text.SetSpan(underline, 0, text.Length(), 0);
                newCondition.SetTextColor(Color.Rgb(191, 0, 15));
                newCondition.TextFormatted = text;

                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }

            /// <summary>
            /// Draws a stored change to Good. For example, recorded Poor shows Good in red and Poor
            /// underlined in grey.
            /// </summary>
            private void GoodConditionSet(InventoryItem item)
            {
                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                text.SetSpan(underline, 0, text.Length(), 0);
                goodCondition.SetTextColor(Color.Rgb(191, 0, 15));
                goodCondition.TextFormatted = text;

                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }

            /// <summary>
            /// Draws a stored change to Poor. For example, recorded Good shows Poor in red and Good
            /// underlined in grey.
            /// </summary>
            private void PoorConditionSet(InventoryItem item)
            {
                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                text.SetSpan(underline, 0, text.Length(), 0);
                poorCondition.SetTextColor(Color.Rgb(191, 0, 15));
                poorCondition.TextFormatted = text;

                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Replace:
                        SpannableString replaceText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceText.SetSpan(underline, 0, replaceText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceText;
                        break;
                }
            }

            /// <summary>
            /// Draws a stored change to Replace. For example, recorded New shows Replace in red and
            /// New underlined in grey.
            /// </summary>
            private void ReplaceConditionSet(InventoryItem item)
            {
                UnderlineSpan underline = new UnderlineSpan();
                SpannableString text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                text.SetSpan(underline, 0, text.Length(), 0);
                replaceCondition.SetTextColor(Color.Rgb(191, 0, 15));
                replaceCondition.TextFormatted = text;

                // A recorded value such as -1 or 0 matches no case, so only the red Replace label
                // is underlined.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        SpannableString unspecifiedText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedText.SetSpan(underline, 0, unspecifiedText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedText;
                        break;
                    case (int)ConditionId.New:
                        SpannableString newText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newText.SetSpan(underline, 0, newText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newText;
                        break;
                    case (int)ConditionId.Good:
                        SpannableString goodText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodText.SetSpan(underline, 0, goodText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodText;
                        break;
                    case (int)ConditionId.Poor:
                        SpannableString poorText = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorText.SetSpan(underline, 0, poorText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorText;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a new collection ordered by Name using the default string comparison. The input
        /// collection is not changed, and an empty input gives an empty result.
        /// </summary>
        private static Collection<InventoryItemAction> SortCombinedActions(Collection<InventoryItemAction> subActions)
        {
            // A new collection is returned, so callers must use the result rather than the
            // argument.
            var sortedSubActions = new Collection<InventoryItemAction>();

            //Sort
            var sortActions = subActions.ToList()
               .OrderBy(o => o.Name)
               .ToList();

            // OrderBy is a stable sort, so entries with equal names keep their insertion order:
            // provider actions first, then tasks, then outstanding tasks.
            foreach (var item in sortActions)
            {
                sortedSubActions.Add(item);
            }

            return sortedSubActions;
        }
    }
}
