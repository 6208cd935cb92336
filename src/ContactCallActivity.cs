/*
 * Shows a searchable list of contacts and an info dialog for any one of them. On startup the
 * activity binds its search fields and reads up to four search strings from the intent. If any of
 * them was passed, it searches at once; otherwise it waits for the search button. LoadContacts
 * secures the contacts and phone permissions, fetches either every contact or a filtered set,
 * shows the count and hands the list to an expandable adapter. CmdContactInfoClickListener maps a
 * clicked row back to its contact and builds a text dialog from its fields plus notes fetched
 * through PhoneListSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace WelriVo
{
  /// <summary>
  /// MainLauncher makes this the activity started from the launcher icon.
  /// </summary>
  [Activity(Label = "@string/button_nav_contacts", MainLauncher = true)]
  public class ContactCallActivity : MenuActivity
  {
    /// <summary>
    /// Starts empty with capacity zero, so the field is not null before the first search replaces
    /// it.
    /// </summary>
    private List<Contact> contactList = new List<Contact>(0);
    private ExpandableListView listView;

    private EditText editContactZipCallSearch;
    private EditText editContactCityCallSearch;
    private EditText editContactNameCallSearch;
    private EditText editContactTelCallSearch;
    private Button buttonContactCallSearch;
    private TextView textViewContaCallSearchResultCount;

    /// <summary>
    /// These hold the raw intent extras; null means that key was not passed.
    /// </summary>
    private string contactNameCallSearch;
    private string contactTelCallSearch;
    private string contactZipCallSearch;
    private string contactCityCallSearch;

    public ContactCallActivity() : base(Resource.Layout.activity_contactlist_call, Resource.Id.contactCallDrawerLayout) {}

    protected override async void InitGuiAccess()
    {
      listView = (ExpandableListView)FindViewById(Resource.Id.contactlist);
      editContactZipCallSearch = (EditText)FindViewById(Resource.Id.editContactZipCallSearch);
      editContactCityCallSearch = (EditText)FindViewById(Resource.Id.editContactCityCallSearch);
      editContactNameCallSearch = (EditText)FindViewById(Resource.Id.editContactNameCallSearch);
      editContactTelCallSearch = (EditText)FindViewById(Resource.Id.editContactTelCallSearch);

      // Splits each pair of fields across one row. Zip gets 0.25 and city gets 1 - 0.26 = 0.74,
      // with 0.26 as the third argument. Tel then gets 0.4 and name gets 0.59 with 0.41, which
      // leaves 0.01 between the two fields of each pair.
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
      textViewContaCallSearchResultCount = (TextView)FindViewById(Resource.Id.textViewContaCallSearchResultCount);

      // One non-null extra is enough to search on startup, and an empty string still counts.
      // MissedCallsActivity passes all four keys, so opening from there loads immediately; if
      // every field is blank, that load lists every contact.
      bool isSearch = false;

      contactNameCallSearch = Intent.GetStringExtra("contactNameCallSearch");
      if(contactNameCallSearch != null)
      {
        editContactNameCallSearch.Text = contactNameCallSearch;
        isSearch = true;
      }
      contactTelCallSearch = Intent.GetStringExtra("contactTelCallSearch");
      if (contactTelCallSearch != null)
      {
        editContactTelCallSearch.Text = contactTelCallSearch;
        isSearch = true;
      }

      contactZipCallSearch = Intent.GetStringExtra("contactZipCallSearch");
      if (contactZipCallSearch != null)
      {
        editContactZipCallSearch.Text = contactZipCallSearch;
        isSearch = true;
      }
      contactCityCallSearch = Intent.GetStringExtra("contactCityCallSearch");
      if (contactCityCallSearch != null)
      {
        editContactCityCallSearch.Text = contactCityCallSearch;
        isSearch = true;
      }
      if (isSearch)
      {
        await LoadContacts();
      }
    }

    private async void ButtonContactCallSearch_Click(object sender, EventArgs e)
    {
      await LoadContacts();
    }

    /// <summary>
    /// Left empty because loading here is driven by intent extras and the search button, not by the
    /// base workflow.
    /// </summary>
    protected override async Task StartWorkflow()
    {
    }
    
    /// <summary>
    /// True only when all four fields are null, empty or whitespace; the result decides between
    /// loading everything and filtering.
    /// </summary>
    private bool _isNullOrWhiteSpaceContactCallSearch()
    {
      return (string.IsNullOrWhiteSpace(editContactNameCallSearch.Text) &&
              string.IsNullOrWhiteSpace(editContactTelCallSearch.Text) &&
              string.IsNullOrWhiteSpace(editContactZipCallSearch.Text) &&
              string.IsNullOrWhiteSpace(editContactCityCallSearch.Text));
    }

    /// <summary>
    /// Both the contacts and the phone permission must be granted. If either is missing, the
    /// rationale dialog is shown when the contacts permission asks for it, and then both are
    /// requested. If both end up Unknown, no dialog appears; any other result that is not granted
    /// shows the permission error. An exception anywhere here ends in the load error dialog.
    /// </summary>
    public async Task LoadContacts()
    {
      try
      {
        PermissionStatus statusContact = await CrossPermissions.Current.CheckPermissionStatusAsync<ContactsPermission>();
        PermissionStatus statusPhone = await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>();

        if (statusContact != PermissionStatus.Granted || statusPhone != PermissionStatus.Granted)
        {
          if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Contacts))
          {
            AlertDialog.Builder d;
            d = new AlertDialog.Builder(this);
            d.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            d.SetTitle(Resources.GetText(Resource.String.pemission_error));
            d.SetMessage(Resources.GetText(Resource.String.pemission_error_message));
            d.Show();
          }
          statusContact = await CrossPermissions.Current.RequestPermissionAsync<ContactsPermission>();
          statusPhone = await CrossPermissions.Current.RequestPermissionAsync<PhonePermission>();
        }

        if (statusContact == PermissionStatus.Granted && statusPhone == PermissionStatus.Granted)
        {
          if (_isNullOrWhiteSpaceContactCallSearch())
          {
            contactList = Contact.GetAllContacts(false);
          }
          else
          {
            // The arguments go in the order tel, name, zip, city, which differs from the order of
            // the fields on screen.
            contactList = Contact.FindContacts(editContactTelCallSearch.Text, editContactNameCallSearch.Text, editContactZipCallSearch.Text, editContactCityCallSearch.Text, false);
          }

          // N0 adds group separators and drops decimals, so 1234 becomes "1,234" under an English
          // culture.
          textViewContaCallSearchResultCount.Text = this.GetString(Resource.String.contactSearchResultCount, string.Format("{0:N0}", contactList.Count));

          // A new adapter is built for each search, so the view reflects the contactList just
          // loaded.
          listView.SetAdapter(new ExpandableContactListAdapter(this, contactList, listView));
        }
        else if (statusContact != PermissionStatus.Unknown || statusPhone != PermissionStatus.Unknown)
        {
          AlertDialog.Builder d;
          d = new AlertDialog.Builder(this);
          d.SetIcon(Android.Resource.Drawable.IcDialogAlert);
          d.SetTitle(Resources.GetText(Resource.String.pemission_error));
          d.SetMessage(Resources.GetText(Resource.String.pemission_error_message));
          d.Show();
        }
      }
      catch
      {
        AlertDialog.Builder d;
        d = new AlertDialog.Builder(this);
        d.SetIcon(Android.Resource.Drawable.IcDialogAlert);
        d.SetTitle(Resources.GetText(Resource.String.loadCalllog_error));
        d.SetMessage(Resources.GetText(Resource.String.loadCalllog_error_message));
        d.Show();
      }
    }
  }

  /// <summary>
  /// Click handler for a contact row's info button. It keeps the list view and the list it was
  /// built from, so the item is resolved when clicked rather than when the row is bound.
  /// </summary>
  public class CmdContactInfoClickListener : Java.Lang.Object, View.IOnClickListener
  {
    private ListView listView;
    private List<Contact> contactList;
    Context context;

    public CmdContactInfoClickListener(ListView listView, List<Contact> contactList, Context context)
    {
      this.listView = listView;
      this.contactList = contactList;
      this.context = context;
    }

    public async void OnClick(View view)
    {
      // The clicked view's parent must be the row the list view knows. Indexing the reversed list
      // with Count - 1 - pos lands on original index pos when both counts match: with 5 rows and
      // pos 1, invertedPos is 3 and reversed[3] is original[1].
      int pos = (listView.GetPositionForView((View)view.Parent));
      int invertedPos = listView.Count - 1 - pos;
      var reverseSortedCallLog = contactList.AsEnumerable().Reverse().ToList();
      Contact contact = reverseSortedCallLog[invertedPos];

      // The message starts with the name and a blank line, then puts each non-blank optional field
      // on its own line. The erpId line carries a fixed label, and the first address line gets an
      // extra blank line before it.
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
      // Notes fetched with the default client timeout win when non-empty. Only otherwise do the
      // locally stored notes appear, and a null local value adds nothing.
      string _notes = await PhoneListSync.GetContactNotes(contact.id, Constants.DEFAULT_CLIENT_TIMEOUT);
      if (!string.IsNullOrEmpty(_notes))
      {
        message = message + "\n" + _notes;
      }
      else if (contact.notes != null)
      {
        message = message + "\n" + contact.notes;
      }
      AlertDialog.Builder d;
      d = new AlertDialog.Builder(context);
      d.SetIcon(Android.Resource.Drawable.IcDialogInfo);
      d.SetTitle(context.Resources.GetText(Resource.String.info));
      d.SetMessage(message);
      d.Show();
    }
  }
}
