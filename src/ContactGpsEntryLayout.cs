/*
 * Groups the views of one contact row with a distance, including a Distance text. Deriving from
 * Java.Lang.Object lets it be stored where a Java object is required, such as a View's Tag.
 */
using System;
using Android.Widget;
using Java.Lang;


namespace WelriVo
{
  public class ContactGpsEntryLayout : Java.Lang.Object
  {
    public TextView  CallDetailName { get; set; }
    public TextView  CallDetailNumber { get; set; }
    public TextView  CallAddress { get; set; }
    public TextView  Distance { get; set; }
    public TextView  AnsprechpartnerCount { get; set; }
    public ImageView RecallButton { get; set; }
    public ImageView MenuButton { get; set; }
    public ImageView Separator1 { get; set; }
    public ImageView Separator2 { get; set; }
  }
}
