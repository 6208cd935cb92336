/*
 * Feeds an expandable list of contacts. Contacts not flagged IsAnsprechpartner become group rows,
 * and flagged contacts with the same id become that group's child rows. Each row shows a name and
 * number, and group rows also show the formatted address and the child count. Every row gets two
 * listeners: one dials the number and the other opens a popup menu. The menu shows details,
 * navigates by geocoding the address, opens the QR scan or discounts screen, or starts and stops a
 * visit record passed to UpsertCustomerContact. headerList and childList are built once in the
 * constructor and read on every bind.
 */
namespace WelriVo
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Locations;
    using Android.OS;
    using Android.Runtime;
    using Android.Text;
    using Android.Text.Style;
    using Android.Views;
    using Android.Widget;
    using System.Threading.Tasks;
    using Java.Lang;
    using Java.Util;
    using Plugin.Messaging;
    using Android.Views.InputMethods;
    using WelriVo.Model;
    using Xamarin.Essentials;
    using System;
    using Android.Graphics;
    using Android.Util;
    using Android.Graphics.Drawables;
    using Android.Webkit;
    using static Android.Widget.PopupMenu;

    public class ExpandableContactListAdapter : BaseExpandableListAdapter
    {
        public Activity context;
        ListView listView;
        /// <summary>
        /// Maps each header contact to its child contacts. The constructor gives every header an
        /// entry, possibly empty, and GetGroupView relies on that when it indexes without a key
        /// check.
        /// </summary>
        public Dictionary<Contact, List<Contact>> childList = new Dictionary<Contact, List<Contact>>();
        public List<Contact> headerList;

        public override int GroupCount
        {
            get
            {
                return headerList.Count;
            }
        }

        public override bool HasStableIds
        {
            get
            {
                return false;
            }
        }

        public ExpandableContactListAdapter(Activity context, List<Contact> contactList, ListView listView)
        {
            this.context = context;
            this.listView = listView;

            headerList = contactList.Where(contact => !contact.IsAnsprechpartner).ToList();
            // When every contact is flagged IsAnsprechpartner, all of them become headers so the
            // list is not empty. Each such header then also collects itself, and every other
            // flagged contact with its id, as children.
            if (headerList.Count == 0 && contactList.Count > 0) {
                headerList = contactList.ToList();
            }
            foreach (Contact contact in headerList) {
                // Children are matched by equal id, not by reference, so a header with id 7 gets
                // every flagged contact whose id is 7.
                List<Contact> childList = contactList.Where(possibleAnsprechpartner => contact.id == possibleAnsprechpartner.id 
                                                                && possibleAnsprechpartner.IsAnsprechpartner).ToList();
                // Children without a number are dropped. ToList copies the matches first, because
                // removing items while a lazy Where enumerates the same list would throw.
                foreach (var entryToRemove in childList.Where(e => string.IsNullOrWhiteSpace(e.number)).ToList()) {
                    childList.Remove(entryToRemove);
                }
                // Dictionary.Add throws on an equal key, so two headers that are equal under
                // Contact's equality make the constructor fail.
                this.childList.Add(contact, childList);
            }
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // Looks up the header at the group position, then that header's child list; a position
            // outside either list throws.
            return childList[headerList[groupPosition]][childPosition];
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Ids are only positions. With HasStableIds false, the list does not expect them to
            // survive data changes.
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            Contact contact = headerList[groupPosition];
            if (childList.ContainsKey(contact)) { 
                return childList[contact].Count;
            }
            return 0;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, 
            ViewGroup parent)
        {
            View view = convertView;
            // Rows are recycled. Only a freshly inflated view looks up its child views and stores
            // them in Tag, so later binds reuse them without calling FindViewById.
            if (view == null)
            {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.history_details_row_entry_child, 
                    parent, false);

                TextView callDetailName = view.FindViewById<TextView>(Resource.Id.historyRowCallDetailName);
                TextView callDetailNumber = view.FindViewById<TextView>(Resource.Id.historyRowCallDetailNumber);
                ImageButton menuButton = view.FindViewById<ImageButton>(Resource.Id.callDetailRowMenuButton);
                ImageButton CmdContactCall = view.FindViewById<ImageButton>(Resource.Id.historyCmdContactCall);

                ImageView separator1 = view.FindViewById<ImageView>(Resource.Id.historyRowSeparator1);
                ImageView separator2 = view.FindViewById<ImageView>(Resource.Id.historyRowSeparator2);

                ContactCallEntryLayout entryLayout = new ContactCallEntryLayout { 
                    CallDetailName = callDetailName,
                    CallDetailNumber = callDetailNumber,
                    MenuButton = menuButton,
                    RecallButton = CmdContactCall,
                    Separator1 = separator1,
                    Separator2 = separator2,
                };

                view.Tag = entryLayout;

            }
            // Binding runs for new and recycled views alike, so all text and both listeners are
            // set every time, overwriting whatever the view showed for an earlier row.
            var item = (Contact)GetChild(groupPosition, childPosition);
            ContactCallEntryLayout entry = (ContactCallEntryLayout)view.Tag;

            // ansprechpartnerName is shown when present; otherwise the contact's name is shown.
            entry.CallDetailName.Text = string.IsNullOrWhiteSpace(item.ansprechpartnerName)
                                        ? item.name : item.ansprechpartnerName;
            entry.CallDetailNumber.Text = item.number;
            // The menu listener gets no customer contact, so its menu opens with Stop hidden.
            entry.MenuButton.SetOnClickListener(
                    new CmdMenuClickListener(entry.MenuButton, listView, item, null, this.context, false));
            entry.RecallButton.SetOnClickListener(new CmdContactCallClickListener(item));

            return view;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return headerList[groupPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
            {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.history_details_row_entry_header, 
                    parent, false);

                TextView callDetailName = view.FindViewById<TextView>(Resource.Id.historyRowCallDetailName);
                TextView callDetailNumber = view.FindViewById<TextView>(Resource.Id.historyRowCallDetailNumber);
                TextView callDetailAddress = view.FindViewById<TextView>(Resource.Id.historyRowCallDetailAddress);
                ImageView CmdExpandableMenu = view.FindViewById<ImageView>(Resource.Id.callDetailRowMenuButton);
                ImageButton CmdContactCall = view.FindViewById<ImageButton>(Resource.Id.historyCmdContactCall);
                TextView callDetailAnsprechpartner = view.FindViewById<TextView>(Resource.Id.historyRowCallAnsprechpartner);

                ContactCallEntryLayout entryLayout = new ContactCallEntryLayout {
                    CallDetailName = callDetailName,
                    CallDetailNumber = callDetailNumber,
                    CallAddress = callDetailAddress,
                    AnsprechpartnerCount = callDetailAnsprechpartner,
                    MenuButton = CmdExpandableMenu,
                    RecallButton = CmdContactCall
                };

                view.Tag = entryLayout;

            }
            // The toggle image is looked up on every bind instead of being kept in the Tag holder.
            ImageView expandableToggleButton = view.FindViewById<ImageView>(Resource.Id.historyRowsParent);

            // The arrow points up while the group is expanded and down while it is collapsed.
            if(isExpanded)
            {
                expandableToggleButton.SetImageResource(Resource.Drawable.arrow_up_float);
            }
            else
            {
                expandableToggleButton.SetImageResource(Resource.Drawable.arrow_down_float);
            }

            var entry = (ContactCallEntryLayout)view.Tag;
            var item = (Contact)GetGroup(groupPosition);
            entry.CallDetailName.Text = string.IsNullOrWhiteSpace(item.ansprechpartnerName) ? item.name : item.ansprechpartnerName;
            entry.CallDetailNumber.Text = item.number;
            entry.CallAddress.Text = item.FormatAddress();
            entry.MenuButton.SetOnClickListener(new CmdMenuClickListener(entry.MenuButton, listView, item, null, this.context, false));
            entry.RecallButton.SetOnClickListener(new CmdContactCallClickListener(item));
            // If there are no children, or the first child reports IsEmpty, the count and the
            // arrow are both set Invisible. This hides them but keeps their layout space, so the
            // row keeps its shape.
            if (childList[item].Count == 0 || childList[item][0].IsEmpty)
            {
                entry.AnsprechpartnerCount.Visibility = ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.historyRowsParent).Visibility = ViewStates.Invisible;
            }
            else
            {
                entry.AnsprechpartnerCount.Visibility = ViewStates.Visible;
                view.FindViewById<ImageView>(Resource.Id.historyRowsParent).Visibility = ViewStates.Visible;
                // Shows the child count as text, for example "3" for a header with three children.
                entry.AnsprechpartnerCount.Text = childList[item].Count.ToString();
            }
            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            // Rows themselves are not selectable; every action goes through the row's buttons.
            return false;
        }

    }

    /// <summary>
    /// On click, dials the stored contact's number through the messaging plugin's phone dialer.
    /// </summary>
    public class CmdContactCallClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private Contact contact;

        public CmdContactCallClickListener(Contact contact)
        {
            this.contact = contact;
        }

        public void OnClick(View view)
        {
            var phoneDialer = CrossMessaging.Current.PhoneDialer;

            // If the device reports that it cannot make calls, the click does nothing.
            if (phoneDialer.CanMakePhoneCall)
                phoneDialer.MakePhoneCall(contact.number);
        }

    }

    /// <summary>
    /// Builds and shows the popup menu for a row and handles its items. It keeps the customer
    /// contact it was given and replaces it with the saved result after a visit start or stop.
    /// </summary>
    public class CmdMenuClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private Contact contact;
        private Model.CustomerContact customerContact;
        private Android.Content.Context context;
        private bool isCustomerContactSupported;
        private View anchor;

        public CmdMenuClickListener(View anchor, ListView listView, Contact contact, Model.CustomerContact customerContact, 
                                Android.Content.Context context, bool isCustomerContactSupported = true)
        {
            this.anchor = anchor;
            this.contact = contact;
            this.customerContact = customerContact;
            this.context = context;
            this.isCustomerContactSupported = isCustomerContactSupported;
        }

        public async void OnClick(View view)
        {
            string notesValue = null;
            // Notes are fetched in the background and not awaited. notesValue is filled in only
            // when that task completes successfully; until then the Details item falls back to
            // contact.notes.
            PhoneListSync.GetContactNotes(contact.id).ContinueWith(task =>
            {
                notesValue = task.Result;
            }, TaskContinuationOptions.OnlyOnRanToCompletion);

            var popupMenu = new PopupMenu(context, anchor);
            popupMenu.Inflate(Resource.Menu.XCallListRowMenu);

            // Exactly one of Start and Stop stays visible. Stop is hidden when there is no
            // customer contact, when DatumZeitBis is set, or when Datum is from an earlier day.
            // Start is hidden only for an open record whose Datum is today.
            if (this.customerContact == null)
            {
                // bisher nicht erfasst - Start sichtbar
                popupMenu.Menu.FindItem(Resource.Id.historyXCallListRowMenu_Stop).SetVisible(false);
            }
            else
            {
                if (this.customerContact.DatumZeitBis.HasValue)
                {
                    popupMenu.Menu.FindItem(Resource.Id.historyXCallListRowMenu_Stop).SetVisible(false);
                }
                else
                {
                    // Datum.Value is read without a check, so an open record must have Datum set.
                    if (this.customerContact.Datum.Value.Date == System.DateTime.Today)
                    {
                        popupMenu.Menu.FindItem(Resource.Id.historyXCallListRowMenu_Start).SetVisible(false);
                    }
                    else
                    {
                        popupMenu.Menu.FindItem(Resource.Id.historyXCallListRowMenu_Stop).SetVisible(false);
                    }
                }
            }

            // The handler is async, so each branch's awaits run after the menu has closed. The
            // branch is chosen by the clicked item's id.
            popupMenu.MenuItemClick += new System.EventHandler<PopupMenu.MenuItemClickEventArgs>(async (popupMenu, eventArgs) =>
            {
                if (eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_Details)
                {
                    // The message holds the name, then a blank line, then the optional
                    // ansprechpartnerName and RZA lines. A blank line comes before the address
                    // lines and another before the notes at the end. Fetched notes take precedence
                    // over contact.notes.
                    string dialogMessage = contact.name + "\n\n";
                    if (! string.IsNullOrWhiteSpace(contact.ansprechpartnerName))
                    {
                        dialogMessage += contact.ansprechpartnerName + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(contact.erpId))
                    {
                        dialogMessage += "RZA: " + contact.erpId + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(contact.address1))
                    {
                        dialogMessage += "\n" + contact.address1 + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(contact.address2))
                    {
                        dialogMessage += contact.address2 + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(contact.address3))
                    {
                        dialogMessage += contact.address3 + "\n";
                    }
                    if (!string.IsNullOrEmpty(notesValue))
                    {
                        dialogMessage += "\n" + notesValue;
                    }
                    else if (contact.notes != null)
                    {
                        dialogMessage += "\n" + contact.notes;
                    }

                    // The dialog has no buttons; it is dismissed with back or by tapping outside
                    // it.
                    new AlertDialog.Builder(context)
                    .SetIcon(global::Android.Resource.Drawable.IcDialogInfo)
                    .SetTitle(context.Resources.GetText(Resource.String.details))
                    .SetMessage(dialogMessage)
                    .Show();
                }
                else if (eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_Navigate)
                {
                    try
                    {
                        // Throws when the checked maps package is not installed. Control then
                        // moves to the outer catch, which shows the install prompt.
                        context.PackageManager.GetApplicationInfo("com.google.android.apps.maps", 0);

                        // Blank address fields are kept, so the query can contain empty parts such
                        // as "Main St 1, , Town".
                        var location = $"{contact.address1}, {contact.address2}, {contact.address3}";
                        // Asks the geocoder for at most one match and takes it, or null when there
                        // is none.
                        var addressname = (await new Geocoder(context).GetFromLocationNameAsync(location, 1)).FirstOrDefault();

                        if (addressname != null)
                        {
                            try
                            {
                                Xamarin.Essentials.Location googleLocation = new Xamarin.Essentials.Location(addressname.Latitude, addressname.Longitude);

                                var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving, Name = contact.name };

                                // Any failure while opening the map is swallowed, so the user sees
                                // nothing in that case.
                                await Map.OpenAsync(googleLocation, options);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            //markers not accurate alert dialog
                            AlertDialog alert = new AlertDialog.Builder(context)
                                .SetMessage(context.GetString(Resource.String.xcalllistrow_locatenotaccurate, location))
                                .SetCancelable(true)
                                .SetPositiveButton(context.GetString(Resource.String.ok), new CmdOpenGoogleMapsListener())
                                .Create();
                            // The message includes the searched address text. Its OK button
                            // launches the geo handler without a position.
                            alert.Show();
                        }
                    }
                    catch
                    {
                        AlertDialog alert = new AlertDialog.Builder(context)
                            .SetMessage(context.GetString(Resource.String.xcalllistrow_locatenotinstalled))
                            .SetCancelable(true)
                            .SetPositiveButton(context.GetString(Resource.String.yes), new CmdInstallGoogleMapsListener(context))
                            .Create();
                        // The Yes button opens the store listing for the maps package.
                        alert.Show();
                    }
                }
                else if (eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_QrScan)
                {
                    // Extras are passed as strings under fixed keys, and the id goes through
                    // ToString. QrScannerActivity must read the same keys and parse the id.
                    Intent qrScanner = new Intent(context, typeof(QrScannerActivity));
                    qrScanner.PutExtra("contactId_forQr", contact.id.ToString());
                    qrScanner.PutExtra("contactName_forQr", contact.name);
                    qrScanner.PutExtra("contactAddress_forQr", contact.FormatAddress());
                    context.StartActivity(qrScanner);
                }
                else if (eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_Discounts)
                {
                    // Uses the same three values as the QR branch, under keys of its own that
                    // DiscountsActivity must read.
                    Intent discountsActivity = new Intent(context, typeof(DiscountsActivity));
                    discountsActivity.PutExtra("contactId_forDiscounts", contact.id.ToString());
                    discountsActivity.PutExtra("contactName_forDiscounts", contact.name);
                    discountsActivity.PutExtra("contactAddress_forDiscounts", contact.FormatAddress());
                    context.StartActivity(discountsActivity);
                }
                else if (eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_Start          ||
                         eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_Stop        )
                {
                    bool isStart = eventArgs.Item.ItemId == Resource.Id.historyXCallListRowMenu_Start;
                    try
                    {
                        WelriVo.Model.User user = await Registration.GetUserAsync();

                        Model.CustomerContact _customerContact = new Model.CustomerContact();

                        // Only a Stop on an existing record reuses its Id and KundeId, so that
                        // record is updated. A Start, or a Stop with no record, builds a new
                        // record whose KundeId comes from contact.GetKundeId().
                        if ((this.customerContact != null) && (! isStart))
                        {
                            _customerContact.Id      = this.customerContact.Id;
                            _customerContact.KundeId = this.customerContact.KundeId;
                        }
                        else
                        {
                            _customerContact.KundeId = await contact.GetKundeId();
                        }

                        // Start fills only Datum and Stop fills only DatumZeitBis, each with the
                        // local current time.
                        if (isStart)
                        {
                            _customerContact.Datum      = DateTime.Now;
                        }
                        else
                        {
                            _customerContact.DatumZeitBis = DateTime.Now;
                        }

                        _customerContact.VertreterId = user.VertreterId;
                        _customerContact.AdressId    = contact.id;
                        _customerContact.Besuchsgrund = "search";

                        // If no location is available, both coordinates stay null and the record
                        // is still sent.
                        var location = await WelriVo.Model.GeoCoordinate.GetCurrentLocation();
                        _customerContact.Longitute = location?.Longitude;
                        _customerContact.Latitude  = location?.Latitude;

                        // Keeps the saved record, so the next time this listener opens its menu,
                        // Start or Stop is chosen from it. A rebind creates a new listener with a
                        // null record.
                        this.customerContact = await WelriVo.CustomerContact.UpsertCustomerContact(_customerContact, 2000);
                    }
                    catch
                    {
                        // Any failure in this branch, from the user lookup to the upsert, ends
                        // here. The title says whether Start or Stop failed.
                        AlertDialog alert = new AlertDialog.Builder(context)
                            .SetIcon(global::Android.Resource.Drawable.IcDialogAlert)
                            .SetTitle(context.Resources.GetText(isStart ? Resource.String.xcalllistrow_startvisit : Resource.String.xcalllistrow_stopvisit))
                            .SetMessage(context.Resources.GetText(Resource.String.visit_update_error))
                            .Show();
                    }
                }
            });

            // The menu is shown at once, even if the notes task is still running.
            popupMenu.Show();
        }

        /// <summary>
        /// Dialog button handler that opens the app store listing for the maps package checked in
        /// the Navigate branch.
        /// </summary>
        public class CmdInstallGoogleMapsListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            private Android.Content.Context context;

            public CmdInstallGoogleMapsListener(Android.Content.Context context)
            {
                this.context = context;
            }

            public void OnClick(IDialogInterface dialog, int which)
            {
                context.StartActivity(
                    new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.google.android.apps.maps")));
            }
        }

        public class CmdOpenGoogleMapsListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            public void OnClick(IDialogInterface dialog, int which)
            {
                // Opens a geo URI with no coordinates, leaving the choice of place to the app that
                // handles it. The returned task is not awaited.
                Launcher.OpenAsync("geo:");
            }
        }
    }

}
