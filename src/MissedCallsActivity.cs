/*
 * Shows missed calls from the device call log and lets the user call back or view contact details.
 * StartWorkflow first fills an in-memory map from normalized phone number to address-book name.
 * LoadCallLog then reads missed calls newest first and names each one from the log's cached name,
 * from that map, or from one batch contact search. Each row gets a call-back listener and an info
 * listener, which find their call at click time in the shared list. The search fields do not
 * filter this list; they open ContactCallActivity with the four strings as extras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using WelriVo.Model;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using static Android.Views.View;

namespace WelriVo
{
  [Activity(Label = "@string/button_nav_missedCalls")]
  public class MissedCallsActivity : MenuActivity
  {
    private Button buttonRefreshMissedCalls;
    private ListView listView;
    private List<CallLogModel> callLogList = new List<CallLogModel>();
    /// <summary>
    /// Maps a number normalized by PhoneListSync.ClearPhoneNumber to a display name. It is cleared
    /// and rebuilt on every workflow run.
    /// </summary>
    private Dictionary<string, string> addressBook = new Dictionary<string, string>();

    private EditText editContactZipCallSearch;
    private EditText editContactCityCallSearch;
    private EditText editContactNameCallSearch;
    private EditText editContactTelCallSearch;
    private Button buttonContactCallSearch;

    public MissedCallsActivity() : base(Resource.Layout.activity_missedcalls, Resource.Id.missedCallsDrawerLayout) {}

    protected override void InitGuiAccess()
    {
      listView = (ListView)FindViewById(Resource.Id.misscalllist);

      buttonRefreshMissedCalls = (Button)FindViewById(Resource.Id.buttonRefreshMissedCalls);
      buttonRefreshMissedCalls.Click += ButtonRefreshMissedCalls_Click;
      // The refresh button is wired up but hidden, so a refresh only happens through
      // StartWorkflow.
      buttonRefreshMissedCalls.Visibility = ViewStates.Gone;

      editContactZipCallSearch = (EditText)FindViewById(Resource.Id.editContactZipCallSearch);
      editContactCityCallSearch = (EditText)FindViewById(Resource.Id.editContactCityCallSearch);
      editContactNameCallSearch = (EditText)FindViewById(Resource.Id.editContactNameCallSearch);
      editContactTelCallSearch = (EditText)FindViewById(Resource.Id.editContactTelCallSearch);

      // Same split as the contact search screen: zip 0.25, city 0.74 from 0.26, tel 0.4, and name
      // 0.59 from 0.41.
      double percent = 0.25;
      _setWidth(editContactZipCallSearch, percent, 0);
      double next = percent + 0.01;
      _setWidth(editContactCityCallSearch, 1 - next, next);
      percent = 0.4;
      _setWidth(editContactTelCallSearch, percent, 0);
      next = percent + 0.01;
      _setWidth(editContactNameCallSearch, 1 - next, next);

      buttonContactCallSearch = (Button)FindViewById(Resource.Id.buttonContactCallSearch);
      buttonContactCallSearch.Click += ButtonContactCallSearch_Click;
    }

    private async void ButtonRefreshMissedCalls_Click(object sender, EventArgs e)
    {
      await StartWorkflow();
    }

    private void ButtonContactCallSearch_Click(object sender, EventArgs e)
    {
      // Each field's text is passed even when empty, so ContactCallActivity sees all four extras
      // as present and searches immediately.
      Intent intent = new Intent(this, typeof(ContactCallActivity));
      intent.PutExtra("contactNameCallSearch", editContactNameCallSearch.Text);
      intent.PutExtra("contactTelCallSearch",  editContactTelCallSearch.Text);
      intent.PutExtra("contactZipCallSearch",  editContactZipCallSearch.Text);
      intent.PutExtra("contactCityCallSearch", editContactCityCallSearch.Text);
      StartActivity(intent);
    }

    protected override async Task StartWorkflow()
    {
      // The address book must be filled first, because LoadCallLog looks up unnamed calls in it.
      _initLocalContactsFromAddressbook();
      await LoadCallLog();
    }

    /// <summary>
    /// Builds the map with one contacts query for id and display name, then one phone query per
    /// contact. When two contacts share a normalized number, the first one read keeps it. An
    /// exception while reading one contact skips only that contact, and the outer loop continues.
    /// </summary>
    public void _initLocalContactsFromAddressbook()
    {
      addressBook.Clear();
      var uri = ContactsContract.Contacts.ContentUri;

      string[] projection = { ContactsContract.Contacts.InterfaceConsts.Id, ContactsContract.Contacts.InterfaceConsts.DisplayName };

      var cursor = ManagedQuery(uri, projection, null, null, null);

      // The do-while after MoveToFirst visits every row once and skips the loop entirely when the
      // cursor is empty.
      if (cursor.MoveToFirst())
      {
        do
        {
          try
          {
            var contactId = cursor.GetString(cursor.GetColumnIndex(projection[0]));
            var name      = cursor.GetString(cursor.GetColumnIndex(projection[1]));

            // The ? placeholder binds contactId as a selection argument instead of splicing it
            // into the query text.
            var phoneCursor = Android.App.Application.Context.ContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null, ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId + " = ?", new string[] { contactId }, null);

            while (phoneCursor.MoveToNext())
            {
              var phoneNumberStr = phoneCursor.GetString(phoneCursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number));
              if (!string.IsNullOrEmpty(phoneNumberStr))
              {
                phoneNumberStr = PhoneListSync.ClearPhoneNumber(phoneNumberStr);
                if (!addressBook.ContainsKey(phoneNumberStr))
                {
                  addressBook.Add(phoneNumberStr, name);
                }
              }
            }
            phoneCursor.Close();
          }
          catch  
          {
          }
        }

        while (cursor.MoveToNext());
      }
    }

    public async  Task LoadCallLog()
    {
      try
      {
        // Cleared first so that a repeated load does not append to the calls from the previous
        // run.
        callLogList.Clear();

        // Same permission rules as the contact list: both must be granted, the rationale dialog is
        // shown when requested, and both are then asked for. No dialog appears if both end up
        // Unknown.
        PermissionStatus statusContact = await CrossPermissions.Current.CheckPermissionStatusAsync<ContactsPermission>();
        PermissionStatus statusPhone = await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>();

        if (statusContact != PermissionStatus.Granted || statusPhone != PermissionStatus.Granted)
        {
          if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Contacts))
          {
            new AlertDialog.Builder(this).SetIcon(Android.Resource.Drawable.IcDialogAlert).SetTitle(Resources.GetText(Resource.String.pemission_error)).SetMessage(Resources.GetText(Resource.String.pemission_error_message)).Show();
          }
          statusContact = await CrossPermissions.Current.RequestPermissionAsync<ContactsPermission>();
          statusPhone = await CrossPermissions.Current.RequestPermissionAsync<PhonePermission>();
        }

        if (statusContact == PermissionStatus.Granted && statusPhone == PermissionStatus.Granted)
        {
          // Sorting by date descending puts the newest missed call first.
          string strOrder = string.Format("{0} desc", CallLog.Calls.Date);
          // Incoming 1, Outgoing 2, Missed 3
          string strWhere = string.Format("{0}={1}", CallLog.Calls.Type, 3/*Missed*/);  
          var cursor = this.ContentResolver.Query(CallLog.Calls.ContentUri, null, strWhere, null, strOrder);

          List<CallLogModel> notFoundContactList = new List<CallLogModel>();
          while (cursor.MoveToNext())
          {
            CallLogModel callLog = new CallLogModel();
            callLog.CallNumber =  cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.Number));
            callLog.CallDateTick = cursor.GetLong(cursor.GetColumnIndex(CallLog.Calls.Date));
            callLog.CallCountry = cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.CountryIso));
            callLog.CallName =  cursor.GetString(cursor.GetColumnIndex(CallLog.Calls.CachedName));
            callLog.CallType = (Model.CallType)cursor.GetInt(cursor.GetColumnIndex(CallLog.Calls.Type));

            // Names are looked up in this order: the call log's cached name, then the address-book
            // map by normalized number. Calls still unnamed are collected for one remote search.
            if(string.IsNullOrWhiteSpace(callLog.CallName))
            {
              string _contactName;
              if(addressBook.TryGetValue(PhoneListSync.ClearPhoneNumber(callLog.CallNumber), out _contactName))
              {
                callLog.CallName = _contactName;
              }
              else
              {
                notFoundContactList.Add(callLog);
              }
            }
            // Every call is added, named or not. The entries in notFoundContactList are the same
            // objects, so naming them later also changes this list.
            callLogList.Add(callLog);
          }
          cursor.Close();

          // Raw numbers, not normalized ones, are sent. The match below compares each contact's
          // phoneNumberSearchParameter with that raw number.
          List<string> parameterList = new List<string>(notFoundContactList.Count);
          parameterList.AddRange(notFoundContactList.Select((CallLogModel callLog) => { return callLog.CallNumber; }));
          List<Contact> contactList = Contact.FindContacts(parameterList, false, true);

          foreach (CallLogModel callLog in notFoundContactList)
          {
            bool contactFound = false;
            foreach (Contact contact in contactList)
            {
              if (contact.phoneNumberSearchParameter == callLog.CallNumber)
              {
                callLog.Contact = contact;
                // With a contact person, the name shows as that person, a line break, then the
                // contact name; otherwise only the contact name. The first matching contact wins.
                callLog.CallName = (string.IsNullOrWhiteSpace(contact.ansprechpartnerName))?contact.name: contact.ansprechpartnerName + "\n" + contact.name;
                contactFound = true;
                break;
              }
            }
            if (!contactFound)
            {
              // Calls that no search matched get the missing-data text instead of staying blank.
              callLog.CallName = this.Resources.GetText(Resource.String.missingDataFromContacts);
            }
          }
          this.listView.Adapter = new CallLogModelArrayAdapter(this, callLogList, listView);

        }
        else if (statusContact != PermissionStatus.Unknown || statusPhone != PermissionStatus.Unknown)
        {
          new AlertDialog.Builder(this).SetIcon(Android.Resource.Drawable.IcDialogAlert).SetTitle(Resources.GetText(Resource.String.pemission_error)).SetMessage(Resources.GetText(Resource.String.pemission_error_message)).Show();
        }
      } 
      catch (Exception)
      {
        // An exception from the permissions, the queries or the binding shows the call log load
        // error.
        new AlertDialog.Builder(this).SetIcon(Android.Resource.Drawable.IcDialogAlert).SetTitle(Resources.GetText(Resource.String.loadCalllog_error)).SetMessage(Resources.GetText(Resource.String.loadCalllog_error_message)).Show();
      }
    }
  }

  /// <summary>
  /// Adapter for the missed-call rows. It keeps the list view so the row listeners can map click
  /// positions back to items.
  /// </summary>
  public class CallLogModelArrayAdapter : BaseAdapter<CallLogModel>
  {
    private List<CallLogModel> CallLogModelList;
    private ListView listView;
    private Activity context;

    public CallLogModelArrayAdapter(Activity context, List<CallLogModel> list, ListView listView)
    {
      this.context = context;
      CallLogModelList = list;
      this.listView = listView;
    }

    public override CallLogModel this[int position]
    {
      get { return CallLogModelList[position]; }
    }

    public override int Count
    {
      get { return CallLogModelList.Count; }
    }

    public override long GetItemId(int position)
    {
      return position;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
      View view = convertView;
      // Views and listeners are set up only when a row is inflated. The listeners read the
      // position at click time, so a recycled row still acts on the item it currently shows.
      if (view == null)
      {
        view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.activity_missedcalls_entry, parent, false);

        TextView callDetailName = (TextView)view.FindViewById(Resource.Id.callName);
        TextView callDetailNumber = (TextView)view.FindViewById(Resource.Id.callType);
        TextView callDetailTime = (TextView)view.FindViewById(Resource.Id.callTime);

        ImageButton informationButton = (ImageButton)view.FindViewById(Resource.Id.cmdInfo);
        informationButton.SetOnClickListener(new CmdInfoClickListener(listView, CallLogModelList, context));


        ImageButton recallButton = (ImageButton)view.FindViewById(Resource.Id.cmdCall);
        recallButton.SetOnClickListener(new CmdCallClickListener(listView, CallLogModelList));

        view.Tag = new MissedCallEntryLayout()
        {
          CallDetailName = callDetailName,
          CallDetailNumber = callDetailNumber,
          CallDetailTime = callDetailTime,
          InformationButton = informationButton,
          RecallButton = recallButton,
        };
      }
      var holder = (MissedCallEntryLayout)view.Tag;
      var item = CallLogModelList[position];
      holder.CallDetailName.Text = item.CallName;
      holder.CallDetailNumber.Text = item.CallNumber;
      holder.CallDetailTime.Text = item.CallDate.ToShortDateString() + " " + item.CallDate.ToShortTimeString();
      // Invisible rather than Gone keeps the row layout stable. The info button shows only for
      // calls whose IsInPhoneContactList is false.
      holder.InformationButton.Visibility = (item.IsInPhoneContactList) ? ViewStates.Invisible : ViewStates.Visible;

      return view;
    }
  }

  /// <summary>
  /// Calls back the number of the clicked row through the platform dialer.
  /// </summary>
  public class CmdCallClickListener : Java.Lang.Object, IOnClickListener
  {
    private ListView listView;
    private List<CallLogModel> callLogModelList;

    public CmdCallClickListener(ListView listView, List<CallLogModel> callLogModelList)
    {
      this.listView = listView;
      this.callLogModelList = callLogModelList;
    }

    public void OnClick(View view)
    {
      // Reversed[Count - 1 - pos] is the original item at pos when the list view and the list have
      // the same count: with 4 rows and pos 0, invertedPos is 3, which is the first call.
      int pos = (listView.GetPositionForView((View)view.Parent));
      int invertedPos = listView.Count - 1 - pos;
      var reverseSortedCallLog = callLogModelList.AsEnumerable().Reverse().ToList();
      CallLogModel callLog = reverseSortedCallLog[invertedPos];

      IPhoneCallTask phoneDialer = CrossMessaging.Current.PhoneDialer;
      // The call is placed only when the dialer reports it can make calls; otherwise the click
      // does nothing.
      if (phoneDialer.CanMakePhoneCall)
      {
        phoneDialer.MakePhoneCall(callLog.CallNumber, null);
      }
    }
  }

  /// <summary>
  /// Shows a dialog built from the contact that LoadCallLog attached to the clicked call.
  /// </summary>
  public class CmdInfoClickListener : Java.Lang.Object, IOnClickListener
  {
    private ListView listView;
    private List<CallLogModel> callLogModelList;
    Context context;

    public CmdInfoClickListener(ListView listView, List<CallLogModel> callLogModelList, Context context)
    {
      this.listView = listView;
      this.callLogModelList = callLogModelList;
      this.context = context;
    }

    public async void OnClick(View view)
    {
      int pos = (listView.GetPositionForView((View)view.Parent));
      int invertedPos = listView.Count - 1 - pos;
      var reverseSortedCallLog = callLogModelList.AsEnumerable().Reverse().ToList();
      CallLogModel callLog = reverseSortedCallLog[invertedPos];

      Contact contact = callLog.Contact;

      // Same text layout as the contact list's info dialog: name and a blank line, then the
      // optional contact person, the labeled erpId line and the address lines.
      string message = contact.name + "\n\n";
      if (!string.IsNullOrWhiteSpace(contact.ansprechpartnerName))
      {
        message = message + contact.ansprechpartnerName + "\n";
      }
      if (!string.IsNullOrWhiteSpace(contact.erpId))
      {
        message = message + "RZA: " + contact.erpId + "\n";
      }
      if (!string.IsNullOrWhiteSpace(contact.address1))
      {
        message = message + "\n" + contact.address1 + "\n";
      }
      if (!string.IsNullOrWhiteSpace(contact.address2))
      {
        message = message + contact.address2 + "\n";
      }
      if (!string.IsNullOrWhiteSpace(contact.address3))
      {
        message = message + contact.address3 + "\n";
      }
      // Remote notes win when non-empty; otherwise the contact's local notes are appended if they
      // are not null.
      string _notes = await PhoneListSync.GetContactNotes(contact.id, Constants.DEFAULT_CLIENT_TIMEOUT);
      if (!string.IsNullOrEmpty(_notes))
      {
        message = message + "\n" + _notes;
      }
      else if (contact.notes != null)
      {
        message = message + "\n" + contact.notes;
      }
      AlertDialog.Builder d = new AlertDialog.Builder(context);
      d.SetIcon(Android.Resource.Drawable.IcDialogInfo);
      d.SetTitle(context.Resources.GetText(Resource.String.info));
      d.SetMessage(message);
      d.Show();
    }
  }

  /// <summary>
  /// Holder stored in each row's Tag, so GetView fills a recycled row without repeating
  /// FindViewById calls.
  /// </summary>
  public class MissedCallEntryLayout : Java.Lang.Object
  {
    public TextView CallDetailName { get; set; }
    public TextView CallDetailNumber { get; set; }
    public TextView CallDetailTime { get; set; }

    public ImageButton RecallButton { get; set; }
    public ImageButton InformationButton { get; set; }
  }
}
