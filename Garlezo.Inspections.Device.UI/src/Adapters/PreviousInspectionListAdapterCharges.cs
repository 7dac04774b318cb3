/*
 * Shows the charges of one previous inspection followed by a summary row. The constructor loads
 * the charges from a ChargeProvider and appends a synthetic Charge whose Amount is the sum of all
 * their Totals, so Count is one more than the loaded charges. An empty load shows only the total
 * row, with its amount left blank. GetView inflates a row and hands it to the nested ViewHolder,
 * which finds the text views and binds the charge at that position; GetView then stripes the
 * background.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Android.App;
using Android.Widget;
using Android.Views;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Android.Graphics;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class PreviousInspectionListAdapterCharges : BaseAdapter
    {
        private Collection<Charge> chargesList;
        private Activity context;

        public PreviousInspectionListAdapterCharges(Activity context, Guid reviewId, int residentialRoomId, int inspectionId, int inspectionTypeId)
        {
            this.context = context;

            // Normal Charges
            IChargeProvider chargeProvider = new ChargeProvider();
            chargesList = chargeProvider.GetChargesByReviewIdAndResidentialRoomID(reviewId, residentialRoomId, inspectionId, inspectionTypeId);

            // Calculate total Charges
            Charge totalCharges = new Charge();

            totalCharges.Id = Guid.Empty;
            totalCharges.Name = "Total Charges";
            totalCharges.Amount = chargesList.Sum(x => x.Total);
            totalCharges.Quantity = 1;

            // Inserting at Count appends, so the total is the last row.
            chargesList.Insert(chargesList.Count, totalCharges);
        }

        public override int Count
        {
            get
            {
                return chargesList.Count;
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

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A fresh row is inflated on every call and convertView is not used, so each row gets
            // its own ViewHolder.
            var view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.PreviousInspectionChargesItem, parent, false);

            var viewHolder = new ViewHolder();

            viewHolder.Initialize(view);

            // ViewHolder derives from Java.Lang.Object so it can be stored in the view's Tag.
            view.Tag = viewHolder;

            viewHolder.Bind(chargesList, position);

            if ((position % 2) == 0)
            {
                view.SetBackgroundColor(Color.White);
            }
            else
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return view;
        }

        private class ViewHolder : Java.Lang.Object
        {
            private TextView chargeName;
            private TextView chargeQuantity;
            private TextView chargeAmount;
            private TextView chargeTotal;
            private TextView chargeDescription;

            public void Initialize(View view)
            {
                chargeName = (TextView)view.FindViewById(Resource.Id.PreviousInspectionChargesItemName);
                chargeQuantity = (TextView)view.FindViewById(Resource.Id.PreviousInspectionChargesItemQuantity);
                chargeAmount = (TextView)view.FindViewById(Resource.Id.PreviousInspectionChargesItemAmount);
                chargeTotal = (TextView)view.FindViewById(Resource.Id.PreviousInspectionChargesItemTotal);
                chargeDescription = (TextView)view.FindViewById(Resource.Id.PreviousInspectionChargesItemDescription);
            }

            /// <summary>
            /// Looks up the currency symbol on every bind and falls back to the pound sign when the
            /// setting is missing or empty.
            /// </summary>
            public void Bind(Collection<Charge> chargesList, int position)
            {
                var charge = chargesList[position];

                IConfigurationProvider provider = new ConfigurationProvider();
                string currencySymbol = provider.GetConfiguration("CurrencySymbol");

                if (string.IsNullOrEmpty(currencySymbol))
                {
                    currencySymbol = "£";
                }

                // Quantity 3 with Amount 2.50 shows "3 @ ", "£2.50" and its Total in brackets.
                // Quantity 1 shows only the amount, and a zero amount is left blank.
                chargeName.Text = !string.IsNullOrEmpty(charge.Name) ? charge.Name : charge.Description;
                chargeQuantity.Text = charge.Quantity > 1 ? charge.Quantity.ToString() + " @ " : string.Empty;
                chargeAmount.Text = charge.Amount == decimal.Zero ? string.Empty : currencySymbol + charge.Amount.ToString("#0.00");
                chargeTotal.Text = charge.Quantity > 1 ? "(" + currencySymbol + charge.Total.ToString("#0.00") + ")" : string.Empty;

                chargeDescription.Text = charge.Description;
            }
        }
    }
}
