/*
 * Joins a contact's three address lines into one display line and skips the blank ones.
 */
namespace WelriVo
{
    using Xamarin.Essentials;

    using WelriVo.Model;

    public static class ContactExtensions
    {
        public static string FormatAddress(this Contact contact)
        {
            string delimiter = ", ";
            string retVal = string.Empty;

            if (!string.IsNullOrWhiteSpace(contact.address1))
            {
                retVal += contact.address1;
            }
            if (!string.IsNullOrWhiteSpace(contact.address2))
            {
                // The delimiter goes in only after earlier text, so address1 "Main St 1", a blank
                // address2 and address3 "Town" give "Main St 1, Town". If all three are blank the
                // result is an empty string.
                retVal += (retVal.Length > 0 ? delimiter : string.Empty) + contact.address2;
            }
            if (!string.IsNullOrWhiteSpace(contact.address3))
            {
                retVal += (retVal.Length > 0 ? delimiter : string.Empty) + contact.address3;
            }

            return retVal;
        }
    }

}
