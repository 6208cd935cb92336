using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelriVo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Plugin.Messaging;
using System.Threading.Tasks;

namespace WelriVo
{
    [Activity(Label = "@string/button_nav_todoList")]
    public class TodoListActivity : MenuActivity
    {
        // GUI Interfaces
        private ListView listView;
        private TextView textView_NoEntry;

        // Data
        private List<TodoItem> todoList = new List<TodoItem>();

        public TodoListActivity() : base(Resource.Layout.todolist, Resource.Id.todoDrawerLayout) { }
        protected override void InitGuiAccess()
        {
            listView = (ListView)FindViewById(Resource.Id.todoListView);
            textView_NoEntry = FindViewById<TextView>(Resource.Id.textView_NoEntry);
        }
        protected override async Task StartWorkflow()
        {
            await LoadTodoList();
        }

        public async Task LoadTodoList()
        {
            // try twice
            bool isError = await _loadTodoList();
            // The second attempt runs only if the first failed, and the alert appears only after
            // both have failed.
            if (isError) isError = await _loadTodoList();

            if (isError)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetTitle(Resource.String.title_information);
                builder.SetMessage(Resource.String.message_loading_missedcalls_error);
                builder.Show();
            }
        }
        public async Task<bool> _loadTodoList()
        {
            bool isError = true;

            try
            {
                todoList.Clear();
                List<TodoItem> loadedTodoList = await TodoList.GetTodoList();

                if (loadedTodoList != null)
                {
                    isError = false;
                    // Exactly one of the list and the no-entries text is visible; Gone also
                    // removes the hidden view's space from the layout.
                    listView.Visibility = loadedTodoList.Any() ? ViewStates.Visible : ViewStates.Gone;
                    textView_NoEntry.Visibility = loadedTodoList.Any() ? ViewStates.Gone : ViewStates.Visible;
                    listView.Adapter = new TodoItemModelArrayAdapter(this, loadedTodoList, listView);
                }
            }
            catch { }

            return isError;
        }


        /// <summary>
        /// Adapter over a fixed list, where item ids are simply positions.
        /// </summary>
        public class TodoItemModelArrayAdapter : BaseAdapter<TodoItem>
        {
            List<TodoItem> TodoItemModelList;
            ListView listView;
            Activity context;

            public TodoItemModelArrayAdapter(Activity context, List<TodoItem> list, ListView listView)
            {
                this.context = context;
                TodoItemModelList = list;
                this.listView = listView;
            }

            public override TodoItem this[int position] { get { return TodoItemModelList[position]; } }

            public override int Count { get { return TodoItemModelList.Count; } }

            public override long GetItemId(int position) { return position; }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View row = convertView;
                // Views are looked up and listeners attached only when a new row is inflated;
                // recycled rows reuse the holder in Tag and only have their texts rebound below.
                // The listeners hold the whole list rather than a single item, because a recycled
                // row can later show a different position.
                if (row == null)
                {
                    row = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.todolistitem, parent, false);

                    var todoTargetDate = (TextView)row.FindViewById(Resource.Id.todoTargetDate);
                    var todoActionName = (TextView)row.FindViewById(Resource.Id.todoActionName);
                    var todoCustomerNumber = (TextView)row.FindViewById(Resource.Id.todoCustomerNumber);
                    var todoCustomerName = (TextView)row.FindViewById(Resource.Id.todoCustomerName);
                    var todoProductName = (TextView)row.FindViewById(Resource.Id.todoProductName);
                    var todoNote = (TextView)row.FindViewById(Resource.Id.todoNote);

                    var todoInformationButton = (ImageButton)row.FindViewById(Resource.Id.todoInformationButton);
                    todoInformationButton.SetOnClickListener(new CmdInfoClickListener(listView, TodoItemModelList, context));

                    var todoDoneButton = (ImageButton)row.FindViewById(Resource.Id.todoDoneButton);
                    todoDoneButton.SetOnClickListener(new CmdTodoDoneClickListener(listView, TodoItemModelList, context));

                    // The holder derives from Java.Lang.Object because View.Tag takes a Java
                    // object, and storing it avoids repeating FindViewById on recycled rows.
                    row.Tag = new TodoListEntryLayout() {
                        TodoTargetDate = todoTargetDate,
                        TodoActionName = todoActionName,
                        TodoCustomerNumber = todoCustomerNumber,
                        TodoCustomerName = todoCustomerName,
                        TodoProductName = todoProductName,
                        TodoNote = todoNote,
                        InformationButton = todoInformationButton,
                        TodoDoneButton = todoDoneButton,
                    };
                }

                // Rebinding runs for new and recycled rows alike, so every field must be set here
                // to avoid showing a previous item's values.
                TodoListEntryLayout layout = (TodoListEntryLayout)row.Tag;
                var item = TodoItemModelList[position];

                // A missing target date shows N/A instead of a date.
                layout.TodoTargetDate.Text = item.TargetDate.HasValue ? item.TargetDate.Value.ToShortDateString() : "N/A";
                layout.TodoActionName.Text = item.ActionName;
                layout.TodoCustomerNumber.Text = item.CustomerNumber.ToString();
                layout.TodoCustomerName.Text = item.CustomerName;
                layout.TodoProductName.Text = item.ProductName;
                layout.TodoNote.Text = item.Note;

