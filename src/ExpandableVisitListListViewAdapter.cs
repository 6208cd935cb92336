/*
 * Shows visit lists as an expandable list and handles the actions on each visit.
 * ExpandableVisitListListViewAdapter uses each visit list as a group and its visits as children,
 * filling rows through holder objects kept in the view Tag. Child rows attach
 * CmdVisitListClickListener, which dials the visit address's number, and
 * CmdVisitListMenuClickListener. Its popup shows address details, starts navigation, opens the QR
 * scanner or discounts screen, or starts and ends a customer contact through the API. VisitLists
 * fetches the visit lists from the REST API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Plugin.Messaging;

namespace WelriVo
{
	using WelriVo.Model;
	using Xamarin.Essentials;

	public class ExpandableVisitListListViewAdapter : BaseExpandableListAdapter
	{
		public Activity context;

		readonly ListView listView;
		public List<VisitList> headerList;
		/// <summary>
		/// Only visit lists with at least one visit get an entry; GetChildrenCount and GetGroupView
		/// treat a missing key as having no children.
		/// </summary>
		public Dictionary<VisitList, List<Visit>> childList = new Dictionary<VisitList, List<Visit>>();

		List<Model.CustomerContact> customerContacts;

		public ExpandableVisitListListViewAdapter(Activity context, List<VisitList> visitLists, List<Model.CustomerContact> customerContacts, ListView listView)
		{
			this.context = context;
			this.listView = listView;
			// headerList refers to the caller's list itself, so groups also include visit lists
			// without visits, which show no arrow and zero children.
			this.headerList = visitLists;
			this.customerContacts = customerContacts;

			foreach (var visitList in visitLists)
			{
				if (visitList.Visits.Any())
				{
					childList.Add(visitList, visitList.Visits);
				}
			}
		}

		public override int GroupCount => headerList.Count;

		public override bool HasStableIds => false;

		public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
		{
			return childList[headerList[groupPosition]][childPosition];
		}

		public override long GetChildId(int groupPosition, int childPosition)
		{
			return childPosition;
		}

		public override int GetChildrenCount(int groupPosition)
		{
			var key = headerList[groupPosition];
			if (childList.ContainsKey(key))
			{
				return childList[key].Count;
			}
			else
			{
				return 0;
			}
		}

		public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
		{
			var view = convertView;
			if (view == null)
			{
				view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.VisitEntry, parent, false);
				TextView VisitMetaInfo = view.FindViewById<TextView>(Resource.Id.VisitMetaInfo);
				TextView name = view.FindViewById<TextView>(Resource.Id.CallDetailName);
				TextView numberView = view.FindViewById<TextView>(Resource.Id.CallDetailNumber);
				ImageButton menu = view.FindViewById<ImageButton>(Resource.Id.menuButton);
				ImageButton cmdTel = view.FindViewById<ImageButton>(Resource.Id.recallButton);
				ImageView separator1 = view.FindViewById<ImageView>(Resource.Id.separator1);
				ImageView separator2 = view.FindViewById<ImageView>(Resource.Id.separator2);

				view.Tag = new VisitEntryLayout
				{
					VisitMetaInfo = VisitMetaInfo,
					CallDetailName = name,
					CallDetailNumber = numberView,
					MenuButton = menu,
					RecallButton = cmdTel,
					Separator1 = separator1,
					Separator2 = separator2,
				};
			}

			var model = (Visit)GetChild(groupPosition, childPosition);
			var holder = (VisitEntryLayout)view.Tag;
			// Uses the German kind and status texts when Constants.OsLanguage is "de" and the
			// English ones otherwise, producing "kind (status) - " followed by the localized done
			// or open string.
			holder.VisitMetaInfo.Text = (Constants.OsLanguage == "de" ? model.KindTextDe : model.KindTextEn) +
			                            " (" + (Constants.OsLanguage == "de" ? model.StatusTextDe : model.StatusTextEn) + ") - " + (model.Done ? context.Resources.GetText(Resource.String.visit_list_visit_done) : context.Resources.GetText(Resource.String.visit_list_visit_open));
			holder.CallDetailName.Text = model.Address?.Name;

			// The number is cleaned and then formatted with "AT" as the default country; a blank
			// result clears the number text and later hides the call button.
			var number = PhoneListSync.ClearPhoneNumber(model.Address?.PhoneNumberPrimary);
			if (!string.IsNullOrWhiteSpace(number))
			{
				number = PhoneNumberUtils.FormatNumber(number, "AT");
				holder.CallDetailNumber.Text = number;
			}
			else
			{
				holder.CallDetailNumber.Text = null;
			}

			// Without an address neither button has anything to act on, so both are hidden; with
			// an address, the call button also depends on having a number.
			if (model.Address != null)
			{
				// create a btn onclick listener to use in the setOnClickListener() method
				if (!string.IsNullOrWhiteSpace(number))
				{
					holder.RecallButton.SetOnClickListener(new CmdVisitListClickListener(model));
					// Visibility is set in every branch because a recycled view may still carry
					// the previous row's state.
					holder.RecallButton.Visibility = ViewStates.Visible;
				}
				else
				{
					holder.RecallButton.Visibility = ViewStates.Invisible;
				}

				Model.CustomerContact customerContact = null;
				foreach (var c in customerContacts)
				{
					// Waits synchronously on GetKundeId for each candidate until a KundeId
					// matches; no match leaves customerContact null.
					if (c.KundeId == model.GetKundeId().GetAwaiter().GetResult())
					{
						customerContact = c;
						break;
					}
				}

				holder.MenuButton.SetOnClickListener(new CmdVisitListMenuClickListener(holder.MenuButton, listView, model, customerContact, context, false));
				holder.MenuButton.Visibility = ViewStates.Visible;
			}
			else
			{
				holder.RecallButton.Visibility = ViewStates.Invisible;
				holder.MenuButton.Visibility = ViewStates.Invisible;
			}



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
			var view = convertView;
			if (view == null)
			{
				view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.VisitListEntryGroup, parent, false);
				TextView visitListNote = view.FindViewById<TextView>(Resource.Id.visitListNote);
				TextView visitListDate = view.FindViewById<TextView>(Resource.Id.visitListDate);

				view.Tag = new VisitListEntryLayout
				{
					VisitListNote = visitListNote,
					VisitListDate = visitListDate,
				};
			}

			ImageView arrow = view.FindViewById<ImageView>(Resource.Id.list_item_arrow);

			if (isExpanded)
			{
				arrow.SetImageResource(Resource.Drawable.ic_keyboard_arrow_up_black_18dp);
			}
			else
			{
				arrow.SetImageResource(Resource.Drawable.ic_keyboard_arrow_down_black_18dp);
			}

			var holder = (VisitListEntryLayout)view.Tag;
			var model = (VisitList)GetGroup(groupPosition);
			// Shows the visit count and the note, or "-" for a blank note, so three visits with no
			// note read "3: -".
			holder.VisitListNote.Text = $"{model.Visits.Count}: {(string.IsNullOrWhiteSpace(model.Note) ? "-" : model.Note)}";
			holder.VisitListDate.Text = model.Date.ToShortDateString();

			if (!childList.ContainsKey(model) || childList[model].Count == 0)
			{
				view.FindViewById<ImageView>(Resource.Id.list_item_arrow).Visibility = ViewStates.Invisible;
			}
			else
			{
				view.FindViewById<ImageView>(Resource.Id.list_item_arrow).Visibility = ViewStates.Visible;
			}

			return view;
		}

		public override bool IsChildSelectable(int groupPosition, int childPosition)
		{
			return false;
		}
	}

	/// <summary>
	/// Dials the visit address's primary number when clicked, cleaning and formatting the number
	/// again at click time just as GetChildView does.
	/// </summary>
	public class CmdVisitListClickListener : Java.Lang.Object, View.IOnClickListener
	{
		readonly Visit visit;

		public CmdVisitListClickListener(Visit visit)
		{
			this.visit = visit;
		}

		public void OnClick(View view)
		{
			var phoneDialer = CrossMessaging.Current.PhoneDialer;
			// Nothing happens if the device cannot place calls or the cleaned number is blank.
			if (phoneDialer.CanMakePhoneCall)
			{
				var number = PhoneListSync.ClearPhoneNumber(visit.Address?.PhoneNumberPrimary);
				if (!string.IsNullOrWhiteSpace(number))
				{
					number = PhoneNumberUtils.FormatNumber(number, "AT");
					phoneDialer.MakePhoneCall(number);
				}
			}
		}
	}

	/// <summary>
	/// Builds a popup menu for one visit's address each time its button is clicked. The item
	/// handlers read address, visit and customerContact from this listener, and customerContact is
	/// replaced after each successful upsert, so later clicks see the saved state.
	/// </summary>
	public class CmdVisitListMenuClickListener : Java.Lang.Object, View.IOnClickListener
	{
		/// <summary>
		/// Taken from visit.Address at construction; the handlers assume an address is present,
		/// which the adapter ensures by attaching this listener only when Address is not null.
		/// </summary>
		Phone address;
		readonly Visit visit;
		Model.CustomerContact customerContact;
		readonly bool isCustomerContactSupported;
		readonly Context context;
		readonly View anchor;

		public CmdVisitListMenuClickListener(View anchor, ListView listView, Visit visit, Model.CustomerContact customerContact, Context context, bool isCustomerContactSupported = true)
		{
			this.anchor = anchor;
			this.visit = visit;
			this.customerContact = customerContact;
			this.isCustomerContactSupported = isCustomerContactSupported;
			address = visit.Address;
			this.context = context;
		}

		public async void OnClick(View view)
		{
			// Get notes from API
			string notesValue = null;
			// The notes request is started but not awaited. Its continuation sets notesValue only
			// when the task ran to completion, so the details dialog shows these notes if they
			// arrived before an item was chosen and otherwise falls back to visit.Address.Notes.
			PhoneListSync.GetContactNotes(visit.Address.Id, Constants.DEFAULT_CLIENT_TIMEOUT).ContinueWith(task =>
				{
					notesValue = task.Result;
				},
				TaskContinuationOptions.OnlyOnRanToCompletion);

			PopupMenu popupMenu = new PopupMenu(context, anchor);
			popupMenu.Inflate(Resource.Menu.ContactMenu);

			// Hide customer contact actions in case is not a customer
			if (this.customerContact != null && (this.customerContact.DatumZeitBis == null && this.customerContact.Datum.Value.Date == DateTime.Today))
			{
				// Reached when the stored contact is still open (no DatumZeitBis) and dated today,
				// so only the end item shows; every other state, including no contact, hides the
				// end item instead. Because this runs on each click, a contact started here offers
				// the end item the next time.
				popupMenu.Menu.FindItem(Resource.Id.exec_customer_contact_start).SetVisible(false);
			}
			else
			{
				// Default
				popupMenu.Menu.FindItem(Resource.Id.exec_customer_contact_end).SetVisible(false);
			}

			// Each click creates a new popup with its own handler, so a handler belongs to exactly
			// one menu.
			popupMenu.MenuItemClick += async (sender, eventArgs) =>
			{
				if (eventArgs.Item.ItemId == Resource.Id.exec_address_details)
				{
					// Example with name N, ERP id E and street S: "N\n\nRZA: E\n\nS\n", followed
					// by whichever zip/city, country and notes lines are present.
					var text = $"{address.Name}\n\n";
					if (!string.IsNullOrWhiteSpace(address.ErpId))
					{
						text += $"RZA: {address.ErpId}\n";
					}

					if (!string.IsNullOrWhiteSpace(address.Street))
					{
						text += $"\n{address.Street}\n";
					}

					if (!string.IsNullOrWhiteSpace(address.ZipCode))
					{
						// The city is shown only together with a non-blank zip code.
						text += $"{address.ZipCode} {address.City}\n";
					}

					if (!string.IsNullOrWhiteSpace(address.Country))
					{
						text += $"{address.Country}\n";
					}

					if (!string.IsNullOrEmpty(notesValue))
					{
						text += $"\n{notesValue}";
					}
					else if (visit.Address.Notes != null)
					{
						text += $"\n{visit.Address.Notes}";
					}


					new AlertDialog.Builder(context)
						.SetIcon(Android.Resource.Drawable.IcDialogInfo)
						.SetTitle(context.Resources.GetText(Resource.String.contact_address_title))
						.SetMessage(text)
						.Show();
				}
				else if (eventArgs.Item.ItemId == Resource.Id.exec_location_directions)
				{
					// https://stackoverflow.com/questions/2662531/launching-google-maps-directions-via-an-intent-on-android/2662881#2662881
					//Open Google Maps  for point to point navigation
					try
					{
						// GetApplicationInfo throws when the maps package is not installed, which
						// sends control to the outer catch and its install prompt.
						context.PackageManager.GetApplicationInfo("com.google.android.apps.maps", 0);

						var address = $"{this.address.Street}, {this.address.ZipCode} {this.address.City}, {this.address.Country}";
						// The address text is geocoded to at most one result.
						var locations = await new Android.Locations.Geocoder(context).GetFromLocationNameAsync(address, 1);

						var foundAddress = locations.FirstOrDefault();
						if (foundAddress != null)
						{
							try
							{
								var location = new Xamarin.Essentials.Location(foundAddress.Latitude, foundAddress.Longitude);
								var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving, Name = this.address.Name };

								// Opens driving navigation to the geocoded point, labelled with
								// the address name; any failure at this step is ignored.
								await Map.OpenAsync(location, options);
							}
							catch
							{
								// No maps app, or no location found
							}
						}
						else
						{
							// When geocoding finds nothing, a dialog names the address, and its
							// button opens a generic "geo:" URI.
							Dialog errorDialog = new AlertDialog.Builder(context)
								.SetMessage(context.GetString(Resource.String.contact_map_not_found, address))
								.SetCancelable(true)
								.SetPositiveButton(context.GetString(Resource.String.update_ok), new CmdOpenGoogleMapsListener())
								.Create();
							errorDialog.Show();
						}
					}
					catch
					{
						// Reached for any exception in this branch outside the inner try,
						// geocoding included, and offers to open the maps store page.
						Dialog errorDialog = new AlertDialog.Builder(context)
							.SetMessage(context.GetString(Resource.String.contact_map_not_installed))
							.SetCancelable(true)
							.SetPositiveButton(context.GetString(Resource.String.update_yes), new CmdInstallGoogleMapsListener(context))
							.Create();
						errorDialog.Show();
					}
				}
				else if (eventArgs.Item.ItemId == Resource.Id.exec_qr_scanner)
				{
					// Passes the address id as a string, together with the name and the formatted
					// address, as extras for the QR scanner screen.
					var intent = new Intent(context, typeof(QrScannerActivity)).PutExtra("contactId_forQr", this.address.Id.ToString())
						.PutExtra("contactName_forQr", this.address.Name)
						.PutExtra("contactAddress_forQr", _formatAddress(this.address));
					context.StartActivity(intent);
				}
				else if (eventArgs.Item.ItemId == Resource.Id.exec_discount)
				{
					// Uses the same extras pattern as the QR scanner, with the discounts keys.
					var intent = new Intent(context, typeof(DiscountsActivity))
						.PutExtra("contactId_forDiscounts", this.address.Id.ToString())
						.PutExtra("contactName_forDiscounts", this.address.Name)
						.PutExtra("contactAddress_forDiscounts", _formatAddress(this.address));
					context.StartActivity(intent);
				}
				else if (eventArgs.Item.ItemId == Resource.Id.exec_customer_contact_start || eventArgs.Item.ItemId == Resource.Id.exec_customer_contact_end) // Start & end customer contact
				{
					// Both menu items share this path; isStart decides which timestamp is set.
					var isStart = eventArgs.Item.ItemId == Resource.Id.exec_customer_contact_start;
					try
					{
						var user = await Registration.GetUserAsync();
						var customerContact = new Model.CustomerContact();

						// Ending reuses the stored contact's Id and KundeId so the upsert updates
						// that record; starting, or ending without a stored contact, builds a new
						// one with the KundeId from the visit.
						if (this.customerContact != null && !isStart)
						{
							customerContact.Id = this.customerContact.Id;
							customerContact.KundeId = this.customerContact.KundeId;
						}
						else
						{
							customerContact.KundeId = await visit.GetKundeId();
						}

						if (isStart)
						{
							// A start sets only Datum and an end sets only DatumZeitBis, both to
							// the local current time.
							customerContact.Datum = DateTime.Now;
						}
						else
						{
							customerContact.DatumZeitBis = DateTime.Now;
						}

						customerContact.VertreterId = user.VertreterId;
						customerContact.AdressId = visit.Address.Id;
						customerContact.Besuchsgrund = "visit";

						// A null location leaves both coordinates null instead of failing.
						var location = await GeoCoordinate.GetCurrentLocation();
						customerContact.Longitute = location?.Longitude;
						customerContact.Latitude = location?.Latitude;

						var savedCustomerContact = await CustomerContact.UpsertCustomerContact(customerContact);

						// Keep reference to local element for further updates
						this.customerContact = savedCustomerContact;
					}
					catch
					{
						// Any exception from the user lookup, the KundeId, the location or the
						// upsert ends up here; the dialog title names the start or end action.
						new AlertDialog.Builder(context)
							.SetIcon(Android.Resource.Drawable.IcDialogAlert)
							.SetTitle(context.Resources.GetText(isStart ? Resource.String.start_visit : Resource.String.end_visit))
							.SetMessage(context.Resources.GetText(Resource.String.service_error_customer_contact_upsert))
							.Show();
					}
				}
			};

			popupMenu.Show();
		}

		/// <summary>
		/// Builds the address without the name: "\nS\n" for street S, then "Z C\n" for zip Z and
		/// city C, then "K\n" for country K, skipping blank parts.
		/// </summary>
		string _formatAddress(Phone address)
		{
			var text = string.Empty;
			if (!string.IsNullOrWhiteSpace(address.Street))
			{
				text += $"\n{address.Street}\n";
			}

			if (!string.IsNullOrWhiteSpace(address.ZipCode))
			{
				text += $"{address.ZipCode} {address.City}\n";
			}

			if (!string.IsNullOrWhiteSpace(address.Country))
			{
				text += $"{address.Country}\n";
			}
			return text;
		}

		/// <summary>
		/// Opens the maps app's store page through a market URI when the dialog button is pressed.
		/// </summary>
		public class CmdInstallGoogleMapsListener : Java.Lang.Object, IDialogInterfaceOnClickListener
		{
			readonly Context context;

			public CmdInstallGoogleMapsListener(Context context)
			{
				this.context = context;
			}

			public void OnClick(IDialogInterface dialog, int which)
			{
				context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.google.android.apps.maps")));
			}
		}

		public class CmdOpenGoogleMapsListener : Java.Lang.Object, IDialogInterfaceOnClickListener
		{
			public void OnClick(IDialogInterface dialog, int which)
			{
				// Launches a generic "geo:" URI and leaves it to the system to pick an app; the
				// returned task is not awaited.
				Launcher.OpenAsync("geo:");
			}
		}
	}

	/// <summary>
	/// Fetches the visit lists from the v5 API with the authentication query and a daysBack value
	/// of -1.
	/// </summary>
	public class VisitLists
	{
		public static async System.Threading.Tasks.Task<List<VisitList>> GetVisitList(double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
		{
			try
			{
				var authenticationToken = Registration.GetAuthenticationToken();
				if (authenticationToken != null)
				{
					using (var client = RestServiceHelper.CreateHttpClient())
					{
						client.Timeout = TimeSpan.FromMilliseconds(timeout);
						var uri = RestServiceHelper.CreateApiUri($"v5/VisitList?{authenticationToken.CreateUriQuery()}&daysBack={-1}");
						var response = await client.GetAsync(uri);
						if (response.IsSuccessStatusCode)
						{
							var data = await response.Content.ReadAsStringAsync();
							return Newtonsoft.Json.JsonConvert.DeserializeObject<List<VisitList>>(data);
						}
					}
				}
			}
			catch
			{
			}

			// Null stands for every failure: no token, a non-success status or any exception.
			return null;
		}
	}
}
