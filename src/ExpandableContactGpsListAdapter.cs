/*
 * Turns a flat contact list into an expandable list. Contacts not marked IsAnsprechpartner become
 * groups, and marked contacts with the same id and a non-blank number become their children. The
 * constructor builds headerList and the childList map once, and the list view then calls
 * GroupCount, GetChildrenCount and the view methods, which look up rows by position. Group and
 * child rows reuse views through a ContactGpsEntryLayout holder kept in the view's Tag. Both kinds
 * of row wire a menu button and a call button to listeners built from the row's contact and its
 * matching customer contact.
 */
namespace WelriVo
{
	using WelriVo.Model;
	using Android.App;
	using Android.Content;
	using Android.Runtime;
	using Android.Views;
	using Android.Widget;
	using Java.Lang;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ExpandableContactGpsListAdapter : BaseExpandableListAdapter
	{
		public Activity context;

		readonly ListView listView;

		public List<Contact> headerList;

		/// <summary>
		/// Keyed by header contact; every header gets an entry, possibly an empty list, which
		/// GetGroupView relies on when it indexes childList[model] directly.
		/// </summary>
		public Dictionary<Contact, List<Contact>> childList = new Dictionary<Contact, List<Contact>>();

		List<Model.CustomerContact> customerContacts;

		public ExpandableContactGpsListAdapter(Activity context, List<Contact> contactList, List<Model.CustomerContact> customerContacts, ListView listView)
		{
			this.context = context;
			this.listView = listView;
			// Example: A (id 5), B (id 5, IsAnsprechpartner, number set) and C (id 5,
			// IsAnsprechpartner, blank number) give header A with the single child B.
			headerList = contactList.Where(contact => !contact.IsAnsprechpartner).ToList();
			this.customerContacts = customerContacts;
			foreach (var contact in headerList)
			{
				List<Contact> childs = contactList.Where(possibleAnsprechpartner => contact.id == possibleAnsprechpartner.id && possibleAnsprechpartner.IsAnsprechpartner).ToList();
				foreach (var toBeRemoved in childs.Where(e => string.IsNullOrWhiteSpace(e.number)).ToList())
				{
					childs.Remove(toBeRemoved);
				}
				// Dictionary.Add throws if two header contacts compare equal as keys.
				childList.Add(contact, childs);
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
			// Ids are positions and HasStableIds is false, so an id only means something for the
			// current list contents.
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
			// Only a freshly inflated view gets a new holder; a recycled convertView already
			// carries one in Tag and is just refilled below.
			if (view == null)
			{
				view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ContactGpsEntry, parent, false);
				TextView name = view.FindViewById<TextView>(Resource.Id.CallDetailName);
				TextView number = view.FindViewById<TextView>(Resource.Id.CallDetailNumber);
				TextView distance = view.FindViewById<TextView>(Resource.Id.Distance);
				ImageButton menu = view.FindViewById<ImageButton>(Resource.Id.menuButton);
				ImageButton cmdTel = view.FindViewById<ImageButton>(Resource.Id.recallButton);
				ImageView separator1 = view.FindViewById<ImageView>(Resource.Id.separator1);
				ImageView separator2 = view.FindViewById<ImageView>(Resource.Id.separator2);

				view.Tag = new ContactGpsEntryLayout
				{
					CallDetailName = name,
					CallDetailNumber = number,
					Distance = distance,
					MenuButton = menu,
					RecallButton = cmdTel,
					Separator1 = separator1,
					Separator2 = separator2,
				};
			}

			var model = (Contact)GetChild(groupPosition, childPosition);
			ContactGpsEntryLayout holder = (ContactGpsEntryLayout)view.Tag;
			// Shows the contact person's name when it is set, otherwise the contact's own name.
			holder.CallDetailName.Text = string.IsNullOrWhiteSpace(model.ansprechpartnerName) ? model.name : model.ansprechpartnerName;
			holder.CallDetailNumber.Text = model.number;

			Model.CustomerContact customerContact = null;
			foreach (var c in customerContacts)
			{
				// GetKundeId is waited on synchronously for each customer contact until one
				// matches; with no match customerContact stays null and is passed on as null.
				if (c.KundeId == model.GetKundeId().GetAwaiter().GetResult())
				{
					customerContact = c;
					break;
				}
			}

			// create a btn onclick listener to use in the setOnClickListener() method
			holder.MenuButton.SetOnClickListener(new CmdMenuClickListener(holder.MenuButton, listView, model, customerContact, context));

			holder.RecallButton.SetOnClickListener(new CmdContactCallClickListener(model));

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
				view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ContactGpsListGroup, parent, false);
				TextView name = view.FindViewById<TextView>(Resource.Id.CallDetailName);
				TextView number = view.FindViewById<TextView>(Resource.Id.CallDetailNumber);
				TextView address = view.FindViewById<TextView>(Resource.Id.CallAddress);
				TextView distance = view.FindViewById<TextView>(Resource.Id.Distance);
				ImageView menu = view.FindViewById<ImageView>(Resource.Id.menuButton);
				ImageView cmdTel = view.FindViewById<ImageView>(Resource.Id.recallButton);
				TextView ansprechpartnerCount = view.FindViewById<TextView>(Resource.Id.AnsprechpartnerCount);

				view.Tag = new ContactGpsEntryLayout
				{
					CallDetailName = name,
					CallDetailNumber = number,
					CallAddress = address,
					Distance = distance,
					AnsprechpartnerCount = ansprechpartnerCount,
					MenuButton = menu,
					RecallButton = cmdTel
				};
			}

