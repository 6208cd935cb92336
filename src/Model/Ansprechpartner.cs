/*
 * Person listed under a Phone entry, with two phone numbers.
 */
namespace WelriVo.Model
{
    public class Ansprechpartner
    {
        public string Name { get; set; }
        public string PhoneNumberPrimary { get; set; }
        public string PhoneNumberSecondary { get; set; }
    }
}
