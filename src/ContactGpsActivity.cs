/*
 * Finds the device position, turns it into a street address and lists contacts whose stored
 * coordinates lie within a user-chosen radius, nearest first. Both buttons set
 * searchDistanceInMeter and then run StartWorkflow. StartWorkflow resets the list, gets a location
 * through Xamarin.Essentials (falling back to the last known fix), reverse-geocodes it, shows the
 * address and calls LoadContactGpsList. That method reads the currentAddress and distance fields
 * set earlier, so the order is fixed: distance first, then address, then list. The cancellation
 * source of the location request is kept in a field so OnDestroy can cancel it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

using Android.App;
using Android.Locations;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Graphics;
using WelriVo.Model;

using Xamarin.Essentials;

namespace WelriVo
{
    [Activity(Label = "@string/button_nav_contactGps")]
    public class ContactGpsActivity : MenuActivity
    {
        ExpandableListView listView;
        EditText editDistance;

        TextView textView_CurrentPosition;
        TextView textView_Loading;
        TextView textView_NoContactGpsFound;

        Button cmdGpsContactSearch;
        ImageButton cmdGpsUpdate;
        
        /// <summary>
        /// Set as a side effect of _getCurrentLocation and read by StartWorkflow after that call
        /// returns, to mark the shown address as a last-known position.
        /// </summary>
        bool isLastKnownLocationUsed = false;

        CancellationTokenSource cts;

        List<Contact> contactList = new List<Contact>(0);
        /// <summary>
        /// Search radius in meters; both buttons reset it to 1000 when no valid whole number is
        /// entered.
        /// </summary>
        int searchDistanceInMeter = Constants.DEFAULT_DISTANCE;
        Address currentAddress = null;

        public ContactGpsActivity() : base(Resource.Layout.ContactGps, Resource.Id.nav_contactGps)
        {
        }

        protected async override void InitGuiAccess()
        {
            listView = FindViewById<ExpandableListView>(Resource.Id.expandableListView_TopList);

            textView_Loading = FindViewById<TextView>(Resource.Id.textView_Loading);
            textView_NoContactGpsFound = FindViewById<TextView>(Resource.Id.textView_NoContactGpsFound);

            editDistance = FindViewById<EditText>(Resource.Id.editDistance);
            editDistance.InputType = Android.Text.InputTypes.ClassNumber;

            textView_CurrentPosition = FindViewById<TextView>(Resource.Id.textView_CurrentPosition);

            cmdGpsContactSearch = FindViewById<Button>(Resource.Id.cmdGpsContactSearch);
            cmdGpsContactSearch.Click += new EventHandler(CmdGpsContactSearch_Click);

            cmdGpsUpdate = FindViewById<ImageButton>(Resource.Id.cmdGpsUpdate);
            cmdGpsUpdate.Click += new EventHandler(CmdGpsUpdate_Click);
        }

        async void CmdGpsContactSearch_Click(object sender, EventArgs e)
        {
            int tmpDistance;
            // For example, "2500" searches 2500 m. "2.5", "abc" or an empty field fail the
            // whole-number parse, so the field is cleared and 1000 m is used.
            if (int.TryParse(editDistance.Text, out tmpDistance))
            {
                searchDistanceInMeter = tmpDistance;
            }
            else
            {
                editDistance.Text = string.Empty;
                searchDistanceInMeter = Constants.DEFAULT_DISTANCE;
            }

            await StartWorkflow();
        }
        /// <summary>
        /// Refreshes the position with the default radius and clears any typed distance.
        /// </summary>
        async void CmdGpsUpdate_Click(object sender, EventArgs e)
        {
            searchDistanceInMeter = Constants.DEFAULT_DISTANCE;
            editDistance.Text = string.Empty;
            
            await StartWorkflow();
        }

        protected override async Task StartWorkflow()
        {
            textView_NoContactGpsFound.Visibility = ViewStates.Gone;
            textView_Loading.Visibility = ViewStates.Visible;
            
            contactList.Clear();
            // Clears the old results before the asynchronous lookups, so stale contacts are not
            // shown while loading.
            listView.SetAdapter(null as IExpandableListAdapter);

            currentAddress = await _getCurrentGeoLocationAddress();
            // A missing location, or an address that could not be resolved, takes this branch. The
            // null check comes first, so a failed last-known fallback still reports failure even
            // though the flag is set.
            if (currentAddress == null)
            {
                textView_CurrentPosition.Text = "Konnte aktuellen Standort nicht ermitteln.";
                textView_CurrentPosition.SetTextColor(Color.DarkOrange);

            }
            else if (isLastKnownLocationUsed)
            {
                textView_CurrentPosition.Text = currentAddress.Thoroughfare + " " + currentAddress.FeatureName + ", " + currentAddress.PostalCode + " " + currentAddress.Locality + ", " + currentAddress.CountryName +
                    "\n" + Resources.GetText(Resource.String.contactGps_lastKnownLocation);
                textView_CurrentPosition.SetTextColor(Color.DarkGray);
                textView_CurrentPosition.SetTypeface(null, TypefaceStyle.Italic);
            }
            else
            {
                textView_CurrentPosition.Text = currentAddress.Thoroughfare + " " + currentAddress.FeatureName + ", " + currentAddress.PostalCode + " " + currentAddress.Locality + ", " + currentAddress.CountryName;
                textView_CurrentPosition.SetTextColor(Color.Black);
                textView_CurrentPosition.SetTypeface(null, TypefaceStyle.Normal);
            }
            
            await LoadContactGpsList();

            textView_Loading.Visibility = ViewStates.Gone;
        }   

        /// <summary>
        /// Reverse-geocodes the location, asking for up to 10 addresses and keeping the first. An
        /// empty result, or a geocoder that fails (no network), gives null, which callers treat the
        /// same as having no location.
        /// </summary>
        protected async Task<Address> _getCurrentGeoLocationAddress()
        {
            Xamarin.Essentials.Location currentLocation = await _getCurrentLocation();
            if (currentLocation == null)
            {
                return null;
            }
          
            IList<Address> currentAdresses;
            try
            {
                currentAdresses = await new Geocoder(this).GetFromLocationAsync(currentLocation.Latitude, currentLocation.Longitude, 10);
            }
            catch (Java.IO.IOException)
            {
                return null;
            }
            var address = currentAdresses.FirstOrDefault();
            
            return address;
        }

        /// <summary>
        /// Distances are measured from the geocoded address's coordinates, not from the raw fix.
        /// With no address, the list is simply emptied.
        /// </summary>
        public async Task LoadContactGpsList()
        {
            try
            {
                if (currentAddress != null)
                {
                    contactList = WelriVo.Contact.GetAllContacts(false);
                    // Contacts without both coordinates are dropped before distance is computed,
                    // which keeps the double casts below from failing on null.
                    contactList = contactList.Where(contact => contact.longitude != null && contact.latitude != null).ToList();

                    var tmpAddressLocation = new GeoCoordinate(currentAddress.Latitude, currentAddress.Longitude);
                    foreach (var tmpContact in contactList)
                    {
                        tmpContact.distance = tmpAddressLocation.GetDistanceTo(new GeoCoordinate((double)tmpContact.latitude, (double)tmpContact.longitude));
                    }
                    // Keeps contacts at or within the radius, sorted nearest first. For example,
                    // with 1000 m, contacts at 1000 m and 300 m stay, ordered 300 then 1000, and
                    // one at 1001 m is dropped.
                    contactList = contactList.Where(contact => contact.distance <= this.searchDistanceInMeter).OrderBy(contact => contact.distance).ToList();

                    if (contactList.Count > 0)
                    {
                        textView_NoContactGpsFound.Visibility = ViewStates.Gone;
                        
                        // Customer IDs are fetched one contact at a time. Distinct means contacts
                        // sharing a customer cause only one lookup entry.
                        List<int> kundeIds = new List<int>(contactList.Count);
                        foreach (var tmpContact in contactList)
                        {
                            kundeIds.Add(await tmpContact.GetKundeId());
                        }
                        List<Model.CustomerContact> tmpCustomerContactList = await CustomerContact.GetCustomerContactsByKundeIds(kundeIds.Distinct().ToList(), 2000);
                        
                        listView.SetAdapter(new ExpandableContactGpsListAdapter(this, contactList, tmpCustomerContactList, listView));
                    }
                    else
                    {
                        // The radius is formatted with group separators from the current culture,
                        // for example 12500 becomes "12,500" in English.
                        textView_NoContactGpsFound.Text = GetString(Resource.String.contactGps_kundenWerdenNichtAngezeigt, string.Format("{0:#,0}", searchDistanceInMeter));
                        textView_NoContactGpsFound.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    listView.SetAdapter(null as IExpandableListAdapter);
                    contactList.Clear();
                }
            }
            catch
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetTitle(Resources.GetText(Resource.String.info_information));
                builder.SetMessage(Resources.GetText(Resource.String.contactGps_psPositions));
                builder.Show();
            }
        }
        
        async Task<Xamarin.Essentials.Location> _getCurrentLocation()
        {
	        try
	        {
                // Asks for a high-accuracy fix with a 10-second timeout. A fresh cancellation
                // source replaces the previous one each time.
                var request = new GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.High, TimeSpan.FromSeconds(10));
                cts = new CancellationTokenSource();
		        Xamarin.Essentials.Location tmpLocation = await Geolocation.GetLocationAsync(request, cts.Token);

		        // If no current fix arrives, the last known location is used and flagged so the
		        // address is labeled as such. That fallback can itself be null.
		        if (tmpLocation == null)
		        {
					tmpLocation = await Geolocation.GetLastKnownLocationAsync();
					isLastKnownLocationUsed = true;
                }
                else
                {
					isLastKnownLocationUsed = false;
                }

                return tmpLocation;
	        }
	        catch (FeatureNotSupportedException fnsEx)
	        {
	        }
	        catch (FeatureNotEnabledException fneEx)
	        {
	        }
	        catch (PermissionException pEx)
	        {
	        }
	        catch (Exception ex)
	        {
		        // Unable to get location
	        }
	        // Any of the caught exceptions ends up here, so callers see null and show the
	        // "position unknown" message.
	        return null;
        }
        
        protected override void OnDestroy()
        {
	        // Cancels a location request that may still be running when the activity goes away.
	        if (cts != null && !cts.IsCancellationRequested)
	        {
		        cts.Cancel();
	        }

	        base.OnDestroy();
        }
        
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
	        // Forwards the permission result to Xamarin.Essentials so its pending location
	        // permission requests complete.
	        Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

	        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
