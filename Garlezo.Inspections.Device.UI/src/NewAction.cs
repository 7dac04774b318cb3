/*
 * Runs the screen where an inspector adds, edits or removes one chargeable action on an inventory
 * item during a room review. OnCreate reads the identifiers passed in the Intent and loads the
 * review, room and action. It then looks for an existing charge: if one is found the screen edits
 * that charge and its task; otherwise it proposes a price from the action's default minimum and
 * maximum charges, divided across the group for communal rooms shared by several residential
 * rooms. The unit price and quantity live in chargeValue and quantityValue, which the guide-price
 * link, the price and quantity dialog and the no-charge link all change, and DisplayCharge turns
 * them into the shown total. Saving and removing run on a thread-pool thread and then return to
 * the previous screen on the UI thread.
 */
using System;
using System.Globalization;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidHUD;

using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.UI
{
    /// <summary>
    /// Locked to landscape, following the sensor so either landscape side can be used.
    /// </summary>
    [Activity(
        ScreenOrientation = ScreenOrientation.SensorLandscape,
        Theme = "@style/Theme.Generic")]

    public class NewAction : Activity
    {
        /// <summary>
        /// Created in the constructor and used both on the UI thread and, for saving and removing,
        /// on thread-pool threads.
        /// </summary>
        private readonly IActionProvider actionProvider;
        private readonly IChargeProvider chargeProvider;
        private readonly IReviewProvider reviewProvider;
        private readonly IRoomProvider roomProvider;
        private readonly ITaskProvider taskProvider;
        private readonly IInventoryItemProvider inventoryItemProvider;
        private readonly IConfigurationProvider configurationProvider;

        /// <summary>
        /// Filled from the Intent by BindSessionData before anything is loaded; integer extras
        /// missing from the Intent read as 0.
        /// </summary>
        private Guid reviewId;
        private int residentialRoomId;
        private int communalRoomId;
        private int inventoryItemActionId;
        private int inventoryItemId;
        /// <summary>
        /// OnCreate handles only the exact values "Residential" and "Communal"; any other value
        /// leaves only the cancel button wired.
        /// </summary>
        private string roomType;
        private string studentName;

        /// <summary>
        /// Unit price. The shown total is this times quantityValue, and this value is what is
        /// passed to the charge provider on save. For example, 12.50 with quantity 3 shows 37.50.
        /// </summary>
        private decimal chargeValue;
        /// <summary>
        /// Set to 1 in OnCreate, or to the saved task's quantity when a charge already exists.
        /// </summary>
        private int quantityValue;

        private EditText chargeDescriptionText;
        private EditText customChargeValue;
        private EditText customQuantityValue;
        /// <summary>
        /// Kept when the configuration has no CurrencySymbol value; prefixed to every amount shown.
        /// </summary>
        private String currencySymbol = "£";

        /// <summary>
        /// Rebuilt each time the price or quantity dialog opens; the Ok and Cancel handlers dismiss
        /// whichever dialog was built last.
        /// </summary>
        private Dialog customChargeDialog;

        /// <summary>
        /// Loaded in OnCreate before BindTextViews, which reads the review's room, inspection name
        /// and start date and the action's name.
        /// </summary>
        private Inspections.Device.Domain.Entities.Review review;
        private Inspections.Device.Domain.Entities.InventoryItemAction action;
        /// <summary>
        /// An Id of Guid.Empty from the charge provider means no charge exists yet, and OnCreate
        /// then sets the screen up for a new action.
        /// </summary>
        private Inspections.Device.Domain.Entities.Charge charge;

        private TextView studentNameText;
        private TextView roomNameText;
        private TextView inspectionNameText;
        private TextView reviewStartDateText;
        private TextView actionNameText;
        private TextView guidePriceText;
        private TextView quantityText;
        /// <summary>
        /// Not found in BindTextViews; it is fetched only where it is hidden because the action has
        /// no positive default charge.
        /// </summary>
        private TextView guidePriceStaticText;
        private TextView chargeText;
        private TextView customChargeText;
        private TextView applyGuidePriceText;
        private TextView enterCustomValueText;
        private TextView enterCustomQuantityText;
        private TextView numberStaticText;
        private TextView doNotChargeText;
        private TextView cancelButton;
        private TextView removeActionButton;
        private TextView applyActionButton;
        private TextView okChargeText;
        private TextView cancelChargeText;
        /// <summary>
        /// Hidden for residential rooms; shown for communal rooms whose group holds more than one
        /// residential room.
        /// </summary>
        private TextView communalChargeSplit;

        private int inspectionTypeId;

        /// <summary>
        /// Providers are created here, before OnCreate, so the configuration lookup for the
        /// currency symbol also runs at construction.
        /// </summary>
        public NewAction()
        {
            actionProvider = new ActionProvider();
            chargeProvider = new ChargeProvider();
            inventoryItemProvider = new InventoryItemProvider();
            reviewProvider = new ReviewProvider();
            roomProvider = new RoomProvider();
            taskProvider = new TaskProvider();
            configurationProvider = new ConfigurationProvider();

			//Establish what currency symbol to use
            String configuredCurrencySymbol = configurationProvider.GetConfiguration("CurrencySymbol");
            // A null or empty setting keeps the default symbol.
            if (!String.IsNullOrEmpty(configuredCurrencySymbol))
            {
                currencySymbol = configuredCurrencySymbol;
            }
        }

        /// <summary>
        /// The indicator has no timeout (-1) and stays until dismissed. The save and remove paths
        /// call base.OnBackPressed directly, so this Closing Action indicator does not replace
        /// theirs.
        /// </summary>
        public override void OnBackPressed()
        {
            AndHUD.Shared.Show(this, "Closing Action", -1, MaskType.Clear);
            base.OnBackPressed();
        }

        protected override void OnResume()
        {
            // Clears any indicator still showing when this screen returns to the front.
            AndHUD.Shared.Dismiss(this);
            base.OnResume();
        }

        /// <summary>
        /// Order matters here: Intent data first, then the layout, then the review, room and action
        /// records, and only then BindTextViews, which reads from those records. The branch that
        /// follows picks edit or new mode by whether a charge already exists.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            BindSessionData();

            SetContentView(Resource.Layout.NewAction);
            // Dismisses any indicator still showing from before this screen opened.
            AndHUD.Shared.Dismiss(this);

            // Pre-arrival inspections load only the review and room records themselves; other
            // inspection types use the full lookups.
            if (inspectionTypeId == (int)Inspections.Device.Domain.Enums.InspectionType.PreArrival)
            {
                review = reviewProvider.GetReviewOnlyById(reviewId);
                // The room is attached to the review here because BindTextViews reads
                // review.Room.Name.
                review.Room = roomProvider.GetRoomOnlyById(residentialRoomId);
            }
            else
            {
                review = reviewProvider.GetById(reviewId);
                review.Room = roomProvider.GetById(residentialRoomId);
            }

            action = actionProvider.GetById(inventoryItemActionId);

            BindTextViews();

            cancelButton.Click += CancelButtonClick;

            // Default quantity for a new action; the edit branches replace it with the saved
            // task's quantity.
            quantityValue = 1;
            quantityText.Text = "1";

            // Exact, case-sensitive comparison with the roomType extra.
            if (roomType == "Residential")
            {
                communalChargeSplit.Visibility = ViewStates.Invisible;
                charge = chargeProvider.GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(inventoryItemActionId, reviewId, residentialRoomId);

                // Edit mode: a stored charge exists, so its task, quantity, amount and description
                // are shown, and the buttons update or remove that task.
                if (charge.Id != Guid.Empty)
                {
                    // The task is looked up with the same action, review and residential room keys
                    // as the charge.
                    var task = taskProvider.GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(action.InventoryItemActionId, reviewId, residentialRoomId);
                    quantityValue = task.Quantity;
                    quantityText.Text = task.Quantity.ToString(CultureInfo.InvariantCulture);

                    // chargeValue takes the stored Amount while the label shows the stored Total;
                    // the label becomes quantity times Amount only once DisplayCharge runs.
                    chargeValue = charge.Amount;
                    // A zero total shows as the symbol plus 0.00; any other total is formatted to
                    // two decimals, so 37.5 shows as 37.50.
                    chargeText.Text = charge.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + charge.Total.ToString("0.00") : currencySymbol+"0.00";
                    chargeDescriptionText.Text = charge.Description;

                    // The lambdas capture this task, so the buttons act on the task loaded here.
                    // The description and action name are read when the button is tapped, not now.
                    removeActionButton.Click += (a, b) => RemoveActionTextClick(task.Id);
                    applyActionButton.Click += (a, b) => UpdateActionTextClick(task.Id, chargeDescriptionText.Text, actionNameText.Text);

                    // In edit mode only the guide text is set and the stored charge is kept. Equal
                    // positive defaults show one price, a positive range shows "min - max" (10 and
                    // 25 give 10.00 - 25.00), and a single positive default is shown alone.
                    if (action.DefaultMinCharge == action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                    else if (action.DefaultMinCharge < action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00") + " - " + currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                    else if (action.DefaultMinCharge > 0 && action.DefaultMaxCharge <= 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                    else if (action.DefaultMinCharge <= 0 && action.DefaultMaxCharge > 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                    else
                    {
                        // Neither default is positive, so the guide label and the
                        // apply-guide-price link are hidden.
                        guidePriceStaticText = FindViewById<TextView>(Resource.Id.textGuidePriceStatic);
                        guidePriceStaticText.Visibility = ViewStates.Invisible;
                        guidePriceText.Text = string.Empty;
                        applyGuidePriceText.Visibility = ViewStates.Invisible;
                    }

                    // Applying the guide price also resets the quantity to 1.
                    applyGuidePriceText.Click += (a, b) =>
                    {
                        ApplyGuidePriceClick();
                    };

                    // Tapping the charge label opens the same price dialog as the custom value
                    // link.
                    chargeText.Click += EnterCustomValueTextClick;
                    enterCustomValueText.Click += EnterCustomValueTextClick;
                    enterCustomQuantityText.Click += EnterCustomQuantityTextClick;
                    doNotChargeText.Click += DoNotChargeClick;
                }
                else
                {
                    // New mode: there is nothing to remove, and Apply inserts a new task and
                    // charge for the residential room.
                    removeActionButton.Visibility = ViewStates.Invisible;
                    applyActionButton.Click += (a, b) => ApplyActionTextClick(chargeDescriptionText.Text, actionNameText.Text, Inspections.Device.Domain.Enums.RoomType.Residential, residentialRoomId);

                    // Proposes a starting charge. When only one default is positive, or both are
                    // equal, that value is used; for a range the maximum is used, so min 10 and
                    // max 25 preselect 25.00.
                    if (action.DefaultMinCharge == action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeText.Text =  currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeValue = action.DefaultMinCharge;
                    }
                    else if (action.DefaultMinCharge < action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00") + " - " + currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");

                        chargeValue =action.DefaultMaxCharge;
                    }
                    else if (action.DefaultMinCharge > 0 && action.DefaultMaxCharge <= 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeText.Text =  currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeValue = action.DefaultMinCharge;
                    }
                    else if (action.DefaultMinCharge <= 0 && action.DefaultMaxCharge > 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeValue = action.DefaultMaxCharge;
                    }
                    else
                    {
                        guidePriceStaticText = FindViewById<TextView>(Resource.Id.textGuidePriceStatic);
                        guidePriceStaticText.Visibility = ViewStates.Invisible;
                        guidePriceText.Text = string.Empty;
                        // No positive default, so chargeValue keeps its initial 0, matching the
                        // 0.00 shown.
                        chargeText.Text =  currencySymbol + "0.00";
                        applyGuidePriceText.Visibility = ViewStates.Invisible;
                    }

                    applyGuidePriceText.Click += (a, b) =>
                    {
                        ApplyGuidePriceClick();
                    };

                    chargeText.Click += EnterCustomValueTextClick;
                    enterCustomValueText.Click += EnterCustomValueTextClick;
                    enterCustomQuantityText.Click += EnterCustomQuantityTextClick;
                    doNotChargeText.Click += DoNotChargeClick;
                }
            }
            else if (roomType == "Communal")
            {
                // The communal charge is keyed by the communal room id rather than the residential
                // one.
                charge = chargeProvider.GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(inventoryItemActionId, reviewId, communalRoomId);
                // Counts the residential rooms sharing this communal room. The count decides
                // whether the split message is shown and whether a new charge is divided.
                var numberOfRoomsinGroup = roomProvider.GetNumberOfRoomsInCommunalRoomGroup(residentialRoomId, communalRoomId);

                if (charge.Id != Guid.Empty)
                {
                    var task = taskProvider.GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(action.InventoryItemActionId, reviewId, communalRoomId);
                    quantityValue = task.Quantity;
                    quantityText.Text = task.Quantity.ToString(CultureInfo.InvariantCulture);

                    chargeText.Text = charge.Total.ToString(CultureInfo.InvariantCulture) != "0" ? currencySymbol + charge.Total.ToString("0.00") : currencySymbol+"0.00";

                    chargeValue = charge.Amount;

                    if (action.DefaultMinCharge == action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                    else if (action.DefaultMinCharge < action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00") + " - " + currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                    else if (action.DefaultMinCharge > 0 && action.DefaultMaxCharge <= 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                    else if (action.DefaultMinCharge <= 0 && action.DefaultMaxCharge > 0)
                        guidePriceText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                    else
                    {
                        guidePriceStaticText = FindViewById<TextView>(Resource.Id.textGuidePriceStatic);
                        guidePriceStaticText.Visibility = ViewStates.Invisible;
                        guidePriceText.Text = string.Empty;
                        applyGuidePriceText.Visibility = ViewStates.Invisible;
                    }

                    // In edit mode the stored charge is not divided again; only the split message
                    // is shown.
                    if (numberOfRoomsinGroup > 1)
                    {
                        communalChargeSplit.Visibility = ViewStates.Visible;
                        communalChargeSplit.Text = "This charge has been split across the group containing " + numberOfRoomsinGroup + " residential rooms.";
                    }

                    chargeDescriptionText.Text = charge.Description;

                    removeActionButton.Click += (a, b) => RemoveActionTextClick(task.Id);
                    applyActionButton.Click += (a, b) => UpdateActionTextClick(task.Id, chargeDescriptionText.Text, actionNameText.Text);

                    applyGuidePriceText.Click += (a, b) => ApplyGuidePriceClick();

                    enterCustomValueText.Click += EnterCustomValueTextClick;
                    enterCustomQuantityText.Click += EnterCustomQuantityTextClick;
                    chargeText.Click += EnterCustomValueTextClick;
                    doNotChargeText.Click += DoNotChargeClick;
                }
                else
                {
                    removeActionButton.Visibility = ViewStates.Invisible;

                    // New communal charge shared by several residential rooms: the proposed
                    // default is divided by the room count. For example, a maximum of 30.00 over 3
                    // rooms preselects 10.00, while the guide price still shows the undivided
                    // defaults.
                    if (numberOfRoomsinGroup > 1)
                    {
                        communalChargeSplit.Visibility = ViewStates.Visible;
                        communalChargeSplit.Text = "This charge has been split across the group containing " + numberOfRoomsinGroup + " residential rooms.";

                        if (action.DefaultMinCharge == action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                        {
                            guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                            // Minimum and maximum are equal in this case, so dividing the maximum
                            // gives the same share.
                            chargeText.Text = currencySymbol + decimal.Divide(action.DefaultMaxCharge, numberOfRoomsinGroup).ToString("0.00");
                            // chargeValue keeps the full quotient (10 over 3 is 3.333...), while
                            // the label rounds it to 3.33.
                            chargeValue = decimal.Divide(action.DefaultMaxCharge, numberOfRoomsinGroup);
                        }
                        else if (action.DefaultMinCharge < action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                        {
                            guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00") + " - " + currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                            chargeText.Text = currencySymbol + decimal.Divide(action.DefaultMaxCharge, numberOfRoomsinGroup).ToString("0.00");
                            chargeValue = decimal.Divide(action.DefaultMaxCharge, numberOfRoomsinGroup);
                        }
                        else if (action.DefaultMinCharge > 0 && action.DefaultMaxCharge <= 0)
                        {
                            guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                            chargeText.Text = currencySymbol + decimal.Divide(action.DefaultMinCharge, numberOfRoomsinGroup).ToString("0.00");
                            chargeValue = decimal.Divide(action.DefaultMinCharge, numberOfRoomsinGroup);
                        }
                        else if (action.DefaultMinCharge <= 0 && action.DefaultMaxCharge > 0)
                        {
                            guidePriceText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                            chargeText.Text = currencySymbol + decimal.Divide(action.DefaultMaxCharge, numberOfRoomsinGroup).ToString("0.00");
                            chargeValue = decimal.Divide(action.DefaultMaxCharge, numberOfRoomsinGroup);
                        }
                        else
                        {
                            guidePriceStaticText = FindViewById<TextView>(Resource.Id.textGuidePriceStatic);
                            guidePriceStaticText.Visibility = ViewStates.Invisible;
                            guidePriceText.Text = string.Empty;
                            chargeText.Text = currencySymbol + "0.00";
                            applyGuidePriceText.Visibility = ViewStates.Invisible;
                        }
                    }
                    else if (action.DefaultMinCharge == action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeValue = action.DefaultMinCharge;
                    }
                    else if (action.DefaultMinCharge < action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00") + " - " + currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeValue = action.DefaultMaxCharge;
                    }
                    else if (action.DefaultMinCharge > 0 && action.DefaultMaxCharge <= 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                        chargeValue = action.DefaultMinCharge;
                    }
                    else if (action.DefaultMinCharge <= 0 && action.DefaultMaxCharge > 0)
                    {
                        guidePriceText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                        chargeValue = action.DefaultMaxCharge;
                    }
                    else
                    {
                        guidePriceStaticText = FindViewById<TextView>(Resource.Id.textGuidePriceStatic);
                        guidePriceStaticText.Visibility = ViewStates.Invisible;
                        guidePriceText.Text = string.Empty;
                        chargeText.Text = currencySymbol + "0.00";
                        applyGuidePriceText.Visibility = ViewStates.Invisible;
                    }

                    // Inserts against the communal room id with the communal room type.
                    applyActionButton.Click += (a, b) => ApplyActionTextClick(chargeDescriptionText.Text, actionNameText.Text, Inspections.Device.Domain.Enums.RoomType.Communal, communalRoomId);
                    applyGuidePriceText.Click += (a, b) => ApplyGuidePriceClick();

                    enterCustomValueText.Click += EnterCustomValueTextClick;
                    enterCustomQuantityText.Click += EnterCustomQuantityTextClick;
                    chargeText.Click += EnterCustomValueTextClick;
                    doNotChargeText.Click += DoNotChargeClick;
                }
            }
        }

        /// <summary>
        /// Finds the layout's views and fills the header from the loaded records, so it must run
        /// after SetContentView and after the review, room and action are loaded.
        /// </summary>
        private void BindTextViews()
        {
            studentNameText = FindViewById<TextView>(Resource.Id.textStudentName);
            roomNameText = FindViewById<TextView>(Resource.Id.textRoomName);
            inspectionNameText = FindViewById<TextView>(Resource.Id.textInspectionName);
            reviewStartDateText = FindViewById<TextView>(Resource.Id.textReviewDate);
            actionNameText = FindViewById<TextView>(Resource.Id.textAction);
            chargeDescriptionText = FindViewById<EditText>(Resource.Id.textChargeDescription);
            guidePriceText = FindViewById<TextView>(Resource.Id.textGuidePrice);
            quantityText = FindViewById<TextView>(Resource.Id.textQuantity);
            chargeText = FindViewById<TextView>(Resource.Id.textCharge);
            applyGuidePriceText = FindViewById<TextView>(Resource.Id.textApplyGuidePrice);
            enterCustomValueText = FindViewById<TextView>(Resource.Id.textChargeCustom);
            enterCustomQuantityText = FindViewById<TextView>(Resource.Id.textQuantityCustom);
            doNotChargeText = FindViewById<TextView>(Resource.Id.textDoNotCharge);
            cancelButton = FindViewById<TextView>(Resource.Id.textCancel);
            removeActionButton = FindViewById<TextView>(Resource.Id.textRemoveAction);
            applyActionButton = FindViewById<TextView>(Resource.Id.textApplyAction);
            communalChargeSplit = FindViewById<TextView>(Resource.Id.textCommunalChargeSplit);
            numberStaticText = FindViewById<TextView>(Resource.Id.textNumber);

            studentNameText.Text = studentName;
            roomNameText.Text = string.Format(" - {0}", review.Room.Name);
            inspectionNameText.Text = review.InspectionName;
            // ToShortDateString formats the date in the device's current culture.
            reviewStartDateText.Text = string.Format(" - {0}", review.StartDate.ToShortDateString());
            actionNameText.Text = action.Name;
            // The item's number text comes from the provider, using both room ids and the item id.
            numberStaticText.Text = inventoryItemProvider.GetInventoryItemNumberInRoom(residentialRoomId, communalRoomId, inventoryItemId);

            //Chargedescription can take 220 characters
            chargeDescriptionText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(220) });

        }

        /// <summary>
        /// Guid.Parse throws if the reviewId extra is missing or is not a GUID, which stops
        /// OnCreate before the layout is set.
        /// </summary>
        private void BindSessionData()
        {
            reviewId = Guid.Parse(Intent.GetStringExtra("reviewId"));
            residentialRoomId = Intent.GetIntExtra("residentialRoomId", default(int));
            communalRoomId = Intent.GetIntExtra("communalRoomId", default(int));
            inventoryItemActionId = Intent.GetIntExtra("inventoryItemActionId", default(int));
            inventoryItemId = Intent.GetIntExtra("inventoryItemId", default(int));
            roomType = Intent.GetStringExtra("roomType");
            studentName = Intent.GetStringExtra("studentName");
            inspectionTypeId = Intent.GetIntExtra("inspectionTypeId", default(int));
        }

        /// <summary>
        /// Restores the default-based price at quantity 1, using the same cases as a new
        /// residential action. When no default is positive no case matches and chargeValue keeps
        /// its value; OnCreate hides this link in that case.
        /// </summary>
        private void ApplyGuidePriceClick()
        {
            quantityValue = 1;
            quantityText.Text = "1";
            if (action.DefaultMinCharge == action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
            {
                guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                chargeText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                chargeValue = action.DefaultMinCharge;
            }
            else if (action.DefaultMinCharge < action.DefaultMaxCharge && action.DefaultMinCharge > 0 && action.DefaultMaxCharge > 0)
            {
                guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00") + " - " + currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                chargeText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");

                chargeValue = action.DefaultMaxCharge;
            }
            else if (action.DefaultMinCharge > 0 && action.DefaultMaxCharge <= 0)
            {
                guidePriceText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                chargeText.Text = currencySymbol + action.DefaultMinCharge.ToString("0.00");
                chargeValue = action.DefaultMinCharge;
            }
            else if (action.DefaultMinCharge <= 0 && action.DefaultMaxCharge > 0)
            {
                guidePriceText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                chargeText.Text = currencySymbol + action.DefaultMaxCharge.ToString("0.00");
                chargeValue = action.DefaultMaxCharge;
            }
            // At quantity 1 the label shows chargeValue itself.
            DisplayCharge ();
        }

        /// <summary>
        /// Opens the dialog with both price and quantity fields, prefilled with the current unit
        /// price (12.5 shows as 12.50) and quantity.
        /// </summary>
        void EnterCustomValueTextClick (object sender, EventArgs e)
        {
            // Each call builds a new dialog and subscribes new handlers; Ok and Cancel unsubscribe
            // them when the dialog closes.
            customChargeDialog = new Dialog (this);
            // Window features must be requested before SetContentView, as Android requires.
            customChargeDialog.Window.RequestFeature (WindowFeatures.NoTitle);
            customChargeDialog.Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            customChargeDialog.SetContentView (Resource.Layout.CustomCharge);
            customChargeDialog.Window.SetBackgroundDrawable (new ColorDrawable(Color.Transparent));

            customChargeText = customChargeDialog.FindViewById<TextView> (Resource.Id.textEnterCustomCharge);
            customChargeText.Text = "Enter Price ("+currencySymbol +")";
            customChargeValue = customChargeDialog.FindViewById<EditText> (Resource.Id.customValue);
            customChargeText.Visibility = ViewStates.Visible;
            customChargeValue.Visibility = ViewStates.Visible;
            customChargeValue.Text = chargeValue.ToString ("#0.00");

            customQuantityValue = customChargeDialog.FindViewById<EditText> (Resource.Id.customQuantity);
            // A quantity of 0 is shown as 1.
            customQuantityValue.Text = quantityValue == 0 ? "1" : quantityValue.ToString (new CultureInfo ("en-GB", false));

            okChargeText = customChargeDialog.FindViewById<TextView> (Resource.Id.textOk);
            okChargeText.Click += OkChargeTextClick;
            cancelChargeText = customChargeDialog.FindViewById <TextView> (Resource.Id.textCancel);
            cancelChargeText.Click += CancelChargeTextClick;

            customChargeDialog.Show ();

            // Applies the slide-up and slide-down animations.
            RunOnUiThread (() =>OverridePendingTransition (Resource.Animation.slide_in_up, Resource.Animation.slide_out_down));
        }

        /// <summary>
        /// Reuses the price dialog layout with the price field hidden but still filled with the
        /// current unit price, because OkChargeTextClick always reads that field back into
        /// chargeValue. Left empty, the price would parse as 0.
        /// </summary>
        void EnterCustomQuantityTextClick (object sender, EventArgs e)
        {
            customChargeDialog = new Dialog (this);
            customChargeDialog.Window.RequestFeature (WindowFeatures.NoTitle);
            customChargeDialog.Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            customChargeDialog.SetContentView (Resource.Layout.CustomCharge);
            customChargeDialog.Window.SetBackgroundDrawable (new ColorDrawable(Color.Transparent));

            customChargeText = customChargeDialog.FindViewById<TextView> (Resource.Id.textEnterCustomCharge);
            customChargeValue = customChargeDialog.FindViewById<EditText> (Resource.Id.customValue);
            customChargeText.Visibility = ViewStates.Invisible;
            customChargeValue.Visibility = ViewStates.Invisible;
            customChargeValue.Text = chargeValue.ToString ("#0.00");

            customQuantityValue = customChargeDialog.FindViewById<EditText> (Resource.Id.customQuantity);
            customQuantityValue.Text = quantityValue == 0 ? "1" : quantityValue.ToString (new CultureInfo ("en-GB", false));

            okChargeText = customChargeDialog.FindViewById<TextView> (Resource.Id.textOk);
            okChargeText.Click += OkChargeTextClick;
            cancelChargeText = customChargeDialog.FindViewById <TextView> (Resource.Id.textCancel);
            cancelChargeText.Click += CancelChargeTextClick;

            customChargeDialog.Show ();

            RunOnUiThread (() =>OverridePendingTransition (Resource.Animation.slide_in_up, Resource.Animation.slide_out_down));
        }

        /// <summary>
        /// Reads quantity and price from whichever dialog is open, stores them and refreshes the
        /// shown total.
        /// </summary>
        void OkChargeTextClick (object sender, EventArgs e)
        {
            // An empty price is refused only when the price field is visible; the dialog then
            // stays open.
            if (customChargeValue.Visibility == ViewStates.Visible && string.IsNullOrEmpty (customChargeValue.Text.Trim ()))
                return;

            int quantity;

            // When the quantity text does not parse, TryParse leaves 0 in quantity; that 0, like a
            // parsed 0, is raised to 1, matching the unit price shown.
            int.TryParse (customQuantityValue.Text.Trim (), out quantity);
            quantity = quantity == 0 ? 1 : quantity;

            // decimal.TryParse writes 0 to chargeValue when the text does not parse, and reads the
            // decimal separator from the device's current culture.
            decimal.TryParse (customChargeValue.Text.Trim (), out chargeValue);
            quantityValue = quantity;
            quantityText.Text = quantity.ToString (new CultureInfo ("en-GB", false));
            DisplayCharge ();

            customChargeDialog.Dismiss ();
            // Removes the subscriptions made when this dialog was built, so they do not stay on
            // its views after dismissal.
            cancelChargeText.Click -= CancelChargeTextClick;
            okChargeText.Click -= OkChargeTextClick;
        }

        void CancelChargeTextClick (object sender, EventArgs e)
        {
            customChargeDialog.Dismiss ();
            cancelChargeText.Click -= CancelChargeTextClick;
            okChargeText.Click -= OkChargeTextClick;
        }

        void DoNotChargeClick (object sender, EventArgs e)
        {
            // Saving afterwards passes a unit price of 0 to the charge provider.
            chargeText.Text = currencySymbol+ "0.00";
            // Quantity is left as it was.
            chargeValue = 0m;
        }

        private void DisplayCharge ()
        {
            // Shows quantity times unit price when the quantity is above 1 and the price is
            // positive (3 times 12.50 gives 37.50); otherwise it shows the unit price alone,
            // including for a zero or negative quantity.
            chargeText.Text = quantityValue > 1 && chargeValue > 0 ? currencySymbol + (quantityValue * chargeValue).ToString ("0.00") : currencySymbol + chargeValue.ToString ("0.00");
        }

        void CancelButtonClick(object sender, EventArgs e)
        {
            // Goes through the override, so the Closing Action indicator is shown.
            OnBackPressed();
        }

        void RemoveActionTextClick(Guid taskId)
        {
            RunOnUiThread(() => AndHUD.Shared.Show(this, "Removing Action", -1, MaskType.Clear));
            // The provider call runs on a thread-pool thread, so the UI thread stays free to show
            // the indicator.
            ThreadPool.QueueUserWorkItem(x => RemoveAction(taskId));
        }

        private void RemoveAction(Guid taskId)
        {
            taskProvider.RemoveByTaskId(taskId);

            // base.OnBackPressed skips this class's override, so the Removing Action indicator is
            // not replaced by Closing Action. Closing is posted to the UI thread because it must
            // run there.
            RunOnUiThread(() => base.OnBackPressed());
        }

        void ApplyActionTextClick(string actionDescription, string title, Inspections.Device.Domain.Enums.RoomType roomType, int roomId)
        {
            // Stops further taps on Apply while the save runs, so the action is not inserted
            // twice.
            applyActionButton.Clickable = false;

            RunOnUiThread(() => AndHUD.Shared.Show(this, "Saving Action", -1, MaskType.Clear));
            // The description and title were read when Apply was tapped; chargeValue and
            // quantityValue are read later, on the worker thread.
            ThreadPool.QueueUserWorkItem(x => InsertAction(actionDescription, title, roomType, roomId));
        }

        private void InsertAction(string actionDescription, string title, Inspections.Device.Domain.Enums.RoomType roomType, int roomId)
        {
            // The new task's id links the charge entry created next.
            var taskId= taskProvider.AddTaskToReview(reviewId, inventoryItemActionId, actionDescription, title, inventoryItemId, roomType, roomId, true);
            // Passes the unit price and quantity, not the total shown on screen.
            chargeProvider.CreateChargeEntry(taskId ,title, actionDescription, chargeValue, quantityValue, reviewId);
            RunOnUiThread(() => base.OnBackPressed());
        }

        void UpdateActionTextClick(Guid taskId, string actionDescription, string title)
        {
            // Stops further taps on Apply while the update runs.
            applyActionButton.Clickable = false;

            RunOnUiThread(() => AndHUD.Shared.Show(this, "Saving Action", -1, MaskType.Clear));
            ThreadPool.QueueUserWorkItem(x => UpdateAction(taskId, actionDescription, title));
        }

        private void UpdateAction(Guid taskId, string actionDescription, string title)
        {
            // Updates the task first, then its charge, keyed by the same task id.
            taskProvider.EditTaskForReview(taskId, reviewId, actionDescription, title, inventoryItemId, true);
            chargeProvider.EditChargeEntry(taskId, title, actionDescription, chargeValue, quantityValue, reviewId);
            // Closes through the base method, so the Saving Action indicator is not replaced by
            // Closing Action.
            RunOnUiThread(() => base.OnBackPressed());
        }
    }
}