                // Invisible keeps the button's space so rows stay aligned, and an invisible button
                // receives no clicks, so the info listener only runs for items with an Address.
                layout.InformationButton.Visibility = item.Address == null ? ViewStates.Invisible : ViewStates.Visible;

                return row;
            }


            public class CmdTodoDoneClickListener : Java.Lang.Object, View.IOnClickListener
            {
                ListView listView;
                List<TodoItem> todoItemModelList;
                Context context;
                public CmdTodoDoneClickListener(ListView listView, List<TodoItem> todoItemModelList, Context context)
                {
                    this.listView = listView;
                    this.todoItemModelList = todoItemModelList;
                    this.context = context;
                }
                public void OnClick(View view)
                {
                    // The button's parent view is passed to GetPositionForView to find the row's
                    // position. Indexing the reversed list at Count - 1 - position lands on the
                    // same item: with 5 items and position 1, clickPosition is 3, and reversed
                    // index 3 is original index 1.
                    int position = listView.GetPositionForView((View)view.Parent);
                    int clickPosition = listView.Count - 1 - position;
                    TodoItem selectedEntry = todoItemModelList.AsEnumerable().Reverse().ToList()[clickPosition];

                    AlertDialog.Builder alert = new AlertDialog.Builder(context);
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    // Product names over 40 characters are cut to 37 characters plus an ellipsis,
                    // 40 in total. A null name stays null, because the null-conditional comparison
                    // is false.
                    string productName = selectedEntry.ProductName?.Length > 40 ? selectedEntry.ProductName.Substring(0, 37) + "..." : selectedEntry.ProductName;

                    alert.SetTitle(context.Resources.GetText(Resource.String.button_todo_done));
                    alert.SetMessage(context.Resources.GetString(Resource.String.message_todo_done, $"{selectedEntry.CustomerNumber} | {selectedEntry.ActionName} | {productName}"));
                    alert.SetPositiveButton(context.Resources.GetText(Resource.String.ok), async (dialog, which) =>
                    {
                        bool isDone = await TodoList.SetTodoItemToDone(selectedEntry.ActionId);
                        if (isDone == true) {
                            context.StartActivity(typeof(TodoListActivity));
                        }
                        else
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(context);
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetTitle(Resource.String.title_information);
                            builder.SetMessage(Resource.String.message_todo_done_error);
                            builder.Show();
                        }
                    });
                    // Cancel does nothing beyond closing the dialog.
                    alert.SetNegativeButton(context.Resources.GetText(Resource.String.cancel), (dialog, which) => { });
                    alert.Show();
                }
            }
            public class CmdInfoClickListener : Java.Lang.Object, View.IOnClickListener
            {
                ListView listView;
                List<TodoItem> todoItemModelList;
                Context context;
                public CmdInfoClickListener(ListView listView, List<TodoItem> todoItemModelList, Context context)
                {
                    this.listView = listView;
                    this.todoItemModelList = todoItemModelList;
                    this.context = context;
                }
                public async void OnClick(View view)
                {
                    int position = listView.GetPositionForView((View)view.Parent);
                    int clickPosition = listView.Count - 1 - position;
                    TodoItem selectedEntry = todoItemModelList.AsEnumerable().Reverse().ToList()[clickPosition];
                    // Relies on the button being visible only for items with an Address.
                    Phone customer = selectedEntry.Address;

                    // generate customer detail information
                    string information = customer.Name + "\n\n";
                    information += customer.AnsprechpartnerList == null || !customer.AnsprechpartnerList.Any() ? "" : customer.AnsprechpartnerList.FirstOrDefault().Name + "\n";
                    information += String.IsNullOrWhiteSpace(customer.ErpId) ? "" : "RZA: " + customer.ErpId + "\n";
                    information += String.IsNullOrWhiteSpace(customer.Street)    ? "" : "\n" + customer.Street + "\n";
                    information += String.IsNullOrWhiteSpace(customer.ZipCode)   ? "" : customer.ZipCode + " " + customer.City + "\n";
                    information += String.IsNullOrWhiteSpace(customer.Country) ? "" : customer.Country + "\n";
                    information += String.IsNullOrEmpty(selectedEntry.Note) ? "" : "\n" + selectedEntry.Note;

                    AlertDialog.Builder builder = new AlertDialog.Builder(context);
                    builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                    builder.SetTitle(context.Resources.GetText(Resource.String.title_todo_information));
                    builder.SetMessage(information);
                    builder.Show();
                }
            }

            // Layout for entries
            public class TodoListEntryLayout : Java.Lang.Object
            {
                public TextView TodoTargetDate	{ get; set; }
                public TextView TodoActionName	{ get; set; }
                public TextView TodoCustomerNumber	{ get; set; }
                public TextView TodoCustomerName	{ get; set; }
                public TextView TodoProductName	{ get; set; }
                public TextView TodoNote { get; set; }
                public ImageButton TodoDoneButton { get; set; }
                public ImageButton InformationButton { get; set; }
            }
        }
    }
}
