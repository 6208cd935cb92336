using System;
using WelriVo.Model;

namespace WelriVo
{
    public class CallLogModel
    {
        public string CallNumber { get; set; }
        // Milliseconds since 1970, as the call log stores them.
        public long CallDateTick { get; set; }
        public string CallCountry { get; set; }
        public string CallName { get; set; }
        public CallType CallType { get; set; }
        // The phone-list contact found for the number, if any.
        public Contact Contact { get; set; }

        public DateTime CallDate => DateTimeOffset.FromUnixTimeMilliseconds(CallDateTick).LocalDateTime;

        // Without a phone-list contact the caller is known from the phone itself (or not at all),
        // so there are no details to show.
        public bool IsInPhoneContactList => Contact == null;
    }
}
