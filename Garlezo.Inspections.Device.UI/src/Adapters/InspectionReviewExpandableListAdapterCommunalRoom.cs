/*
 * Shows one communal room of an inspection review as an Android expandable list. Each group row
 * shows an inventory item's condition choices, note and comment icons and three photo slots, and
 * each child row is a charge, a task or an add row. The constructor loads everything into static
 * fields, which the nested ViewHolder and the static click handlers read instead of the instance.
 * Rows are inflated and rebuilt from those collections on every request, so GetChildrenCount must
 * agree with GetChildView. Taps write condition history, notes and photos back through providers,
 * or start the NewAction and AdhocCharge activities with intent extras.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Data.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.UI.Helpers;
using Plugin.Media;
using Xamarin.Essentials;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Expandable list adapter for one communal room in a review. Groups are the room's inventory
    /// items, with an optional "Room Comments" group first and an "Other Actions" group always
    /// last. Children are each item's actions and tasks, followed by an "+ ADD NEW" row. Most state
    /// is static, so a new instance replaces the data that every static handler and ViewHolder
    /// reads.
    /// </summary>
    public class InspectionReviewExpandableListAdapterCommunalRoom : BaseExpandableListAdapter
    {
        /// <summary>
        /// Static so the static click handlers can inflate dialogs and start activities. It holds
        /// whichever Activity built the most recent instance.
        /// </summary>
        private static Activity globalContext;
        /// <summary>
        /// Static because the nested ViewHolder reads it directly. Group positions index into this
        /// collection, so inserting into it shifts every position.
        /// </summary>
        private static Collection<InventoryItem> items;
        /// <summary>
        /// Gives each item's actions to GetChild, GetChildView and GetChildrenCount, and the room's
        /// actions to NotifyDataSetChanged. Child rows ask it again on every call, so actions added
        /// elsewhere show up as soon as the list redraws, with no reload step here.
        /// </summary>
        private readonly IActionProvider actionProvider;
        /// <summary>
        /// Used only in GetChildView, once for each visible child row. Two different lookups are
        /// made through it, one for item groups and one for the Other Actions group. Of the charge
        /// it returns, only Id and Total are read.
        /// </summary>
        private readonly IChargeProvider chargeProvider;

        /// <summary>
        /// Loads the ad-hoc, custom and outstanding task lists in the constructor.
        /// NotifyDataSetChanged calls it again for the ad-hoc list only, so the other two lists
        /// keep what was loaded when the adapter was built.
        /// </summary>
        private readonly ITaskProvider taskProvider;
        /// <summary>
        /// Used once, in the constructor, to decide whether the Room Comments group is added. Bind
        /// runs inside the nested ViewHolder and creates its own comment provider for each row, so
        /// it does not use this field.
        /// </summary>
        private readonly IStudentCommentProvider studentCommentProvider;
        /// <summary>
        /// Read in the constructor to pick the currency symbol. AddTextViewClick is static, cannot
        /// reach this instance field, and builds its own configuration provider for the publish
        /// default.
        /// </summary>
        private readonly IConfigurationProvider configurationProvider;

        /// <summary>
        /// An instance field filled by the constructor and given fresh room actions by
        /// NotifyDataSetChanged. The static items field refers to this room's InventoryItems
        /// collection, so the pseudo-items inserted there are also part of this object.
        /// </summary>
        private CommunalRoom communalRoom;
        /// <summary>
        /// Used when the "CurrencySymbol" configuration is null or empty.
        /// </summary>
        private string currencySymbol = "£";
        private static Bitmap bitmap;

        /// <summary>
        /// Ad-hoc tasks for the review and room. A task whose InventoryItemID matches an item is
        /// listed under that item. A task whose InventoryItemID is null or below 1 is listed under
        /// Other Actions. This is the only task list that NotifyDataSetChanged reloads.
        /// </summary>
        private static Collection<Task> tasks;
        /// <summary>
        /// Custom tasks, matched to items by equal InventoryItemID in GetChildView and
        /// GetChildrenCount. They are never listed under Other Actions, and they are loaded only
        /// once for each adapter instance.
        /// </summary>
        private static Collection<Task> customTasks;
        /// <summary>
        /// Outstanding tasks for the room, matched to items by InventoryItemID. The list is loaded
        /// only when an adapter is built, so changes made elsewhere appear only after a new adapter
        /// is created.
        /// </summary>
        private static Collection<Task> outStandingTasks;
        /// <summary>
        /// Every photo for the current review and room. Bind filters it by item to fill the
        /// thumbnail slots, and SavePhoto and AddPicture_LongClick search it by slot number.
        /// UpdatePhotosCollection replaces the whole list rather than editing it.
        /// </summary>
        private static Collection<Photo> photos;
        /// <summary>
        /// The dialog fields are static so the static close, save and cancel handlers can dismiss a
        /// dialog. Each field holds whichever dialog of its kind was opened most recently.
        /// </summary>
        private static Dialog addConditionNoteDialog;
        private static Dialog conditionNoteDialog;
        private static Dialog studentCommentDialog;
        private static Dialog imagePreviewDialog;
        /// <summary>
        /// Read when save is tapped, so it must point at the edit text of the add-note dialog that
        /// is open. AddTextViewClick reassigns it every time it builds a new dialog.
        /// </summary>
        private static EditText conditionNoteEditText;
        private static ImageView previewImage;
        /// <summary>
        /// The save and cancel views of the add-note dialog. Both are looked up again each time
        /// AddTextViewClick builds that dialog.
        /// </summary>
        private static TextView saveTextView;
        private static TextView cancelTextView;
        /// <summary>
        /// Taken from the constructor's roomId. Every provider call, photo name and intent extra
        /// that needs the communal room reads this field, so it follows the adapter that was
        /// constructed last.
        /// </summary>
        private static int communalRoomId;
        /// <summary>
        /// Passed to the custom and outstanding task loads and added to every activity intent. It
        /// is also compared with PreArrival to choose the review and room load calls and to hide
        /// the published checkbox.
        /// </summary>
        private static int inspectionTypeId;
        /// <summary>
        /// Only read in ActionClick, where it is sent to NewAction as the studentName extra.
        /// </summary>
        private static string studentName;
        /// <summary>
        /// Used by the static condition click handlers to get the label of each condition. The
        /// ViewHolder has its own separate instance, built in Initialize.
        /// </summary>
        private static InspectionConditionDescriptions conditionDescriptions;
        /// <summary>
        /// The loaded review. Its Id keys charges, notes, condition history, tasks and photos. Its
        /// Room.Id is sent as residentialRoomId to every activity this class starts.
        /// </summary>
        private static Review review;
        /// <summary>
        /// Shared by three dialogs. StudentCommentClick, AddItemNoteClick and AddPicture_LongClick
        /// each find their own close view, store it here and then attach their handler to it.
        /// </summary>
        private static TextView closeTextView;
        private static TextView addTextView;
        /// <summary>
        /// The static checkbox that the save lambda in AddTextViewClick reads when save is tapped.
        /// A local variable of the same name inside the PreArrival block hides it only within that
        /// block.
        /// </summary>
        private static CheckBox publishedCheckBox;
        private static ExpandableListView conditionNoteListView;
        private static ExpandableListView studentCommentListView;
        /// <summary>
        /// The note list adapter, reassigned on every AddItemNoteClick. It first counts notes and
        /// then fills the list dialog.
        /// </summary>
        private static InspectionReviewConditionNoteExpandableListAdapter conditionNoteListAdapter;
        private static InspectionReviewStudentCommentExpandableListAdapter studentCommentListAdapter;
        /// <summary>
        /// Written by Bind for each row it binds. No code outside Bind reads it.
        /// </summary>
        private static List<StudentComment> studentComments;
        /// <summary>
        /// Set at the end of the constructor. AddImage_Click, which is static, uses it to refresh
        /// the list after a photo is saved.
        /// </summary>
        private static InspectionReviewExpandableListAdapterCommunalRoom adapter;

        /// <summary>
        /// Loads the review, room, inventory items, tasks and photos in one pass. It writes the
        /// shared static fields, so it must finish before any group or child view is requested.
        /// </summary>
        public InspectionReviewExpandableListAdapterCommunalRoom(Activity context, int roomId, System.Guid reviewId, int residentialRoomId, bool firstTimeLoad, string studentsName, int tempinspectionTypeId)
        {
            // Set first because every inflater, dialog and activity start in this class goes
            // through it. Since the field is static, handlers on rows bound by an earlier instance
            // also use the newest Activity.
            globalContext = context;
            // The static descriptions object is rebuilt with a new ConditionProvider each time an
            // adapter is constructed. The static condition click handlers use this instance.
            conditionDescriptions = new InspectionConditionDescriptions(new ConditionProvider());
            // Providers are created here rather than passed in. The room, communal room and review
            // providers are locals because only the constructor needs them.
            actionProvider = new ActionProvider();
            chargeProvider = new ChargeProvider();
            taskProvider = new TaskProvider();
            IRoomProvider roomProvider = new RoomProvider();
            ICommunalRoomProvider communalRoomProvider = new CommunalRoomProvider();
            configurationProvider = new ConfigurationProvider();
            studentCommentProvider = new StudentCommentProvider();
            IReviewProvider reviewProvider = new ReviewProvider();

            // Both IDs go into static fields, so the adapter constructed last decides them for
            // every static handler and ViewHolder.
            communalRoomId = roomId;
            inspectionTypeId = tempinspectionTypeId;

            // Inspection type 4 loads the review and room with the "Only" provider calls, and
            // every other type uses GetById. The same value 4 also hides the published checkbox in
            // AddTextViewClick.
            if(inspectionTypeId == (int)Inspection.InspectionTypes.PreArrival)
            {
                // The residential room is attached to the review here. review.Room.Id later
                // becomes the residentialRoomId extra in ActionClick and in every AdhocActionClick
                // overload.
                review = reviewProvider.GetReviewOnlyById(reviewId);
                review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
            }
            else
            {
                review = reviewProvider.GetById(reviewId);
                review.Room = roomProvider.GetById(residentialRoomId);
            }
            // previousReview.Id is passed straight to communalRoomProvider.GetById, so this lookup
            // has to return a value.
            var previousReview = reviewProvider.GetLastReviewInRoomGroup(residentialRoomId, review.InspectionID);

            // This empty collection is replaced two lines later by communalRoom.InventoryItems,
            // and the inserts below then change that collection in place.
            items = new Collection<InventoryItem>();

            // firstTimeLoad and previousReview.Id are handed over unchanged. What they change in
            // the loaded room is decided inside the provider.
            communalRoom = communalRoomProvider.GetById(communalRoomId, residentialRoomId, review.InspectionID, firstTimeLoad, review.Id, previousReview.Id);
            // From here items refers to the room's own InventoryItems collection, so the Insert
            // calls below also add the pseudo-items to communalRoom.InventoryItems.
            items = communalRoom.InventoryItems;

            // Ad-hoc tasks are looked up by review Id, the Communal room type and this room's Id.
            tasks = taskProvider.GetAdhocByReviewAndRoomId(review.Id, RoomType.Communal, communalRoomId);
            // Custom tasks also depend on the review's inspection ID and on the inspection type
            // passed to the constructor.
            customTasks = taskProvider.GetCustomActionByCommunalRoom(review.Id, communalRoomId, review.InspectionID,inspectionTypeId);
            // Outstanding tasks are looked up without any review Id, only by room, inspection type
            // and room type, so they are not limited to the current review.
            outStandingTasks = taskProvider.GetOutStandingTasks(communalRoomId,inspectionTypeId, RoomType.Communal);

            // An InventoryItemID of 0 asks for comments on the room as a whole. The "Room
            // Comments" pseudo-item is added only when such comments exist.
            if (studentCommentProvider.GetStudentCommentByRoomAndInventoryItemId(communalRoomId, RoomType.Communal, 0).Any())
            {
                // Bind recognises this row by its name and returns before it reads ConditionID. As
                // a group that is not Other Actions, its children are built like an item's, with
                // InventoryItemID 0.
                var roomComments = new InventoryItem();
                // Bind matches this exact text to show only the comment icon, so changing the
                // string here means changing it in Bind as well.
                roomComments.Name = "Room Comments";
                // ID 0 is also what GetGroupId returns for this row. It lets StudentCommentClick
                // request room-level comments.
                roomComments.InventoryItemID = 0;

                // Inserted at index 0, so every real item shifts down by one position.
                items.Insert(0, roomComments);
            }

            // A sentinel group that GetChild, GetChildView and GetChildrenCount recognise by this
            // exact name. Renaming it changes how all of them behave. Its InventoryItemID keeps
            // the entity's default value.
            var otherActions = new InventoryItem();
            otherActions.Name = "Other Actions";

            // Appended last, after any "Room Comments" insert, so it always stays the final group.
            items.Insert(items.Count(), otherActions);
            studentName = studentsName;
            // Must come after review and communalRoomId are set, because UpdatePhotosCollection
            // reads both static fields.
            UpdatePhotosCollection();

            // The symbol is read once here. Every child row built by this instance uses it until a
            // new adapter is constructed.
            var currencySymbolConfig = configurationProvider.GetConfiguration("CurrencySymbol");
            if (!string.IsNullOrEmpty(currencySymbolConfig))
            {
                currencySymbol = currencySymbolConfig;
            }

            // Set last, so AddImage_Click refreshes the most recently constructed adapter, and
            // only once that adapter is fully loaded.
            adapter = this;
        }

        /// <summary>
        /// Reloads every photo for the current review and room into the shared static list. It
        /// reads review and communalRoomId, so it needs the constructor to have run first.
        /// </summary>
        public static void UpdatePhotosCollection()
        {
            // A new connector and provider are built on each call, because no photo provider is
            // kept between calls.
            IInventoryPhotoConnector inventoryPhotoConnector = new InventoryPhotoConnector();
            IPhotoProvider photoProvider = new PhotoProvider(inventoryPhotoConnector);
            // The list is replaced, not merged. A photo saved by SavePhoto appears here because
            // SavePhoto calls this method straight after writing.
            photos = photoProvider.GetPhotosByReviewAndCommunalRoom(review.Id, communalRoomId);
        }

        /// <summary>
        /// Tells the list view it may use GetGroupId and GetChildId to follow rows across data
        /// changes.
        /// </summary>
        public override bool HasStableIds => true;

        /// <summary>
        /// Group count includes the added "Room Comments" and "Other Actions" rows.
        /// </summary>
        public override int GroupCount => items.Count();

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            // BaseExpandableListAdapter has to return a Java object, so the item is wrapped here.
            // Managed callers should use GetGroupItem.
            return new ObjectRef<InventoryItem>(items[groupPosition]);
        }

        /// <summary>
        /// A managed accessor with no Java wrapping. An out-of-range position throws from the
        /// Collection indexer, the same as the lookup in GetGroup.
        /// </summary>
        public InventoryItem GetGroupItem(int groupPosition)
        {
            return items[groupPosition];
        }

        /// <summary>
        /// Returns the child's display name as a Java string. The child list is rebuilt on every
        /// call, so childPosition must match the order produced by the sort below.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // ElementAt uses the collection's list indexer, so a position outside the groups
            // throws here.
            var item = items.ElementAt(groupPosition);
            // Starts empty. For an ordinary item it is replaced by the provider's collection in
            // the else branch.
            var subActions = new Collection<InventoryItemAction>();

            // The name test picks out the sentinel group that the constructor appends last.
            if (item.Name == "Other Actions")
            {
                // Only ad-hoc tasks are listed for Other Actions. Custom and outstanding tasks are
                // never added to this group.
                foreach (var task in tasks)
                {
                    // Tasks whose InventoryItemID is null or below 1 belong to no item and go
                    // under "Other Actions".
                    if (task.InventoryItemID < 1 || task.InventoryItemID == null)
                    {
                        // The total is formatted with "0.00" and the symbol put in front. For
                        // example, a total of 12.5 shows as "£12.50", and a total that prints as
                        // "0" under the invariant culture shows as "£0.00".
                        var action = new InventoryItemAction
                        {
                            InventoryItemActionId = System.Convert.ToInt32(task.InventoryItemActionId),
                            Name = task.Title + "    " + (task.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + task.Total.ToString("0.00") : currencySymbol + "0.00"),
                            TaskDescription = task.Description
                        };

                        // Inserting at Count appends, so tasks keep the provider's order until the
                        // sort below.
                        subActions.Insert(subActions.Count, action);
                    }
                }

                if (subActions != null)
                {
                    // Sorted by Name, which includes the formatted price, so titles that are the
                    // same sort by their price text.
                    subActions = SortCombinedActions(subActions);
                }

                // Added after the sort so "+ ADD NEW" always stays the last child.
                InventoryItemAction addAction = new InventoryItemAction();
                // An action that sets only Name. Its other fields keep their defaults, and it is
                // never sorted with the tasks.
                addAction.Name = "+ ADD NEW";

                subActions.Insert(subActions.Count, addAction);
            }
            else
            {
                // For an ordinary item this returns only the provider's actions, unsorted and with
                // no add row. Custom, ad-hoc and outstanding tasks are not merged in here.
                subActions = actionProvider.GetByInventoryItemId(item.InventoryItemID);
            }

            // The C# string is converted to a Java object by the binding's implicit conversion. A
            // childPosition past the end of the list throws.
            return subActions[childPosition].Name;
        }

        public override long GetGroupId(int groupPosition)
        {
            // Because HasStableIds is true, the inventory item ID acts as the stable group ID.
            // "Other Actions" takes -1, so it does not share ID 0 with "Room Comments".
            return items[groupPosition].Name == "Other Actions" ? -1 : items[groupPosition].InventoryItemID;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Child IDs are just their positions, so they stop being stable once tasks are added
            // or removed.
            return childPosition;
        }

        /// <summary>
        /// Inflates a new row on every call and ignores convertView. Bind attaches click handlers
        /// each time, and a recycled view would pile up duplicate handlers.
        /// </summary>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // Inflating with the parent and false takes layout parameters from the parent but
            // leaves attaching to the list. The as cast gives null if the layout root is not a
            // LinearLayout.
            var linearLayout = globalContext.LayoutInflater.Inflate(Resource.Layout.inspection_item, parent,
                false) as LinearLayout;

            var viewHolder = new ViewHolder();
            // Initialize must run before Bind, because Bind writes to the views that Initialize
            // finds.
            viewHolder.Initialize(linearLayout);
            linearLayout.Tag = viewHolder;

            // Bind sets text, icons and click handlers but no row background, so the colour chosen
            // below is not overwritten.
            viewHolder.Bind(groupPosition, linearLayout);
            var item = items[groupPosition];

            // ConditionID -2 marks an item drawn with the light green highlight. Other items
            // alternate between white and grey by position. Values below -2 get no background.
            if (item.ConditionID == -2)
            {
                linearLayout.SetBackgroundColor(Color.Rgb(242, 255, 217));
            }
            else if (groupPosition % 2 == 0 && item.ConditionID > -2)
            {
                // Even positions get white and odd positions light grey. Because the Room Comments
                // group shifts every item down by one, the same item can get the other shade
                // depending on whether that group exists.
                linearLayout.SetBackgroundColor(Color.White);
            }
            else if (groupPosition % 2 != 0 && item.ConditionID > -2)
            {
                linearLayout.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return linearLayout;
        }

        /// <summary>
        /// Rebuilds the item's combined list of actions, custom tasks, ad-hoc tasks and outstanding
        /// tasks on every call. The list has to match the count and sort order from
        /// GetChildrenCount so a child position points at the same entry.
        /// </summary>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // Inflating with a null root gives the row no layout parameters from the parent. A new
            // view on each call means click handlers are never stacked on a reused row.
            var itemView = globalContext.LayoutInflater.Inflate(Resource.Layout.action_item, null);

            var item = items.ElementAt(groupPosition);

            if (item.Name != "Other Actions")
            {
                // Provider actions come first, followed by the custom, ad-hoc and outstanding
                // tasks. All of them are then sorted together by Name.
                var actions = actionProvider.GetByInventoryItemId(item.InventoryItemID);

                // Custom tasks are matched by equal InventoryItemID. Their Name is the title
                // alone, with no price.
                foreach (var task in customTasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        // Details marks the row type for the styling branches below.
                        // TaskDescription holds the task Id as text.
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title,
                            Details = "customTask",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                // Ad-hoc tasks for this item carry the same formatted price in their Name as in
                // GetChild. For example, a title "Paint" with a total of 12.5 becomes "Paint
                // £12.50".
                foreach (var task in tasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title + "    " + (task.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + task.Total.ToString("0.00") : currencySymbol + "0.00"),
                            Details = "IsAdhoc",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                // Outstanding tasks show only their title. They are styled red below and get no
                // click handler.
                foreach (var task in outStandingTasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title,
                            Details = "outStandingTask",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                if (actions != null)
                {
                    // The merged list is sorted as a whole, so the source of an entry does not
                    // decide its position. For example, a provider action named "Door" comes
                    // before a custom task named "Window".
                    actions = SortCombinedActions(actions);
                }

                // With no actions, every child shows "+ ADD NEW". Items with ConditionID -1 skip
                // this branch. They reach the loop, where childPosition 0 falls into the add row.
                if (actions.Count == 0 && item.ConditionID != -1)
                {
                    var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                    textView.Text = "+ ADD NEW";
                    textView.SetTextColor(Color.Rgb(61, 89, 14));
                    textView.SetPadding(25, 0, 0, 0);
                    // This row gets the same green look as the add row inside the loop, so the two
                    // cases look alike.
                    itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));

                    // Opens AdhocCharge for this item. It passes item.InventoryItemActionId, which
                    // comes from the group item, not from any action.
                    itemView.Click += (sender, args) => AdhocActionClick(item.InventoryItemActionId, item.InventoryItemID);

                    return itemView;
                }

                // Acts as a single pass, not a loop, because each branch returns. It runs when
                // childPosition is at most twice the action count. Any position past that falls
                // through to the plain itemView at the end.
                while (childPosition - actions.Count() <= actions.Count())
                {
                    // Positions below the action count map straight onto the sorted list. The next
                    // position is the add row.
                    if (childPosition < actions.Count())
                    {
                        // childPosition indexes the merged and sorted list, not the provider's own
                        // order.
                        var innerItem = actions[childPosition];
                        // The charge is looked up by action, review and communal room. A
                        // Guid.Empty Id means no charge exists for it.
                        var charge = chargeProvider.GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(innerItem.InventoryItemActionId, review.Id, communalRoomId);

                        // Only provider actions that have a charge are shown in red with their
                        // total. Rows tagged as tasks skip this check and are styled by their tag.
                        if (charge.Id != Guid.Empty && innerItem.Details != "IsAdhoc" && innerItem.Details != "customTask" && innerItem.Details != "outStandingTask")
                        {
                            // The charge total follows three spaces. For example, a charge of 5 on
                            // "Door" shows "Door   £5.00" with the default symbol.
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name + "   " + (charge.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + charge.Total.ToString("0.00") : currencySymbol + "0.00");
                            textView.SetTextColor(Color.Rgb(192, 0, 18));
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(239, 239, 239));

                            // Charged provider actions still open NewAction, passing the action
                            // and its group item.
                            itemView.Click += (sender, args) => ActionClick(innerItem, item);
                        }
                        else if (innerItem.Details == "outStandingTask")
                        {
                            // Outstanding rows are red on grey and get no click handler, so
                            // tapping one does nothing.
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name;
                            textView.SetTextColor(Color.Rgb(192, 0, 18));
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(239, 239, 239));
                        }
                        else if (innerItem.Details == "customTask")
                        {
                            // Custom task rows are green on light green and get no click handler.
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name;
                            textView.SetTextColor(Color.Rgb(61, 89, 14));
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));
                        }
                        else if (innerItem.Details == "IsAdhoc")
                        {
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name;
                            textView.SetTextColor(Color.Rgb(61, 89, 14));
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));

                            // TaskDescription holds task.Id as a string, so Parse turns it back
                            // into the Guid that AdhocCharge uses to edit the existing task.
                            itemView.Click += (sender, args) => AdhocActionClick(System.Guid.Parse(innerItem.TaskDescription));
                        }
                        else
                        {
                            // Uncharged provider actions, and entries with any other Details
                            // value, keep the layout's default text colour.
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name;
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(239, 239, 239));

                            // Opens NewAction the same way as a charged action does.
                            itemView.Click += (sender, args) => ActionClick(innerItem, item);
                        }

                        return itemView;
                    }
                    else
                    {
                        // The position equal to the action count is the add row, which matches the
                        // + 1 in GetChildrenCount.
                        var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                        textView.Text = "+ ADD NEW";
                        textView.SetTextColor(Color.Rgb(61, 89, 14));
                        textView.SetPadding(25, 0, 0, 0);
                        itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));

                        // The add row passes the group item's InventoryItemActionId and
                        // InventoryItemID to the two-argument AdhocActionClick.
                        itemView.Click += (sender, args) => AdhocActionClick(item.InventoryItemActionId, item.InventoryItemID);

                        return itemView;
                    }
                }
            }
            else
            {
                // The "Other Actions" group lists only unassigned ad-hoc tasks, sorted by Name,
                // with no provider actions.
                List<InventoryItemAction> actions = new List<InventoryItemAction>();

                // Uses the same filter as GetChild and GetChildrenCount, keeping tasks whose
                // InventoryItemID is null or below 1.
                foreach (var task in tasks)
                {
                    if (task.InventoryItemID < 1 || task.InventoryItemID == null)
                    {
                        // Convert.ToInt32 turns a null InventoryItemID into 0. A negative one is
                        // kept as it is.
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title + "    " + (task.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + task.Total.ToString("0.00") : currencySymbol + "0.00"),
                            Details = "IsAdhoc",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                if (actions != null)
                {
                    // OrderBy with the default string comparer gives the same order as
                    // SortCombinedActions, so this list lines up with the one GetChild builds.
                    actions = actions.OrderBy(r => r.Name).ToList();
                }

                // Here the add row uses the event handler overload, which opens AdhocCharge with
                // no item or action ID, so the charge is created at room level.
                if (actions.Count == 0 && item.ConditionID != -1)
                {
                    var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                    textView.Text = "+ ADD NEW";
                    textView.SetTextColor(Color.Rgb(61, 89, 14));
                    textView.SetPadding(25, 0, 0, 0);
                    itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));

                    // This overload has the EventHandler signature, so it is attached directly
                    // rather than through a lambda.
                    itemView.Click += AdhocActionClick;

                    return itemView;
                }

                // Here the loop test is strict. With 3 tasks, positions 0 to 2 are tasks and 3 is
                // the add row, while position 6 or beyond would fall through to the plain view.
                while (childPosition - actions.Count() < actions.Count())
                {
                    if (childPosition < actions.Count())
                    {
                        var innerItem = actions[childPosition];
                        // Ad-hoc tasks take the "IsAdhoc" branch, so this charge lookup affects
                        // only rows that do not carry that tag.
                        var charge = chargeProvider.GetByActionIdAndReviewId(innerItem.InventoryItemActionId, review.Id);

                        if (charge.Id != Guid.Empty && innerItem.Details != "IsAdhoc")
                        {
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name + "   " + (charge.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + charge.Total.ToString("0.00") : currencySymbol + "0.00");
                            textView.SetTextColor(Color.Rgb(192, 0, 18));
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(239, 239, 239));

                            itemView.Click += (sender, args) => ActionClick(innerItem, item);
                        }
                        else if (innerItem.Details == "IsAdhoc")
                        {
                            // Every row built for this group is tagged IsAdhoc, so it is shown
                            // green and opens its task in AdhocCharge.
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name;
                            textView.SetTextColor(Color.Rgb(61, 89, 14));
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));

                            itemView.Click += (sender, args) => AdhocActionClick(System.Guid.Parse(innerItem.TaskDescription));
                        }
                        else
                        {
                            var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                            textView.Text = innerItem.Name;
                            textView.SetPadding(25, 0, 0, 0);
                            itemView.SetBackgroundColor(Color.Rgb(239, 239, 239));

                            itemView.Click += (sender, args) => ActionClick(innerItem, item);
                        }

                        return itemView;
                    }
                    else
                    {
                        // At the position equal to the task count, this is the add row.
                        var textView = (TextView)itemView.FindViewById(Resource.Id.action_name);
                        textView.Text = "+ ADD NEW";
                        textView.SetTextColor(Color.Rgb(61, 89, 14));
                        textView.SetPadding(25, 0, 0, 0);
                        itemView.SetBackgroundColor(Color.Rgb(242, 255, 217));

                        // Unlike the empty case above, which uses the event handler overload, this
                        // add row passes the sentinel group's InventoryItemActionId and
                        // InventoryItemID to the two-argument overload.
                        itemView.Click += (sender, args) => AdhocActionClick(item.InventoryItemActionId, item.InventoryItemID);

                        return itemView;
                    }
                }
            }

            // Reached only when childPosition lies past the rows handled above. It returns the view
            // with nothing bound to it.
            return itemView;
        }

        /// <summary>
        /// Every child can be selected, including the add row and rows that have no click handler.
        /// </summary>
        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        /// <summary>
        /// Returns the number of actions plus one for the trailing "+ ADD NEW" row. It must count
        /// the same task sources as GetChildView, or rows go missing or repeat.
        /// </summary>
        public override int GetChildrenCount(int groupPosition)
        {
            // Indexes items directly, so it follows the same group positions as GetGroupView and
            // GetChildView.
            var item = items[groupPosition];

            if (item.Name != "Other Actions")
            {
                // The provider's collection is extended in place with Insert and then replaced by
                // a sorted copy.
                Collection<InventoryItemAction> actions = actionProvider.GetByInventoryItemId(item.InventoryItemID);
                // Ad-hoc, custom and outstanding tasks are matched by the same InventoryItemID
                // test as in GetChildView, so the count matches the rows built there.
                foreach (var task in tasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        // Only the number of entries is returned, so the Name text built here,
                        // with its "#.##" price format, does not change the result.
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title + "    " + currencySymbol + (task.Total.ToString(CultureInfo.InvariantCulture) != "0" ? task.Total.ToString("#.##") : "0.00"),
                            Details = "IsAdhoc",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                foreach (var task in customTasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title + "    " + currencySymbol + "0.00",
                            Details = "customTask",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                foreach (var task in outStandingTasks)
                {
                    if (task.InventoryItemID == item.InventoryItemID)
                    {
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title + "    " + currencySymbol + (task.Total.ToString(CultureInfo.InvariantCulture) != "0" ? task.Total.ToString("#.##") : "0.00"),
                            Details = "outStandingTask",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                if (actions != null)
                {
                    // Sorting does not change the count. Only the size of the sorted list is used.
                    actions = SortCombinedActions(actions);
                }

                // One extra row is added for "+ ADD NEW".
                return actions.Count() + 1;
            }
            else
            {
                // Other Actions counts only unassigned ad-hoc tasks, matching its GetChildView
                // branch.
                List<InventoryItemAction> actions = new List<InventoryItemAction>();

                foreach (var task in tasks)
                {
                    if (task.InventoryItemID < 1 || task.InventoryItemID == null)
                    {
                        var action = new InventoryItemAction
                        {
                            InventoryItemID = System.Convert.ToInt32(task.InventoryItemID),
                            Name = task.Title + "    " + currencySymbol + (task.Total.ToString(CultureInfo.InvariantCulture) != "0" ? task.Total.ToString("#.##") : "0.00"),
                            Details = "IsAdhoc",
                            TaskDescription = task.Id.ToString()
                        };

                        actions.Insert(actions.Count, action);
                    }
                }

                if (actions != null)
                {
                    actions = actions.OrderBy(r => r.Name).ToList();
                }

                // Two unassigned tasks give 3 children: the tasks at positions 0 and 1 and the add
                // row at 2. With no tasks the result is 1, the add row alone.
                return actions.Count() + 1;
            }
        }

        /// <summary>
        /// Reloads ad-hoc tasks and room actions before redrawing. Custom and outstanding tasks and
        /// photos are not reloaded here. Photos are refreshed through UpdatePhotosCollection.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            // Reloading tasks before the base call means the counts and rows rebuilt afterwards
            // include ad-hoc charges saved in AdhocCharge.
            tasks = taskProvider.GetAdhocByReviewAndRoomId(review.Id, RoomType.Communal, communalRoomId);
            communalRoom.Actions = actionProvider.GetByCommunalRoomId(communalRoomId);

            // The base call makes the list view request counts and views again, so every row is
            // rebuilt from the reloaded data.
            base.NotifyDataSetChanged();
        }

        /// <summary>
        /// Holds the widgets of one group row. It reads the adapter's static state for the review,
        /// room and photos, and attaches click handlers that call the adapter's static methods.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Used by Initialize to build this holder's descriptions and by Bind to read an item's
            /// updated condition.
            /// </summary>
            private readonly ConditionProvider conditionProvider = new ConditionProvider();
            /// <summary>
            /// A descriptions object for each holder, separate from the adapter's static one, built
            /// in Initialize.
            /// </summary>
            private InspectionConditionDescriptions conditionDescriptions;
            private TextView itemName;
            private ImageView addItemNote;
            private ImageView studentComment;

            private TextView unspecifiedCondition;
            private TextView newCondition;
            private TextView goodCondition;
            private TextView poorCondition;
            private TextView replaceCondition;
            private ImageView addPicture1;
            private ImageView addPicture2;
            private ImageView addPicture3;

            /// <summary>
            /// Looks up every widget once for each inflated row. The view must come from the
            /// inspection_item layout, because otherwise the lookups return null and the casts
            /// leave null fields.
            /// </summary>
            public void Initialize(View view)
            {
                itemName = (TextView)view.FindViewById(Resource.Id.item_name);
                addItemNote = (ImageView)view.FindViewById(Resource.Id.add_item_note);
                studentComment = (ImageView)view.FindViewById(Resource.Id.student_comment);
                unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecified_condition);
                newCondition = (TextView)view.FindViewById(Resource.Id.new_condition);
                goodCondition = (TextView)view.FindViewById(Resource.Id.good_condition);
                poorCondition = (TextView)view.FindViewById(Resource.Id.poor_condition);
                replaceCondition = (TextView)view.FindViewById(Resource.Id.replace_condition);
                conditionDescriptions = new InspectionConditionDescriptions(conditionProvider);
                addPicture1 = (ImageView)view.FindViewById(Resource.Id.add_image1);
                addPicture2 = (ImageView)view.FindViewById(Resource.Id.add_image2);
                addPicture3 = (ImageView)view.FindViewById(Resource.Id.add_image3);
            }

            /// <summary>
            /// Resets the row's optional icons to hidden, then shows only the ones this item
            /// qualifies for. Condition controls and photos are bound only for real items with a
            /// ConditionID above 0.
            /// </summary>
            public void Bind(int groupPosition, View view)
            {
                // Reads the static items list by position, so the item comes from the data of the
                // latest adapter.
                var item = items[groupPosition];
                itemName.Text = item.Name;

                // Invisible icons keep their space in the layout, so rows line up whether or not
                // an icon is shown.
                addItemNote.Visibility = ViewStates.Invisible;
                studentComment.Visibility = ViewStates.Invisible;
                addPicture1.Visibility = ViewStates.Invisible;
                addPicture2.Visibility = ViewStates.Invisible;
                addPicture3.Visibility = ViewStates.Invisible;

                // The room comments row shows only the comment icon. Tapping anywhere on the row
                // opens room-level comments.
                if (item.Name.Equals("Room Comments"))
                {
                    studentComment.Visibility = ViewStates.Visible;
                    studentComment.SetImageResource(Resource.Drawable.student_comment_icon);
                    studentComment.Click += (sender, args) => StudentCommentClick(item);
                    view.Click += (sender, args) => StudentCommentClick(item);
                    // Returning here skips the condition labels and photo slots, so those views
                    // stay as the layout inflated them.
                    return;
                }

                // Other Actions, and items whose ConditionID is 0 or below, get no icons, photos,
                // condition text or handlers, so their rows show only the name.
                if (item.Name != "Other Actions" && item.ConditionID > 0)
                {
                    itemName.Text = item.Name;
                    addItemNote.Visibility = ViewStates.Visible;
                    addPicture1.Visibility = ViewStates.Visible;
                    addPicture2.Visibility = ViewStates.Visible;
                    addPicture3.Visibility = ViewStates.Visible;

                    // Providers are created on each bind, so every group row queries notes,
                    // comments, updated condition and tasks from storage when it is drawn.
                    var inventoryItemConditionNoteProvider =
                            new InventoryItemConditionNoteProvider(
                                new InventoryItemConditionNoteConnector());
                    var studentCommentProvider = new StudentCommentProvider();

                    // Notes are fetched for the item across all reviews. The current review is
                    // picked out below.
                    var inventoryItemConditionNotes =
                        inventoryItemConditionNoteProvider.GetByRoomRoomTypeAndInventoryItemId(communalRoomId,
                        RoomType.Communal, item.InventoryItemID);

                    // Writes the shared static studentComments field, so after any bind it holds
                    // the comments for whichever row was bound last.
                    studentComments = studentCommentProvider.GetStudentCommentByRoomAndInventoryItemId(communalRoomId,
                        RoomType.Communal, item.InventoryItemID);

                    // The comment icon image is set even when the icon then stays hidden.
                    studentComment.SetImageResource(Resource.Drawable.student_comment_icon);

                    if (studentComments.Any())
                    {
                        studentComment.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        studentComment.Visibility = ViewStates.Invisible;
                    }

                    // The note icon turns red only when a note belongs to the current review.
                    // Notes from earlier reviews leave it plain.
                    if (inventoryItemConditionNotes.Exists(cn => cn.ReviewId == review.Id))
                    {
                        addItemNote.SetImageResource(Resource.Drawable.add_item_note_red_highlighted_item_icon);
                    }
                    else
                    {
                        addItemNote.SetImageResource(Resource.Drawable.add_item_note_icon);
                    }
                    
                    // Every slot is reset to the default picture first, so a slot with no photo
                    // never shows a leftover bitmap.
                    addPicture1.SetImageResource(Resource.Drawable.photo_default);
                    addPicture2.SetImageResource(Resource.Drawable.photo_default);
                    addPicture3.SetImageResource(Resource.Drawable.photo_default);

                    // ToList takes a snapshot of the item's matching photos before each thumbnail
                    // is decoded.
                    foreach (var photo in photos.Where(t => t.InventoryItemId == item.InventoryItemID).ToList())
                    {
                        // DecodeByteArray returns null for bytes it cannot decode, and a null
                        // bitmap then clears that slot's image. If two photos share a
                        // DisplayOrder, the later one in the list fills the slot.
                        Bitmap bitmap = BitmapFactory.DecodeByteArray(photo.Thumbnail, 0, photo.Thumbnail.Length);

                        // DisplayOrder 1 to 3 maps to the three photo slots. Any other value is
                        // ignored.
                        switch (photo.DisplayOrder)
                        {
                            case 1:                                
                                addPicture1.SetImageBitmap(bitmap);
                                break;
                            case 2:
                                addPicture2.SetImageBitmap(bitmap);
                                break;
                            case 3:
                                addPicture3.SetImageBitmap(bitmap);
                                break;
                        }
                    }

                    // All five labels are reset to plain grey first. The branches below then mark
                    // at most the stored condition and the updated one.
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

                    // A non-zero updated condition that differs from the item's stored condition
                    // means the inspector changed it in this review. The new condition is shown in
                    // red, and the item name turns red as well.
                    var updatedCondition =
                        conditionProvider.GetInventoryItemUpdatedCondition(RoomType.Communal,
                        communalRoomId, review.Id, item.InventoryItemID);

                    if (updatedCondition != (int)ConditionId.Unknown && item.ConditionID != updatedCondition)
                    {
                        itemName.SetTextColor(Color.Rgb(191, 0, 15));

                        if (updatedCondition == (int)ConditionId.Unspecified)
                        {
                            // For an item stored as Good and updated to Unspecified, Unspecified
                            // is red and underlined, Good is grey and underlined, and the rest
                            // stay plain.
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
                        // With no differing update, the stored condition is underlined in dark
                        // grey as the current value.
                        unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));
                        var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        var underlinedText = new UnderlineSpan();
                        text.SetSpan(underlinedText, 0, text.Length(), 0);
                        unspecifiedCondition.TextFormatted = text;
                    }
                    else if (item.ConditionID == (int)ConditionId.New)
                    {
                        newCondition.SetTextColor(Color.Rgb(63, 63, 63));
                        var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        var underlinedText = new UnderlineSpan();
                        text.SetSpan(underlinedText, 0, text.Length(), 0);
                        newCondition.TextFormatted = text;
                    }
                    else if (item.ConditionID == (int)ConditionId.Good)
                    {
                        goodCondition.SetTextColor(Color.Rgb(63, 63, 63));
                        var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        var underlinedText = new UnderlineSpan();
                        text.SetSpan(underlinedText, 0, text.Length(), 0);
                        goodCondition.TextFormatted = text;
                    }
                    else if (item.ConditionID == (int)ConditionId.Poor)
                    {
                        poorCondition.SetTextColor(Color.Rgb(63, 63, 63));
                        var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        var underlinedText = new UnderlineSpan();
                        text.SetSpan(underlinedText, 0, text.Length(), 0);
                        poorCondition.TextFormatted = text;
                    }
                    else if (item.ConditionID == (int)ConditionId.Replace)
                    {
                        replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));
                        var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        var underlinedText = new UnderlineSpan();
                        text.SetSpan(underlinedText, 0, text.Length(), 0);
                        replaceCondition.TextFormatted = text;
                    }

                    var taskProvider = new TaskProvider();
                    // The item name also turns red when the review has a task for this room and
                    // item action. This can override the black set above.
                    if (taskProvider.HasReviewCommunalRoomInventoryItemTask(review.Id, communalRoomId,
                        item.InventoryItemActionId))
                    {
                        itemName.SetTextColor(Color.Rgb(191, 0, 15));
                    }

                    // Each handler captures this item and the row view, so a condition tap
                    // restyles exactly the row that was tapped.
                    addItemNote.Click += (sender, args) => AddItemNoteClick(item);
                    studentComment.Click += (sender, args) => StudentCommentClick(item);
                    unspecifiedCondition.Click += (sender, args) => UnspecifiedConditionClick(item, view);
                    newCondition.Click += (sender, args) => NewConditionClick(item, view);
                    goodCondition.Click += (sender, args) => GoodConditionClick(item, view);
                    poorCondition.Click += (sender, args) => PoorConditionClick(item, view);
                    replaceCondition.Click += (sender, args) => ReplaceConditionClick(item, view);
                    // Each slot passes its own display order, from 1 to 3, which SavePhoto uses to
                    // find any existing photo for that slot.
                    addPicture1.Click += async (sender, args) => await AddImage_Click(item, view, 1);
                    addPicture2.Click += async (sender, args) => await AddImage_Click(item, view, 2);
                    addPicture3.Click += async (sender, args) => await AddImage_Click(item, view, 3);
                    // A long press opens the preview for the same slot number that a tap would
                    // fill.
                    addPicture1.LongClick += (sender, args) => AddPicture_LongClick(item, view, 1);
                    addPicture2.LongClick += (sender, args) => AddPicture_LongClick(item, view, 2);
                    addPicture3.LongClick += (sender, args) => AddPicture_LongClick(item, view, 3);
                }
            }

            /// <summary>
            /// Underlines the new Unspecified choice in red. The item's stored condition keeps its
            /// underline but goes grey, so both the old and new values stay visible.
            /// </summary>
            private void UnspecifiedConditionSet(InventoryItem item)
            {
                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                unspecifiedCondition.SetTextColor(Color.Rgb(191, 0, 15));
                unspecifiedCondition.TextFormatted = text;

                // There is no Unspecified case, because Bind calls this only when the updated
                // condition differs from the stored one.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        // The same UnderlineSpan instance is set on a second SpannableString.
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }

            /// <summary>
            /// Marks New as the updated condition in red, while the stored condition keeps a grey
            /// underline, as UnspecifiedConditionSet does for Unspecified.
            /// </summary>
            private void NewConditionSet(InventoryItem item)
            {
                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                newCondition.SetTextColor(Color.Rgb(191, 0, 15));
                newCondition.TextFormatted = text;

                // There is no New case, because Bind reaches this only when the stored condition
                // differs from New.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }

            /// <summary>
            /// Marks Good in red as the updated condition and keeps the stored one underlined in
            /// grey. For example, an item stored as Poor shows red Good and grey underlined Poor.
            /// </summary>
            private void GoodConditionSet(InventoryItem item)
            {
                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                goodCondition.SetTextColor(Color.Rgb(191, 0, 15));
                goodCondition.TextFormatted = text;

                // There is no Good case, because a stored Good never reaches this method from
                // Bind.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }

            /// <summary>
            /// Marks Poor in red as the updated condition. The switch then underlines the stored
            /// condition in grey, so both values are visible.
            /// </summary>
            private void PoorConditionSet(InventoryItem item)
            {
                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                poorCondition.SetTextColor(Color.Rgb(191, 0, 15));
                poorCondition.TextFormatted = text;

                // There is no Poor case, for the same reason as in the other Set methods.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }

            /// <summary>
            /// Marks Replace in red as the updated condition, with the stored condition underlined
            /// in grey.
            /// </summary>
            private void ReplaceConditionSet(InventoryItem item)
            {
                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                replaceCondition.SetTextColor(Color.Rgb(191, 0, 15));
                replaceCondition.TextFormatted = text;

                // There is no Replace case, because Bind calls this only when the stored condition
                // is something other than Replace.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                }
            }
        }

        /// <summary>
        /// Opens a full-screen dialog listing resident comments for the item. An item ID of 0 shows
        /// room-level comments.
        /// </summary>
        private static void StudentCommentClick(InventoryItem item)
        {
            // A new dialog is built on each call, and the static field then points at it so the
            // close handler dismisses this one.
            studentCommentDialog = new Dialog(globalContext);
            // Window features must be requested before SetContentView, which is why the feature
            // and flags are set first.
            studentCommentDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            studentCommentDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            studentCommentDialog.SetContentView(Resource.Layout.student_comment);
            // A transparent window background lets the layout's own background and shape show.
            studentCommentDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            studentCommentListView =
                (ExpandableListView)studentCommentDialog.FindViewById(Resource.Id.student_comment_list_view);

            // The comment adapter gets item ID 0 for the Room Comments row and the item's own ID
            // for other rows.
            studentCommentListAdapter = new InspectionReviewStudentCommentExpandableListAdapter(globalContext,
                communalRoomId, RoomType.Communal, item.InventoryItemID, review.Id);

            studentCommentListView.SetAdapter(studentCommentListAdapter);

            closeTextView = (TextView)studentCommentDialog.FindViewById(Resource.Id.close);
            // Each call creates a new dialog and a new close view, so only one handler is attached
            // to each.
            closeTextView.Click += CloseStudentCommentDialogTextViewClick;
            studentCommentDialog.Show();
        }

        /// <summary>
        /// Goes straight to the add-note dialog when the item has no notes. Otherwise it shows the
        /// note list with close and add buttons.
        /// </summary>
        private static void AddItemNoteClick(InventoryItem item)
        {
            // This first adapter is built to count the item's notes for the current review. A
            // group count of 0 skips the list dialog.
            conditionNoteListAdapter =
                new InspectionReviewConditionNoteExpandableListAdapter(globalContext, communalRoomId, RoomType.Communal,
                    item.InventoryItemID, review.Id);

            if (conditionNoteListAdapter.GroupCount == 0)
            {
                // With no notes the add-note dialog opens directly, and no list dialog is shown.
                AddTextViewClick(item);
            }
            else
            {
                conditionNoteDialog = new Dialog(globalContext);
                conditionNoteDialog.Window.RequestFeature(WindowFeatures.NoTitle);
                conditionNoteDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                conditionNoteDialog.SetContentView(Resource.Layout.condition_note);
                conditionNoteDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                conditionNoteListView =
                    (ExpandableListView)conditionNoteDialog.FindViewById(Resource.Id.condition_note_list_view);

                // A second adapter is built for the list view and replaces the one used for
                // counting.
                conditionNoteListAdapter =
                    new InspectionReviewConditionNoteExpandableListAdapter(globalContext, communalRoomId,
                        RoomType.Communal, item.InventoryItemID, review.Id);

                conditionNoteListView.SetAdapter(conditionNoteListAdapter);

                closeTextView = (TextView)conditionNoteDialog.FindViewById(Resource.Id.close);
                // Close dismisses through the static conditionNoteDialog, which now refers to this
                // dialog.
                closeTextView.Click += CloseTextViewClick;
                addTextView = (TextView)conditionNoteDialog.FindViewById(Resource.Id.add);
                // Add opens the add-note dialog on top of the list. Saving there then dismisses
                // both dialogs.
                addTextView.Click += (sender, args) => AddTextViewClick(item);
                conditionNoteDialog.Show();
            }
        }

        /// <summary>
        /// Takes a photo with the camera for the given slot from 1 to 3 and saves it as a WebP
        /// image with a small thumbnail. It does nothing when no camera is available, permission is
        /// refused, or the capture is cancelled and returns null.
        /// </summary>
        private static async System.Threading.Tasks.Task AddImage_Click(InventoryItem item, View view, int displayOrder)
        {
            // The file name depends only on item, review and room, not on the slot. All three
            // slots therefore use the same name when saved.
            String photoName = String.Format("P_{0}_{1}_{2}.jpg", item.InventoryItemID, review.Id, communalRoomId);

            try
            {
                // Both checks must pass. If either fails, the method returns without asking for
                // permission.
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Permission is checked first and requested only when it is not already
                    // granted.
                    var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                    }

                    // A refused request ends the method without saving anything.
                    if (status == PermissionStatus.Granted)
                    {
                        // The photo is stored under the InventoryPhoto directory with the shared
                        // name. PhotoSize.Medium asks the plugin for a reduced size before the
                        // image is compressed.
                        var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                            Directory = "InventoryPhoto",
                            Name = photoName
                        });

                        if (file != null)
                        {
                            // Quality 20 is used for the full image. The thumbnail is 40 by 40 at
                            // quality 10 and is what Bind decodes into the slots.
                            SavePhoto(new Photo()
                            {
                                InventoryItemId = item.InventoryItemID,
                                CommunalRoomId = communalRoomId,
                                ReviewId = review.Id,
                                FileName = photoName,
                                Caption = item.Name + " " + displayOrder.ToString(),
                                Timestamp = DateTime.Now,
                                DisplayOrder = displayOrder,
                                Image = BitmapHelpers.ImageToByteArray(file.Path, Bitmap.CompressFormat.Webp, 20),
                                Thumbnail = BitmapHelpers.ImageToByteArray(file.Path, Bitmap.CompressFormat.Webp, 10, 40, 40)
                            }, displayOrder);

                            // The media file is disposed only after both byte arrays have been
                            // read from its path.
                            file.Dispose();

                            // The list is invalidated and then changed so the group rows rebind
                            // and show the new thumbnail from the reloaded photos.
                            adapter.NotifyDataSetInvalidated();
                            adapter.NotifyDataSetChanged(); //To refresh the UI
                        }
                    }
                }
            }
            catch (Exception)
            {
                // throw; rethrows the same exception with its stack trace, so any failure reaches
                // the awaiting click lambda.
                throw;
            }
        }

        /// <summary>
        /// Inserts the photo, or updates the existing one in that slot, and then reloads the shared
        /// photo list. An existing slot is matched by item, display order and communal room.
        /// </summary>
        private static void SavePhoto(Photo photo, int order)
        {
            IInventoryPhotoConnector inventoryPhotoConnector = new InventoryPhotoConnector();
            IPhotoProvider photoProvider = new PhotoProvider(inventoryPhotoConnector);            
            // The photos list holds only this review's photos, so item, order and room are enough
            // to find the slot.
            var existingPhoto = photos.FirstOrDefault(t => t.InventoryItemId == photo.InventoryItemId && t.DisplayOrder == order && t.CommunalRoomId == photo.CommunalRoomId);
            if (existingPhoto == null)
            {
                // An empty slot gets a new photo record.
                photoProvider.InsertInventoryImage(photo);
            }
            else
            {
                // Reusing the existing Id turns the save into an overwrite of that slot.
                photo.Id = existingPhoto.Id;
                photoProvider.UpdateInventoryImage(photo);
            }
            // Reloading here updates the photos list before AddImage_Click rebinds the rows.
            UpdatePhotosCollection();
        }

        /// <summary>
        /// Opens a full-screen preview of the full-size photo in a slot. First throws when the slot
        /// is empty, and the catch below swallows that, so a long press on an empty slot does
        /// nothing.
        /// </summary>
        private static void AddPicture_LongClick(InventoryItem item, View view, int displayOrder)
        {
            try
            {
                // The list holds one room's photos, so item and order are enough to pick the slot.
                var photo = photos.First(t => t.InventoryItemId == item.InventoryItemID
                                                              && t.DisplayOrder == displayOrder);
                if (photo != null)
                {
                    imagePreviewDialog = new Dialog(globalContext);
                    imagePreviewDialog.Window.RequestFeature(WindowFeatures.NoTitle);
                    imagePreviewDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
                    imagePreviewDialog.SetContentView(Resource.Layout.image_preview);
                    imagePreviewDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                    closeTextView = (TextView)imagePreviewDialog.FindViewById(Resource.Id.close_preview);
                    closeTextView.Gravity = GravityFlags.Center;
                    closeTextView.Click += CloseImagePreviewClick;
                    previewImage = (ImageView)imagePreviewDialog.FindViewById(Resource.Id.imagepreview);
                    // The full Image bytes are decoded for the preview, not the thumbnail that
                    // Bind shows.
                    Bitmap bitmap = BitmapFactory.DecodeByteArray(photo.Image, 0, photo.Image.Length);
                    // DecodeByteArray returns null for bytes it cannot decode. The dialog then
                    // opens without an image and can be closed with the close text.
                    if (bitmap != null)
                    {
                        previewImage.SetImageBitmap(bitmap);
                        // Tapping the image also closes the preview.
                        previewImage.Click += CloseImagePreviewClick;
                    }

                    imagePreviewDialog.Show();
                }
            }
            catch (Exception)
            {
            }
        }

        private static void CloseStudentCommentDialogTextViewClick(object sender, EventArgs e)
        {
            // Dismisses the comment dialog that StudentCommentClick opened most recently.
            studentCommentDialog.Dismiss();
        }

        private static void CloseTextViewClick(object sender, EventArgs e)
        {
            // Dismisses the note list dialog that AddItemNoteClick opened most recently.
            conditionNoteDialog.Dismiss();
        }

        private static void CloseImagePreviewClick(object sender, EventArgs e)
        {
            // Dismisses the preview dialog that AddPicture_LongClick opened most recently.
            imagePreviewDialog.Dismiss();
        }

        private static void AddTextViewClick(InventoryItem item)
        {
            // Created locally because this method is static and cannot reach the instance's
            // configuration provider.
            var configurationProvider = new ConfigurationProvider();

            // A new add dialog is built on each call. The static field lets save and cancel
            // dismiss it.
            addConditionNoteDialog = new Dialog(globalContext);
            addConditionNoteDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            addConditionNoteDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            addConditionNoteDialog.SetContentView(Resource.Layout.condition_note_add);
            addConditionNoteDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            // For inspection type 4 the published checkbox is hidden, but its checked value is
            // still set from configuration and saved.
            if (inspectionTypeId == (int)Inspection.InspectionTypes.PreArrival)
            {
                // This local lookup hides the static publishedCheckBox only inside this block. The
                // static field is set from the same view a few lines below.
                CheckBox publishedCheckBox = (CheckBox)addConditionNoteDialog.FindViewById(Resource.Id.published);
                publishedCheckBox.Visibility = ViewStates.Invisible;
            }

            conditionNoteEditText = (EditText)addConditionNoteDialog.FindViewById(Resource.Id.condition_note_edit_text);
            publishedCheckBox = (CheckBox)addConditionNoteDialog.FindViewById(Resource.Id.published);
            // The default comes from the "ConditionNotePublishDefault" configuration.
            // Convert.ToBoolean gives false for null and throws on text that is not "true" or
            // "false".
            publishedCheckBox.Checked = System.Convert.ToBoolean(configurationProvider.GetConfiguration("ConditionNotePublishDefault"));

            saveTextView = (TextView)addConditionNoteDialog.FindViewById(Resource.Id.save);
            // The lambda reads the edit text and checkbox when save is tapped, not when it is
            // attached, so the typed text and the final checkbox state are saved.
            saveTextView.Click += (sender, args) => SaveTextViewClick(item, conditionNoteEditText.Text, publishedCheckBox.Checked);
            cancelTextView = (TextView)addConditionNoteDialog.FindViewById(Resource.Id.cancel);
            // Cancel closes only the add dialog. Any note list opened behind it stays open.
            cancelTextView.Click += CancelTextViewClick;
            addConditionNoteDialog.Show();
        }

        /// <summary>
        /// Saves a new condition note for the item and closes both note dialogs. The note text is
        /// stored exactly as entered, even when empty.
        /// </summary>
        private static void SaveTextViewClick(InventoryItem item, string note, bool published)
        {
            // The user ID comes from the "UserId" shared preference. When that preference is
            // missing, Convert.ToInt32 of null gives 0.
            var userId =
                System.Convert.ToInt32(PreferenceManager.GetDefaultSharedPreferences(globalContext)
                    .GetString("UserId", null));

            IInventoryItemConditionNoteConnector inventoryItemConditionNoteConnector =
                new InventoryItemConditionNoteConnector();

            var inventoryItemConditionNoteProvider =
                new InventoryItemConditionNoteProvider(inventoryItemConditionNoteConnector);

            // The note is tied to this review, room and item. Because its ReviewId matches the
            // current review, Bind then shows the red note icon for the item.
            var inventoryItemConditionNote = new InventoryItemConditionNote();
            inventoryItemConditionNote.InventoryItemId = item.InventoryItemID;
            inventoryItemConditionNote.CommunalRoomId = communalRoomId;
            inventoryItemConditionNote.Note = note;
            inventoryItemConditionNote.Published = published;
            inventoryItemConditionNote.CreationUser = userId;
            inventoryItemConditionNote.ReviewId = review.Id;

            // The insert happens before either dialog is dismissed.
            inventoryItemConditionNoteProvider.InsertConditionNote(inventoryItemConditionNote);

            addConditionNoteDialog.Dismiss();
            // The list dialog may never have been opened when the item had no notes, so it is
            // closed only if it exists.
            conditionNoteDialog?.Dismiss();
        }

        private static void CancelTextViewClick(object sender, EventArgs e)
        {
            // Only the add dialog is closed, and nothing is saved.
            addConditionNoteDialog.Dismiss();
        }

        /// <summary>
        /// Picking the stored condition again only deletes this review's change record. Picking any
        /// other condition replaces the record with one going from the stored value to Unspecified
        /// and highlights it in red. The other four click handlers follow the same pattern.
        /// </summary>
        private static void UnspecifiedConditionClick(InventoryItem item, View view)
        {
            // This handler is static and has no ViewHolder, so it looks up the condition views in
            // the tapped row itself.
            var itemName = (TextView)view.FindViewById(Resource.Id.item_name);
            var unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecified_condition);
            var newCondition = (TextView)view.FindViewById(Resource.Id.new_condition);
            var goodCondition = (TextView)view.FindViewById(Resource.Id.good_condition);
            var poorCondition = (TextView)view.FindViewById(Resource.Id.poor_condition);
            var replaceCondition = (TextView)view.FindViewById(Resource.Id.replace_condition);
            // All labels are reset to plain grey and the name to black first, so only the marks
            // set below remain.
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

            if (item.ConditionID == (int)ConditionId.Unspecified)
            {
                itemName.SetTextColor(Color.Black);
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                var underlinedText = new UnderlineSpan();
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                unspecifiedCondition.SetTextColor(Color.Rgb(63, 63, 63));
                unspecifiedCondition.TextFormatted = text;
                var conditionProvider = new ConditionProvider();
                // Delete runs before Create in the else branch, so each item keeps at most one
                // change record per review.
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
            }
            else
            {
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
                // The record stores the item's stored ConditionID as the old value and Unspecified
                // as the new one. Bind later reads an updated condition for the same room, review
                // and item.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID, item.ConditionID,
                    (int)ConditionId.Unspecified);

                var underlinedText = new UnderlineSpan();
                var text =
                    new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Unspecified));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                unspecifiedCondition.SetTextColor(Color.Rgb(191, 0, 15));
                unspecifiedCondition.TextFormatted = text;

                // For an item stored as Good, this gives a record from Good to Unspecified, a red
                // underlined Unspecified, a grey underlined Good and a red item name.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }
        }

        /// <summary>
        /// The same steps as UnspecifiedConditionClick, aimed at New.
        /// </summary>
        private static void NewConditionClick(InventoryItem item, View view)
        {
            // Looks up the tapped row's views, as UnspecifiedConditionClick does.
            var itemName = (TextView)view.FindViewById(Resource.Id.item_name);
            var unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecified_condition);
            var newCondition = (TextView)view.FindViewById(Resource.Id.new_condition);
            var goodCondition = (TextView)view.FindViewById(Resource.Id.good_condition);
            var poorCondition = (TextView)view.FindViewById(Resource.Id.poor_condition);
            var replaceCondition = (TextView)view.FindViewById(Resource.Id.replace_condition);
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

            // Tapping New on an item stored as New removes this review's record and leaves New
            // underlined in dark grey.
            if (item.ConditionID == (int)ConditionId.New)
            {
                itemName.SetTextColor(Color.Black);
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                var underlinedText = new UnderlineSpan();
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                newCondition.SetTextColor(Color.Rgb(63, 63, 63));
                newCondition.TextFormatted = text;
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
            }
            else
            {
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id,
                    item.InventoryItemID);
                // The record goes from the stored ConditionID to New, after the delete above has
                // cleared any earlier one.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID, item.ConditionID,
                    (int)ConditionId.New);

                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                newCondition.SetTextColor(Color.Rgb(191, 0, 15));
                newCondition.TextFormatted = text;

                // For an item stored as Poor, Poor ends up grey and underlined beside a red New.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(
                                ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }
        }

        /// <summary>
        /// The same steps as UnspecifiedConditionClick, aimed at Good.
        /// </summary>
        private static void GoodConditionClick(InventoryItem item, View view)
        {
            // Looks up the tapped row's views, as the other condition handlers do.
            var itemName = (TextView)view.FindViewById(Resource.Id.item_name);
            var unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecified_condition);
            var newCondition = (TextView)view.FindViewById(Resource.Id.new_condition);
            var goodCondition = (TextView)view.FindViewById(Resource.Id.good_condition);
            var poorCondition = (TextView)view.FindViewById(Resource.Id.poor_condition);
            var replaceCondition = (TextView)view.FindViewById(Resource.Id.replace_condition);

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

            // Tapping the stored condition undoes the change. The name goes back to black and the
            // history record is deleted.
            if (item.ConditionID == (int)ConditionId.Good)
            {
                itemName.SetTextColor(Color.Black);
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                var underlinedText = new UnderlineSpan();
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                goodCondition.SetTextColor(Color.Rgb(63, 63, 63));
                goodCondition.TextFormatted = text;
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
            }
            else
            {
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
                // The record goes from the stored ConditionID to Good, so the stored value is kept
                // as the old value.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID, item.ConditionID,
                    (int)ConditionId.Good);

                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                goodCondition.SetTextColor(Color.Rgb(191, 0, 15));
                goodCondition.TextFormatted = text;

                // For an item stored as Replace, Replace stays underlined in grey next to the red
                // Good.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(
                                ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }
        }

        /// <summary>
        /// The same steps as UnspecifiedConditionClick, aimed at Poor.
        /// </summary>
        private static void PoorConditionClick(InventoryItem item, View view)
        {
            // Looks up the tapped row's views, as the other condition handlers do.
            var itemName = (TextView)view.FindViewById(Resource.Id.item_name);
            var unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecified_condition);
            var newCondition = (TextView)view.FindViewById(Resource.Id.new_condition);
            var goodCondition = (TextView)view.FindViewById(Resource.Id.good_condition);
            var poorCondition = (TextView)view.FindViewById(Resource.Id.poor_condition);
            var replaceCondition = (TextView)view.FindViewById(Resource.Id.replace_condition);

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

            // Picking Poor on an item already stored as Poor only removes this review's record.
            if (item.ConditionID == (int)ConditionId.Poor)
            {
                itemName.SetTextColor(Color.Black);
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                var underlinedText = new UnderlineSpan();
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                poorCondition.SetTextColor(Color.Rgb(63, 63, 63));
                poorCondition.TextFormatted = text;
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
            }
            else
            {
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id,
                    item.InventoryItemID);
                // The record goes from the stored ConditionID to Poor.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID, item.ConditionID,
                    (int)ConditionId.Poor);

                var underlinedText = new UnderlineSpan();
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                poorCondition.SetTextColor(Color.Rgb(191, 0, 15));
                poorCondition.TextFormatted = text;

                // For an item stored as New, New stays underlined in grey next to the red Poor.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(
                                ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Replace:
                        var replaceItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                        replaceItemText.SetSpan(underlinedText, 0, replaceItemText.Length(), 0);
                        replaceCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        replaceCondition.TextFormatted = replaceItemText;
                        break;
                }
            }
        }

        /// <summary>
        /// The same steps as UnspecifiedConditionClick, aimed at Replace.
        /// </summary>
        private static void ReplaceConditionClick(InventoryItem item, View view)
        {
            // Looks up the tapped row's views, as the other condition handlers do.
            var itemName = (TextView)view.FindViewById(Resource.Id.item_name);
            var unspecifiedCondition = (TextView)view.FindViewById(Resource.Id.unspecified_condition);
            var newCondition = (TextView)view.FindViewById(Resource.Id.new_condition);
            var goodCondition = (TextView)view.FindViewById(Resource.Id.good_condition);
            var poorCondition = (TextView)view.FindViewById(Resource.Id.poor_condition);
            var replaceCondition = (TextView)view.FindViewById(Resource.Id.replace_condition);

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

            // Picking Replace on an item already stored as Replace only removes this review's
            // record.
            if (item.ConditionID == (int)ConditionId.Replace)
            {
                itemName.SetTextColor(Color.Black);
                var text = new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                var underlinedText = new UnderlineSpan();
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                replaceCondition.SetTextColor(Color.Rgb(63, 63, 63));
                replaceCondition.TextFormatted = text;
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
            }
            else
            {
                var conditionProvider = new ConditionProvider();
                conditionProvider.DeleteInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID);
                // The record goes from the stored ConditionID to Replace.
                conditionProvider.CreateInventoryItemConditionHistory(RoomType.Communal, communalRoomId,
                    review.Id, item.InventoryItemID, item.ConditionID,
                    (int)ConditionId.Replace);

                var underlinedText = new UnderlineSpan();
                var text =
                    new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Replace));
                itemName.SetTextColor(Color.Rgb(191, 0, 15));
                text.SetSpan(underlinedText, 0, text.Length(), 0);
                replaceCondition.SetTextColor(Color.Rgb(191, 0, 15));
                replaceCondition.TextFormatted = text;

                // For an item stored as Good, Good stays underlined in grey next to the red
                // Replace.
                switch (item.ConditionID)
                {
                    case (int)ConditionId.Unspecified:
                        var unspecifiedItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(
                                ConditionId.Unspecified));
                        unspecifiedItemText.SetSpan(underlinedText, 0, unspecifiedItemText.Length(), 0);
                        unspecifiedCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        unspecifiedCondition.TextFormatted = unspecifiedItemText;
                        break;
                    case (int)ConditionId.New:
                        var newItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.New));
                        newItemText.SetSpan(underlinedText, 0, newItemText.Length(), 0);
                        newCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        newCondition.TextFormatted = newItemText;
                        break;
                    case (int)ConditionId.Good:
                        var goodItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Good));
                        goodItemText.SetSpan(underlinedText, 0, goodItemText.Length(), 0);
                        goodCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        goodCondition.TextFormatted = goodItemText;
                        break;
                    case (int)ConditionId.Poor:
                        var poorItemText =
                            new SpannableString(conditionDescriptions.GetConditionDescription(ConditionId.Poor));
                        poorItemText.SetSpan(underlinedText, 0, poorItemText.Length(), 0);
                        poorCondition.SetTextColor(Color.Rgb(145, 145, 145));
                        poorCondition.TextFormatted = poorItemText;
                        break;
                }
            }
        }

        /// <summary>
        /// Opens NewAction for an inventory item action with the review, room, item and inspection
        /// context. The intent is built and started on a background thread, and the fade transition
        /// is posted back to the UI thread.
        /// </summary>
        private static void ActionClick(InventoryItemAction action, InventoryItem item)
        {
            new Thread(() =>
            {
                var i = new Intent();
                // The review Id is sent as a string, while the room, action and item IDs are sent
                // as ints, so NewAction must read each extra with the matching type.
                i.PutExtra("reviewId", System.Convert.ToString(review.Id));
                i.PutExtra("communalRoomId", communalRoomId);
                // review.Room was attached in the constructor, so this is the residential room's
                // Id.
                i.PutExtra("residentialRoomId", review.Room.Id);
                i.PutExtra("roomType", "Communal");
                i.PutExtra("inventoryItemActionId", action.InventoryItemActionId);
                i.PutExtra("inventoryItemId", item.InventoryItemID);
                i.PutExtra("studentName", studentName);
                i.PutExtra("inspectionTypeId", inspectionTypeId);
                // NewTask is set because the activity is launched through the shared context.
                i.AddFlags(ActivityFlags.NewTask);
                i.SetClass(globalContext, typeof(NewAction));
                globalContext.StartActivity(i);
                // The transition override is posted after StartActivity, so it applies to the
                // activity just started.
                globalContext.RunOnUiThread(() =>
                {
                    globalContext.OverridePendingTransition(Resource.Animation.abc_fade_in,
                        Resource.Animation.abc_fade_out);
                });
            }).Start();
        }

        /// <summary>
        /// Opens AdhocCharge with no item or task, so the new charge is a room-level one.
        /// </summary>
        private static void AdhocActionClick(object sender, EventArgs e)
        {
            // Sends no item, action or task extras, which leaves AdhocCharge with only review,
            // room and inspection context.
            var i = new Intent();
            i.PutExtra("reviewId", System.Convert.ToString(review.Id));
            i.PutExtra("residentialRoomId", review.Room.Id);
            i.PutExtra("communalRoomId", communalRoomId);
            i.PutExtra("roomType", "Communal");
            i.PutExtra("inspectionTypeId", inspectionTypeId);
            i.AddFlags(ActivityFlags.NewTask);
            i.SetClass(globalContext, typeof(AdhocCharge));
            globalContext.StartActivity(i);
            globalContext.RunOnUiThread(() =>
            {
                globalContext.OverridePendingTransition(Resource.Animation.abc_fade_in,
                    Resource.Animation.abc_fade_out);
            });
        }

        /// <summary>
        /// Opens AdhocCharge for a new charge on a given item. The action ID goes in under the key
        /// "InventoryItemActionId", capitalised unlike the "inventoryItemActionId" key that
        /// ActionClick uses.
        /// </summary>
        private static void AdhocActionClick(int inventoryItemActionId, int inventoryItemId)
        {
            var i = new Intent();
            i.PutExtra("reviewId", System.Convert.ToString(review.Id));
            i.PutExtra("residentialRoomId", review.Room.Id);
            i.PutExtra("communalRoomId", communalRoomId);
            // An item's add row passes its group item's InventoryItemActionId here. The Other
            // Actions add row with tasks passes the sentinel group's values.
            i.PutExtra("InventoryItemActionId", inventoryItemActionId);
            i.PutExtra("inventoryItemId", inventoryItemId);
            i.PutExtra("roomType", "Communal");
            i.PutExtra("inspectionTypeId", inspectionTypeId);
            i.AddFlags(ActivityFlags.NewTask);
            i.SetClass(globalContext, typeof(AdhocCharge));
            globalContext.StartActivity(i);
            globalContext.RunOnUiThread(() =>
            {
                globalContext.OverridePendingTransition(Resource.Animation.abc_fade_in,
                    Resource.Animation.abc_fade_out);
            });
        }

        /// <summary>
        /// Opens AdhocCharge to edit an existing task, identified by the Guid parsed from the row.
        /// </summary>
        private static void AdhocActionClick(System.Guid taskId)
        {
            var i = new Intent();
            i.PutExtra("reviewId", System.Convert.ToString(review.Id));
            i.PutExtra("residentialRoomId", review.Room.Id);
            i.PutExtra("communalRoomId", communalRoomId);
            i.PutExtra("roomType", "Communal");
            // taskId is sent as the string form of the Guid that was parsed from the row's
            // TaskDescription.
            i.PutExtra("taskId", System.Convert.ToString(taskId));
            i.PutExtra("inspectionTypeId", inspectionTypeId);
            i.AddFlags(ActivityFlags.NewTask);
            i.SetClass(globalContext, typeof(AdhocCharge));
            globalContext.StartActivity(i);
            globalContext.RunOnUiThread(() =>
            {
                globalContext.OverridePendingTransition(Resource.Animation.abc_fade_in,
                    Resource.Animation.abc_fade_out);
            });
        }

        /// <summary>
        /// Returns a new collection sorted by Name with the default string comparer. The input
        /// collection is left as it was.
        /// </summary>
        private static Collection<InventoryItemAction> SortCombinedActions(Collection<InventoryItemAction> subActions)
        {
            // A new collection is built, so the caller gets a sorted copy and the input keeps its
            // order.
            Collection<InventoryItemAction> sortedAction = new Collection<InventoryItemAction>();
            // OrderBy is a stable sort, so actions with equal names keep their input order. The
            // default string comparer follows the current culture, so the order can vary with the
            // device language.
            foreach (var action in subActions.ToList().OrderBy(o => o.Name).ToList())
            {
                sortedAction.Add(action);
            }

            return sortedAction;
        }
    }
}
