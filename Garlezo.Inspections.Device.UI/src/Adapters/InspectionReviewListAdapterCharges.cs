/*
 * Builds the rows of an Android list showing the charges for one review and residential room,
 * followed by an extra "Total Charges" row. The constructor loads the charges once and appends a
 * row whose amount is the sum of every charge's Total. GetView inflates a row for each position,
 * binds it through a new ViewHolder and shades alternate rows. Each holder reads the currency
 * symbol from configuration and falls back to the pound sign when none is set.
 */
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class InspectionReviewListAdapterCharges : BaseAdapter
    {
        private Collection<Charge> chargesList;
        private Activity context;

        public InspectionReviewListAdapterCharges(Activity context, Guid reviewId, int residentialRoomId, int inspectionId, int inspectionTypeId)
        {
            this.context = context;
            var chargesProvider = new ChargeProvider();
            // The charges are fetched only here, so the list reflects the data as it was when the
            // adapter was created.
            chargesList = chargesProvider.GetChargesByReviewIdAndResidentialRoomID(reviewId, residentialRoomId, inspectionId, inspectionTypeId);
            var newCharge = new Charge();
            newCharge.Id=Guid.Empty;
            newCharge.Name = "Total Charges";
            // The sum is taken before the total row is added, so that row is not counted in
            // itself; for example, charges with totals 10.00 and 5.50 give an amount of 15.50.
            newCharge.Amount = chargesList.Sum(x => x.Total);
            newCharge.Quantity = 1;

            // Inserting at Count appends, so the total row is always at the last position, Count -
            // 1.
            chargesList.Insert(chargesList.Count, newCharge);
        }

        override public int Count
        {
            get { return chargesList.Count; }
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
            LinearLayout view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.InspectionReviewChargeListItem, parent, false);
            var holder = new ViewHolder();
            holder.Initialize(view);
            view.Tag = holder;
            holder.Bind(chargesList, position);

            // Position 0 is white and position 1 light grey, so the total row's shade depends on
            // how many charges there are.
            if (position % 2 == 0)
            {
                view.SetBackgroundColor(Color.White);
            }
            else
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return view;
        }

        class ViewHolder : Java.Lang.Object
        {
            TextView chargeName;
            TextView chargeQuantity;
            TextView chargeAmount;
            TextView chargeTotal;
            TextView chargeDescription;
            private string currencySymbol = "£";
            private IConfigurationProvider configurationProvider;

            public void Initialize(View view)
            {
                this.chargeName = (TextView)view.FindViewById(Resource.Id.charge_name);
                this.chargeQuantity = (TextView)view.FindViewById(Resource.Id.charge_quantity);
                this.chargeAmount = (TextView)view.FindViewById(Resource.Id.charge_amount);
                this.chargeTotal = (TextView)view.FindViewById(Resource.Id.charge_total);
                this.chargeDescription = (TextView)view.FindViewById(Resource.Id.charge_description);

                configurationProvider = new ConfigurationProvider();
                // The symbol is looked up again for every row bound.
                var configCurrencySymbol = configurationProvider.GetConfiguration("CurrencySymbol", null);
                if(!String.IsNullOrEmpty(configCurrencySymbol))
                {
                    currencySymbol = configCurrencySymbol;
                }
            }

            public void Bind(Collection<Charge> chargesList, int position)
            {
                var charge = chargesList[position];

                this.chargeName.Text = !String.IsNullOrEmpty(charge.Name) ? charge.Name : charge.Description;
                // A quantity of 3 shows "3 @ ", while 1 or less leaves the field blank.
                this.chargeQuantity.Text = charge.Quantity > 1 ? charge.Quantity.ToString() + " @ " : String.Empty;
                // A zero amount leaves the field blank; otherwise "#0.00" keeps two decimals, so
                // 7.5 shows as "£7.50".
                this.chargeAmount.Text = charge.Amount == 0.00m ? String.Empty : currencySymbol + charge.Amount.ToString("#0.00");
                this.chargeTotal.Text = charge.Quantity > 1 ? "(" + currencySymbol + charge.Total.ToString("#0.00") + ")" : String.Empty;
                this.chargeDescription.Text = charge.Description;
            }
        }
    }
}
