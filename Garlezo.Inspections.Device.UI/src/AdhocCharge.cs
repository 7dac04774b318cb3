/*
 * Lets the user add or edit a chargeable action for a room, or for one inventory item in it, as
 * part of an inspection review. The intent sets the mode: a non-empty taskId loads that task,
 * wires Apply to the edit path and Remove to deletion, and otherwise Apply creates a new task,
 * charge entry and custom action. Price and quantity are kept in chargeValue and chargeQuantity.
 * OnCreate seeds them, the entry dialogs and Do Not Charge change them, DisplayCharge shows them
 * and the save paths write them out. Saving runs on a thread-pool thread behind a progress
 * overlay, then returns to the previous screen through base.OnBackPressed on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidHUD;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// SensorLandscape keeps the screen in landscape, letting the sensor choose which way up.
    /// </summary>
    [Activity(Theme = "@style/Theme.Generic",
              ScreenOrientation = ScreenOrientation.SensorLandscape)]
    public class AdhocCharge : Activity
    {

        #region [ Variables ]

        //========================================================================
        #region [ Providers ]
        //========================================================================

        readonly IChargeProvider chargeProvider;
        readonly IInventoryItemProvider inventoryItemProvider;
        readonly ITaskProvider taskProvider;
        readonly IActionProvider actionProvider;
        readonly IConfigurationProvider configurationProvider;

        #endregion

        ///========================================================================
        #region [ Session Data ]
        //========================================================================

        int roomId, residentialRoomId, communalRoomId, inventoryItemId;
        /// <summary>
        /// Parsed from the intent and passed unchanged to every task and charge call.
        /// </summary>
        Guid reviewId;
        /// <summary>
        /// Starting price for a new action, and the value restored on each OnCreate before an
        /// edited task overrides it.
        /// </summary>
        readonly decimal defaultMinAmount = 0.00m;
        /// <summary>
        /// Unit price shared by OnCreate, the entry dialog, Do Not Charge, DisplayCharge and both
        /// save paths.
        /// </summary>
        decimal chargeValue;
        /// <summary>
        /// Quantity, starting at 1. The OK handler turns an entered 0 or an unparsable entry into
        /// 1.
        /// </summary>
        int chargeQuantity;
        /// <summary>
        /// Holds only the most recently built entry dialog, which the OK and Cancel handlers
        /// dismiss.
        /// </summary>
        Dialog enterValueDialog;
        /// <summary>
        /// Guid.Empty means a new action is being added, and any other value is the task being
        /// edited.
        /// </summary>
        Guid taskId;
        string roomType;
        string currencySymbol;
        Spinner spinner;

        /// <summary>
        /// Index-aligned with the spinner entries, so a spinner position can index this list
        /// directly.
        /// </summary>
        Collection<InventoryItem> items;

        #endregion

        ///========================================================================
        #region [ TextView ]
        //========================================================================
        TextView enterValueText;
        TextView enterValueEditText;
        TextView enterQuantityEditText;
        TextView enterQuantityText;
        TextView quantityText;

        TextView numberStaticText;

        TextView okChargeText;
        TextView cancelChargeText;
        TextView chargeText;
        TextView doNotChargeText;
        TextView cancelText;
        TextView removeText;
        TextView applyText;
        TextView titleValidationText;
        TextView enterChargeText;

        

        EditText titleEditText;
        EditText descriptionEditText;
        #endregion
        #endregion
        
        /// <summary>
        /// Providers are created directly here, and the currency symbol is fixed for every amount
        /// shown.
        /// </summary>
        public AdhocCharge()
        {
            chargeProvider = new ChargeProvider();
            inventoryItemProvider = new InventoryItemProvider();
            taskProvider = new TaskProvider();
            actionProvider = new ActionProvider();
            configurationProvider = new ConfigurationProvider();
            currencySymbol = "£";
        }

        /// <summary>
        /// Shows the closing overlay, then leaves. Paths that call base.OnBackPressed directly skip
        /// this overlay.
        /// </summary>
        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Closing Action");
            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Must run first, because the item list and BindTextViews both use the room ids and
            // inventoryItemId read from the intent.
            BindSessionData();

            // The layout must be set before any FindViewById call, BindTextViews included.
            SetContentView(Resource.Layout.AdhocCharge);
            // Clears any progress overlay still showing once the layout is in place.
            AndHUD.Shared.Dismiss(this);

            BindTextViews();
            titleEditText = (EditText)FindViewById(Resource.Id.titleEditText);
            descriptionEditText = (EditText)FindViewById(Resource.Id.descriptionEditText);
            spinner = (Spinner)FindViewById(Resource.Id.inventoryItemSpinner);

            // The first entry, InventoryItemID 0, puts the action on the room rather than an item.
            items = roomType == "Communal" ? inventoryItemProvider.GetByCommunalRoomId(communalRoomId) : inventoryItemProvider.GetByResidentialRoomId(residentialRoomId);
            items.Insert(0, new InventoryItem { Name = "Room" });
            // Names are added in the same order as items, keeping spinner position and list index
            // in step.
            spinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.SpinnerLayout, items.Select(i => i.Name).ToArray());

            chargeValue = defaultMinAmount;
            chargeQuantity = 1;

            // Edit mode replaces the defaults with the stored task's text, amount, quantity and
            // item.
            if (taskId != Guid.Empty)
            {
                var task = taskProvider.GetByTaskId(taskId);
                titleEditText.Text = task.Title;
                descriptionEditText.Text = task.Description;
                chargeValue = task.Amount;
                chargeQuantity = task.Quantity;
                // A task with no item maps to 0, which selects the Room entry below.
                inventoryItemId = task.InventoryItemID ?? 0;

                // The edit save reads the title and description from the views when it runs, not
                // from arguments.
                applyText.Click += (a, b) => ApplyTextClick();
                removeText.Click += RemoveTextClick;
            }
            else
            {
                // Invisible rather than Gone, so Remove keeps its space in the layout.
                removeText.Visibility = ViewStates.Invisible;
                // The lambda reads both fields when Apply is tapped, so later typing is included.
                applyText.Click += (a, b) => ApplyTextClick(descriptionEditText.Text, titleEditText.Text);
            }

            // FindIndex gives -1 for an id not in this room's list, and Math.Max turns that into
            // 0, so the Room entry is chosen. An id that is in the list, at position 3 for
            // example, selects position 3.
            spinner.SetSelection(Math.Max(0, items.ToList().FindIndex(i => i.InventoryItemID == inventoryItemId)));
            // Invariant culture keeps the digits free of locale formatting.
            quantityText.Text = chargeQuantity.ToString(CultureInfo.InvariantCulture);
            DisplayCharge();

            // Tapping the charge amount or the enter-value label opens the same price-and-quantity
            // dialog.
            chargeText.Click += EnterValueTextClick;
            enterValueText.Click += EnterValueTextClick;
            enterQuantityText.Click += EnterQuantityTextClick;
            doNotChargeText.Click += DoNotChargeTextClick;
            cancelText.Click += CancelTextClick;
        }

        #region [ UI ]

        #region [ Binding ]

        /// <summary> Get data from intent </summary>
        private void BindSessionData()
        {
            roomType = Intent.GetStringExtra("roomType");
            // Guid.Parse throws if the reviewId extra is missing or malformed.
            reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            // A missing or empty taskId puts the screen into new-action mode.
            taskId = !string.IsNullOrEmpty((Intent.GetStringExtra("taskId"))) ? Guid.Parse(Intent.GetStringExtra("taskId")) : Guid.Empty;

            // Only the room id that matches roomType is set. For any other roomType every room id
            // stays 0.
            switch (roomType)
            {
                case "Residential":
                    roomId = Intent.GetIntExtra("residentialRoomId", 0);
                    residentialRoomId = roomId;
                    break;
                case "Communal":
                    roomId = Intent.GetIntExtra("communalRoomId", 0);
                    communalRoomId = roomId;
                    break;
            }
            // Defaults to 0, the Room entry, when the caller passes no item.
            inventoryItemId = Intent.GetIntExtra("inventoryItemId", 0);
        }

        /// <summary> Get TextViews </summary>
        private void BindTextViews()
        {
            chargeText = (TextView)FindViewById(Resource.Id.chargeText);

            enterValueText = (TextView)FindViewById(Resource.Id.enterValueText);

            doNotChargeText = (TextView)FindViewById(Resource.Id.doNotChargeText);
            cancelText = (TextView)FindViewById(Resource.Id.cancelText);
            removeText = (TextView)FindViewById(Resource.Id.removeText);
            applyText = (TextView)FindViewById(Resource.Id.applyText);

            titleValidationText = (TextView)FindViewById(Resource.Id.titleValidationText);

            quantityText = (TextView)FindViewById(Resource.Id.quantityText);
            enterQuantityText = (TextView)FindViewById(Resource.Id.enterQuantityText);

            numberStaticText = (TextView)FindViewById(Resource.Id.numberStaticText);

            /// Set some text on loading
            numberStaticText.Text = inventoryItemProvider.GetInventoryItemNumberInRoom(residentialRoomId, communalRoomId, inventoryItemId);
        }

        /// <summary> Apply Text Click Event (NEW) </summary>
        private void ApplyTextClick(string actionDescription, string title)
        {
            /// Check that title is not empty
            if (string.IsNullOrEmpty(titleEditText.Text))
            {
                // Shows the validation message and leaves Apply clickable so the user can retry.
                titleValidationText.Visibility = ViewStates.Visible;
                return;
            }

            // Disabled before the work is queued, so a second tap cannot queue a second save.
            applyText.Clickable = false;

            AndHUD.Shared.Show(this, "Saving Action");
            // The save runs off the UI thread, and the overlay stays up until the screen is left.
            ThreadPool.QueueUserWorkItem(x => ApplyAction(actionDescription, title));
        }

        private void ApplyAction(string actionDescription, string title)
        {
            // The spinner position indexes items directly because of how the adapter was built.
            InventoryItem item = items[spinner.SelectedItemPosition];

            // The keyboard is hidden on the UI thread.
            InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
            RunOnUiThread(() => imm.HideSoftInputFromWindow(titleEditText.WindowToken, 0));
            
            // One id past the current maximum links the new task to its custom action. For
            // example, a maximum of 41 gives 42 to both.
            int maxActionId = actionProvider.GetMaxId() + 1;

            switch (roomType)
            {
                case "Residential":
                    // The Room entry stores the task with no item (null), while CreateCustomAction
                    // still receives its id of 0.
                    if (item.InventoryItemID == 0 && !string.IsNullOrEmpty(titleEditText.Text))
                    {
                        Guid newTaskId = taskProvider.AddTaskToReview(reviewId, maxActionId, actionDescription, title, null, RoomType.Residential, roomId, true);
                        chargeProvider.CreateChargeEntry(newTaskId, title, actionDescription, chargeValue, chargeQuantity, reviewId);
                        actionProvider.CreateCustomAction(title, item.InventoryItemID, maxActionId);
                        RunOnUiThread(() =>
                        {
                            // Returning goes through the UI thread and calls the base method, so
                            // no "Closing Action" overlay appears.
                            base.OnBackPressed();
                        });
                    }
                    else if (item.InventoryItemID != 0 && !string.IsNullOrEmpty(titleEditText.Text))
                    {
                        Guid newTaskId = taskProvider.AddTaskToReview(reviewId, maxActionId, actionDescription, title, item.InventoryItemID, RoomType.Residential, roomId, true);
                        chargeProvider.CreateChargeEntry(newTaskId, title, actionDescription, chargeValue, chargeQuantity, reviewId);
                        actionProvider.CreateCustomAction(title, item.InventoryItemID, maxActionId);
                        RunOnUiThread(() =>
                        {
                            base.OnBackPressed();
                        });
                    }
                    break;
                // Mirrors the Residential branches, with RoomType.Communal and the communal room
                // id.
                case "Communal":
                    if (item.InventoryItemID == 0 && !string.IsNullOrEmpty(titleEditText.Text))
                    {
                        Guid newTaskId = taskProvider.AddTaskToReview(reviewId, maxActionId, actionDescription, title, null, RoomType.Communal, roomId, true);
                        chargeProvider.CreateChargeEntry(newTaskId, title, actionDescription, chargeValue, chargeQuantity, reviewId);
                        actionProvider.CreateCustomAction(title, item.InventoryItemID, maxActionId);
                        RunOnUiThread(() =>
                        {
                            base.OnBackPressed();
                        });
                    }
                    else if (item.InventoryItemID != 0 && !string.IsNullOrEmpty(titleEditText.Text))
                    {
                        Guid newTaskId = taskProvider.AddTaskToReview(reviewId, maxActionId, actionDescription, title, item.InventoryItemID, RoomType.Communal, roomId, true);
                        chargeProvider.CreateChargeEntry(newTaskId, title, actionDescription, chargeValue, chargeQuantity, reviewId);
                        actionProvider.CreateCustomAction(title, item.InventoryItemID, maxActionId);
                        RunOnUiThread(() =>
                        {
                            base.OnBackPressed();
                        });
                    }
                    break;
            }
        }

        /// <summary> Apply Text Click Event (EDIT) </summary>
        private void ApplyTextClick()
        {
            /// Check that title is not empty
            if (string.IsNullOrEmpty(titleEditText.Text))
            {
                titleValidationText.Visibility = ViewStates.Visible;
                return;
            }

            applyText.Clickable = false;

            AndHUD.Shared.Show(this, "Saving Action");
            ThreadPool.QueueUserWorkItem(x => ApplyAction());
        }

        private void ApplyAction()
        {
            // The item is read from the current spinner position, so an edit can move the task to
            // another item or back to the room.
            InventoryItem item = items[spinner.SelectedItemPosition];

            if (item.InventoryItemID == 0 && !string.IsNullOrEmpty(titleEditText.Text))
            {
                // The existing taskId is kept, and the charge entry is updated by that same taskId
                // rather than recreated.
                taskProvider.EditTaskForReview(taskId, reviewId, descriptionEditText.Text, titleEditText.Text, null, true);
                chargeProvider.EditChargeEntry(taskId, titleEditText.Text, descriptionEditText.Text, chargeValue, chargeQuantity, reviewId);
                RunOnUiThread(() =>
                {
                    base.OnBackPressed();
                });
            }
            else if (item.InventoryItemID != 0 && !string.IsNullOrEmpty(titleEditText.Text))
            {
                taskProvider.EditTaskForReview(taskId, reviewId, descriptionEditText.Text, titleEditText.Text, item.InventoryItemID, true);
                chargeProvider.EditChargeEntry(taskId, titleEditText.Text, descriptionEditText.Text, chargeValue, chargeQuantity, reviewId);
                RunOnUiThread(() =>
                {
                    base.OnBackPressed();
                });

            }
        }

        /// <summary> Remove Text Click Event </summary>
        private void RemoveTextClick(object sender, EventArgs e)
        {
            // The overlay is shown before the blocking removal, and the screen is left once it
            // finishes.
            AndHUD.Shared.Show(this, "Removing Action");

            // Removal runs on its own thread and is waited for, so the inspection screen reloads
            // without the task. Any failure is never reported back to the user.
            var removeThread = new Thread(() => { taskProvider.RemoveByTaskId(taskId); });
            removeThread.Start();
            removeThread.Join();
            base.OnBackPressed();
        }

        /// <summary> Cancel Text Click Event </summary>
        private void CancelTextClick(object sender, EventArgs e)
        {
            // Goes through this class's OnBackPressed, so the closing overlay is shown.
            OnBackPressed();
        }

        /// <summary> Do not Charge Text Click (EVENT) </summary>
        private void DoNotChargeTextClick(object sender, EventArgs e)
        {
            // Only the price is zeroed and the quantity is kept, so the amount shown becomes
            // £0.00.
            chargeValue = 0.00m;
            DisplayCharge();
        }

        private void EnterValueTextClick(object sender, EventArgs e)
        {
            // A new dialog is built on every tap, and the field then points at it.
            enterValueDialog = new Dialog(this);
            enterValueDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            enterValueDialog.Window.SetFlags(WindowManagerFlags.LayoutInScreen, WindowManagerFlags.LayoutInScreen);
            enterValueDialog.SetContentView(Resource.Layout.EnterValueDialog);
            enterValueDialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            enterChargeText = (TextView)enterValueDialog.FindViewById(Resource.Id.enterChargeText);
            // Builds a label such as "Enter Price (£)" from the fixed currency symbol.
            enterChargeText.Text = "Enter Price (" + currencySymbol + ")";

            enterValueEditText = (EditText)enterValueDialog.FindViewById(Resource.Id.chargeValueEditText);

            enterChargeText.Visibility = ViewStates.Visible;
            enterValueEditText.Visibility = ViewStates.Visible;


            //Default value unless one's already been set
            enterValueEditText.Text = chargeValue.ToString("#0.00");

            enterQuantityEditText = (EditText)enterValueDialog.FindViewById(Resource.Id.quantityEditText);
            // A stored quantity of 0 is shown as 1. Other values are formatted with en-GB culture.
            enterQuantityEditText.Text = chargeQuantity == 0 ? "1" : chargeQuantity.ToString(new CultureInfo("en-GB", false));

            okChargeText = (TextView)enterValueDialog.FindViewById(Resource.Id.okChargeText);
            // Handlers are attached to this dialog's own views, so each new dialog has one set.
            okChargeText.Click += OkChargeTextClick;
            cancelChargeText = (TextView)enterValueDialog.FindViewById(Resource.Id.cancelText);
            cancelChargeText.Click += CancelChargeTextClick;

            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out));

            enterValueDialog.Show();
        }

        private void EnterQuantityTextClick(object sender, EventArgs e)
        {
            enterValueDialog = new Dialog(this);
            enterValueDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            enterValueDialog.Window.SetFlags(WindowManagerFlags.LayoutInScreen, WindowManagerFlags.LayoutInScreen);
            enterValueDialog.SetContentView(Resource.Layout.EnterValueDialog);
            enterValueDialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            enterChargeText = (TextView)enterValueDialog.FindViewById(Resource.Id.enterChargeText);

            enterValueEditText = (EditText)enterValueDialog.FindViewById(Resource.Id.chargeValueEditText);

            // Quantity-only mode hides the price label and field. The price field is still filled
            // in so that OK parses the current price back.
            enterChargeText.Visibility = ViewStates.Invisible;
            enterValueEditText.Visibility = ViewStates.Invisible;


            //Default value unless one's already been set
            enterValueEditText.Text = chargeValue.ToString("#0.00");

            // The quantity field is prefilled the same way as in the price dialog.
            enterQuantityEditText = (EditText)enterValueDialog.FindViewById(Resource.Id.quantityEditText);
            enterQuantityEditText.Text = chargeQuantity == 0 ? "1" : chargeQuantity.ToString(new CultureInfo("en-GB", false));

            okChargeText = (TextView)enterValueDialog.FindViewById(Resource.Id.okChargeText);
            okChargeText.Click += OkChargeTextClick;
            cancelChargeText = (TextView)enterValueDialog.FindViewById(Resource.Id.cancelText);
            cancelChargeText.Click += CancelChargeTextClick;

            RunOnUiThread(() => OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out));

            enterValueDialog.Show();
        }

        /// <summary> Ok Charge Text Click Event </summary>
        private void OkChargeTextClick(object sender, EventArgs e)
        {
            // A blank price keeps the dialog open when the price field is visible. In
            // quantity-only mode the field is hidden, so this check is skipped.
            if (enterValueEditText.Visibility == ViewStates.Visible && string.IsNullOrEmpty(enterValueEditText.Text.Trim()))
                return;

            int quantity;
            // A parsed 0 is raised to 1. If parsing fails, quantity is left at 0, which is raised
            // to 1 as well.
            int.TryParse(enterQuantityEditText.Text.Trim(), out quantity);
            quantity = (quantity == 0) ? 1 : quantity;

            // TryParse writes straight into chargeValue and sets it to 0 when the text does not
            // parse. For example, "12.5" gives 12.5 and "abc" gives 0. In quantity-only mode the
            // prefilled text parses back to the current price.
            decimal.TryParse(enterValueEditText.Text.Trim(), out chargeValue);

            // The new quantity is stored and shown before DisplayCharge recomputes the total.
            chargeQuantity = quantity;
            quantityText.Text = quantity.ToString(new CultureInfo("en-GB", false));

            DisplayCharge();

            // The dialog closes only after both values are stored and displayed.
            enterValueDialog.Dismiss();
        }

        /// <summary> Cancel Charge Text Click Event </summary>
        private void CancelChargeTextClick(object sender, EventArgs e)
        {
            enterValueDialog.Dismiss();
        }

        /// <summary> Display the charge value </summary>
        private void DisplayCharge()
        {
            // A total is shown only for more than one unit at a positive price. For example, 3
            // units at 2.50 shows £7.50, while 1 unit at 4 shows £4.00.
            if (chargeQuantity > 1 && chargeValue > 0)
            {
                chargeText.Text = currencySymbol + (chargeQuantity * chargeValue).ToString("0.00");
            }
            else
            {
                // A single unit or a zero price shows the unit price alone, so Do Not Charge
                // displays £0.00.
                chargeText.Text = currencySymbol + chargeValue.ToString("0.00");
            }
        }
        #endregion

        #endregion
    }
}
