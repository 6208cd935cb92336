/*
 * Loads the visit lists through VisitLists and shows them in an expandable list. Before building
 * the adapter, it gathers the customer contacts for all visits in one batched request. Two small
 * holder classes carry view references for rows.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelriVo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelriVo
{
    [Activity(Label = "@string/button_nav_visitList")]
    public class VisitListActivity : MenuActivity
    {
        // GUI Interfaces
        private ExpandableListView listView;
        private TextView textView_NoEntry;

        // Data
        private List<VisitList> visitLists = new List<VisitList>(0);

        public VisitListActivity() : base(Resource.Layout.visitlist, Resource.Id.visitDrawerLayout) { }

        protected override void InitGuiAccess()
        {
            listView = (ExpandableListView)FindViewById(Resource.Id.expandableVisitListView);
            textView_NoEntry = FindViewById<TextView>(Resource.Id.textView_NoEntry);
        }

        protected override async Task StartWorkflow()
        {
            await LoadVisitLists();
        }

        public async Task LoadVisitLists()
        {
            bool isError = true;

            try
            {
                visitLists.Clear();
                // The field is replaced by the fetched list; the Clear above only empties the
                // previous list object.
                visitLists = await VisitLists.GetVisitList();

                if (visitLists != null)
                {
                    isError = false;

                    // compare with list view adapter
                    listView.Visibility = visitLists.Any() ? ViewStates.Visible : ViewStates.Gone;
                    textView_NoEntry.Visibility = visitLists.Any() ? ViewStates.Gone : ViewStates.Visible;

                    // Each visit's customer id is awaited one after another, then duplicates are
                    // removed so every id is requested once. For example, visits with ids 4, 7 and
                    // 4 lead to a request for 4 and 7.
                    List<int> kundeIds = new List<int>();
                    foreach (VisitList visitList in visitLists)
                        foreach (Visit visit in visitList.Visits)
                            kundeIds.Add(await visit.GetKundeId());

                    List<Model.CustomerContact> customerContacts = await CustomerContact.GetCustomerContactsByKundeIds(kundeIds.Distinct().ToList());
                    listView.SetAdapter(new ExpandableVisitListListViewAdapter(this, visitLists, customerContacts, listView));
                }
            }
            catch { }

            // The alert appears when loading throws before a list arrives or when the list is
            // null. An exception after that point, such as while fetching contacts, leaves isError
            // false and shows nothing.
            if (isError)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetTitle(Resource.String.title_visitlist_information);
                builder.SetMessage(Resource.String.message_loading_visitlist_error);
                builder.Show();
            }
        }
    }


    /// <summary>
    /// Holds view references for one visit row; deriving from Java.Lang.Object lets an instance be
    /// stored in a view's Tag.
    /// </summary>
    public class VisitEntryLayout : Java.Lang.Object
    {
        public TextView VisitMetaInfo { get; set; }
        public TextView CallDetailName { get; set; }
        public TextView CallDetailNumber { get; set; }
        public ImageView RecallButton { get; set; }
        public ImageView MenuButton { get; set; }
        public ImageView Separator1 { get; set; }
        public ImageView Separator2 { get; set; }
    }

    /// <summary>
    /// The same kind of holder, for a visit list's note and date.
    /// </summary>
    public class VisitListEntryLayout : Java.Lang.Object
    {
        public TextView VisitListNote { get; set; }
        public TextView VisitListDate { get; set; }
    }
}