			// The arrow is looked up on every call rather than kept in the holder, and its icon
			// follows the expanded state.
			ImageView arrow = view.FindViewById<ImageView>(Resource.Id.list_item_arrow);

			if (isExpanded)
			{
				arrow.SetImageResource(Resource.Drawable.ic_keyboard_arrow_up_black_18dp);
			}
			else
			{
				arrow.SetImageResource(Resource.Drawable.ic_keyboard_arrow_down_black_18dp);
			}

			var holder = (ContactGpsEntryLayout)view.Tag;
			var model = (Contact)GetGroup(groupPosition);
			holder.CallDetailName.Text = string.IsNullOrWhiteSpace(model.ansprechpartnerName) ? model.name : model.ansprechpartnerName;
			holder.CallDetailNumber.Text = model.number;
			holder.CallAddress.Text = model.FormatAddress();
			// "#,0" rounds to a whole number with group separators, so 1234.6 becomes "1,235"
			// under a culture that uses commas.
			holder.Distance.Text = context.GetString(Resource.String.Distance, $"{model.distance:#,0}");

			var customerContact = customerContacts.FirstOrDefault(c => c.KundeId == model.GetKundeId().GetAwaiter().GetResult());

			// create a btn onclick listener to use in the setOnClickListener() method
			holder.MenuButton.SetOnClickListener(new CmdMenuClickListener(holder.MenuButton, listView, model, customerContact, context));

			holder.RecallButton.SetOnClickListener(new CmdContactCallClickListener(model));

			// The count and arrow are hidden when the group has no children or its first child
			// reports IsEmpty; otherwise the count shows how many children there are.
			if (childList[model].Count == 0 || childList[model][0].IsEmpty)
			{
				holder.AnsprechpartnerCount.Visibility = ViewStates.Invisible;
				view.FindViewById<ImageView>(Resource.Id.list_item_arrow).Visibility = ViewStates.Invisible;
			}
			else
			{
				holder.AnsprechpartnerCount.Visibility = ViewStates.Visible;
				view.FindViewById<ImageView>(Resource.Id.list_item_arrow).Visibility = ViewStates.Visible;
				holder.AnsprechpartnerCount.Text = childList[model].Count.ToString();
			}
			return view;
		}

		public override bool IsChildSelectable(int groupPosition, int childPosition)
		{
			// Child rows are not selectable; users interact with them only through their buttons.
			return false;
		}
	}
}
