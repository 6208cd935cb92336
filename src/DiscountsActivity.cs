/*
 * Lists the discounts of one contact. The contact id, name and address arrive as intent extras,
 * and InitGuiAccess shows the name and address. StartWorkflow parses the id, fetches the discounts
 * and binds them to DiscountArrayAdapter, which fills one row per discount.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;

namespace WelriVo
{
  [Activity(Label = "@string/button_nav_discounts")]
  public class DiscountsActivity : MenuActivity
  {
    private ListView listView;
    private TextView textView_ContactData;
    private TextView textView_NoEntry;

    private string contactId;
    private string contactName;
    private string contactAddress;

    public DiscountsActivity() : base(Resource.Layout.activity_discounts, Resource.Id.not_menu) {}

    protected override void InitGuiAccess()
    {
      listView = (ListView)FindViewById(Resource.Id.discountsList);
      textView_ContactData = FindViewById<TextView>(Resource.Id.textView_ContactData);
      textView_NoEntry = FindViewById<TextView>(Resource.Id.textView_NoEntry);

      contactId = Intent.GetStringExtra("contactId_forDiscounts");
      contactName = Intent.GetStringExtra("contactName_forDiscounts");
      contactAddress = Intent.GetStringExtra("contactAddress_forDiscounts");

      // When no id was passed, the header keeps the text from the layout.
      if (!string.IsNullOrWhiteSpace(contactId))
      {
        textView_ContactData.Text = contactName + "\n" + contactAddress;
      }
    }

    protected override async Task StartWorkflow()
    {
      // The error dialog appears both for a missing or non-numeric id and for a null result from
      // GetDiscounts. An empty list is not an error.
      bool isError = true;
      if (int.TryParse(contactId, out int phoneId))
      {
        var discounts = await Discount.GetDiscounts(phoneId, Constants.DEFAULT_CLIENT_TIMEOUT);
        if (discounts != null)
        {
          isError = false;
          // With no discounts, the list is hidden and the no-entry text is shown; with at least
          // one discount it is the other way round.
          listView.Visibility = (discounts.Any()) ? ViewStates.Visible : ViewStates.Gone;
          textView_NoEntry.Visibility = (discounts.Any()) ? ViewStates.Gone : ViewStates.Visible;
          listView.Adapter = new DiscountArrayAdapter(this, discounts, listView);
        }
      }
      if (isError)
      {
        new AlertDialog.Builder(this).SetIcon(Android.Resource.Drawable.IcDialogAlert).SetTitle(Resources.GetText(Resource.String.loadDiscounts_error)).SetMessage(Resources.GetText(Resource.String.loadDiscounts_error_message)).Show();
      }
    }
  }

  public class DiscountArrayAdapter : BaseAdapter<Model.Discount>
  {
    private List<Model.Discount> discountList;
    private Activity context;

    public DiscountArrayAdapter(Activity context, List<Model.Discount> list, ListView listView)
    {
      this.context = context;
      discountList = list;
    }

    public override Model.Discount this[int position]
    {
      get { return discountList[position]; }
    }

    public override int Count
    {
      get { return discountList.Count; }
    }

    public override long GetItemId(int position)
    {
      return position;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
      // A recycled row is reused when one is given, so every field below must be overwritten each
      // time.
      View view = convertView ?? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.discount_entry, parent, false);
      var item = discountList[position];
      view.FindViewById<TextView>(Resource.Id.discountDescription).Text = item.Description;
      // "0.##" drops trailing zeros and keeps at most two decimals: 10 shows "10 %", 12.5 shows
      // "12.5 %" and 3.456 shows "3.46 %".
      view.FindViewById<TextView>(Resource.Id.discountPercent).Text = $"{item.Percent:0.##} %";
      // A missing date sets empty text, which also clears any date left over in a recycled row.
      view.FindViewById<TextView>(Resource.Id.discountValidUntil).Text = item.ValidUntil.HasValue
        ? context.GetString(Resource.String.discount_validUntil, item.ValidUntil.Value.ToShortDateString()) : string.Empty;
      return view;
    }
  }
}
