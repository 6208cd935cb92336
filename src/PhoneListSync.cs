/*
 * Downloads the registered user's phone list from v5/PhoneList, cleans every number and writes the
 * list with timing data to one JSON file in app data. Every read method loads and parses that file
 * again, so lookups work offline and see the last written download. The download returns without
 * writing when there is no token or the status fails, and swallows every exception. FindPhones
 * matches each searched number against an entry's own numbers and its Ansprechpartner numbers,
 * ignoring '+' and leading zeros and allowing suffix matches of at least seven digits, and returns
 * detached copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelriVo.Model;
using Xamarin.Essentials;

namespace WelriVo
{
    /// <summary>
    /// Saved beside the phones in the cache file; lastUpdated is the local time of the write,
    /// updateDuration the milliseconds from the request start until the list was cleaned.
    /// </summary>
    public class PhonesMeta
    {
        public DateTime lastUpdated;
        public long updateDuration;
    }

    /// <summary>
    /// Keeps the phone list of the registered user in a local cache file, so contacts are found
    /// without a connection. Numbers are stored cleaned, as Contact's long.Parse needs them.
    /// </summary>
    public static class PhoneListSync
    {
        private class PhoneListCache
        {
            public PhonesMeta Meta { get; set; }
            public List<Phone> Phones { get; set; }
        }

        /// <summary>
        /// The shorter number must have at least this many digits before a suffix match counts:
        /// "5231234" (7 digits) matches "4315231234", while "1234" only matches exactly.
        /// </summary>
        private const int MIN_SUFFIX_MATCH_LENGTH = 7;

        private static string CacheFile => Path.Combine(FileSystem.AppDataDirectory, "phonelist.json");

        public static async Task downloadPhoneListAsync(double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
        {
            try
            {
                var token = Registration.GetAuthenticationToken();
                if (token == null)
                    return;

                // Started before the request, so updateDuration also covers the download, parsing
                // and cleaning.
                var stopwatch = Stopwatch.StartNew();
                using (var client = RestServiceHelper.CreateHttpClient())
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);
                    var response = await client.GetAsync(RestServiceHelper.CreateApiUri($"v5/PhoneList?{token.CreateUriQuery()}"));
                    if (!response.IsSuccessStatusCode)
                        return;

                    var phones = JsonConvert.DeserializeObject<List<Phone>>(await response.Content.ReadAsStringAsync());
                    foreach (var phone in phones)
                    {
                        phone.PhoneNumberPrimary = ClearPhoneNumber(phone.PhoneNumberPrimary);
                        phone.PhoneNumberSecondary = ClearPhoneNumber(phone.PhoneNumberSecondary);
                        // A missing list becomes empty before the inner loop walks it.
                        phone.AnsprechpartnerList ??= new List<Ansprechpartner>();
                        foreach (var ansprechpartner in phone.AnsprechpartnerList)
                        {
                            ansprechpartner.PhoneNumberPrimary = ClearPhoneNumber(ansprechpartner.PhoneNumberPrimary);
                            ansprechpartner.PhoneNumberSecondary = ClearPhoneNumber(ansprechpartner.PhoneNumberSecondary);
                        }
                    }

                    var cache = new PhoneListCache
                    {
                        Meta = new PhonesMeta { lastUpdated = DateTime.Now, updateDuration = stopwatch.ElapsedMilliseconds },
                        Phones = phones
                    };
                    // Creates the folder if it is absent, since WriteAllText cannot create it.
                    Directory.CreateDirectory(FileSystem.AppDataDirectory);
                    // Overwrites the whole file: a new download replaces the old list and is never
                    // merged with it.
                    File.WriteAllText(CacheFile, JsonConvert.SerializeObject(cache));
                }
            }
            catch
            {
            }
        }

        public static List<Phone> getAllPhones()
        {
            // No cache file gives an empty list, not null.
            return _loadCache()?.Phones ?? new List<Phone>();
        }

        public static PhonesMeta GetPhonesMeta()
        {
            // Null until a download has been written.
            return _loadCache()?.Meta;
        }

        public static Phone FindPhone(string phoneNumber)
        {
            // FindPhones returns one entry per input, so index 0 is this number's result, null
            // when nothing matches.
            return FindPhones(new List<string> { phoneNumber })[0];
        }

        /// <summary>
        /// One entry per searched number: a copy of the first Phone holding that number (company
        /// or Ansprechpartner) with PhoneNumberSearchParameter set to it, or null.
        /// </summary>
        public static List<Phone> FindPhones(List<string> phoneNumbers)
        {
            // Loaded once for the whole batch, so the file is read one time however many numbers
            // are searched.
            var phones = getAllPhones();
            return phoneNumbers.Select(phoneNumber =>
            {
                // When several entries hold the number, the first in file order wins.
                var phone = phones.FirstOrDefault(p => _hasNumber(p, phoneNumber));
                if (phone == null)
                    return null;
                // The JSON round trip makes a deep copy, so two searched numbers that hit the same
                // entry get separate objects, each with its own PhoneNumberSearchParameter.
                var hit = JsonConvert.DeserializeObject<Phone>(JsonConvert.SerializeObject(phone));
                hit.PhoneNumberSearchParameter = phoneNumber;
                return hit;
            }).ToList();
        }

        /// <summary>
        /// Asks the server, not the cache, for the notes of one phone-list id; the body is a JSON
        /// string. Null without a token, on a failed status or on any exception.
        /// </summary>
        public static async Task<string> GetContactNotes(int id, double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
        {
            try
            {
                var token = Registration.GetAuthenticationToken();
                if (token != null)
                {
                    using (var client = RestServiceHelper.CreateHttpClient())
                    {
                        client.Timeout = TimeSpan.FromMilliseconds(timeout);
                        var response = await client.GetAsync(RestServiceHelper.CreateApiUri($"v5/PhoneList/notes?{token.CreateUriQuery()}&id={id}"));
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Keeps the digits and a leading '+'; a leading "00" becomes '+'. For example
        /// "+43 (1) 523-1234" becomes "+4315231234".
        /// </summary>
        public static string ClearPhoneNumber(string phoneNumber)
        {
            // Null, empty and blank input come back unchanged.
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return phoneNumber;

            var digits = Regex.Replace(phoneNumber, @"\D", "");
            // The '+' is looked for in the raw input because \D has already removed it; "0043 1
            // 5231234" has no '+' but its digits start with "00", so it becomes "+4315231234".
            if (phoneNumber.TrimStart().StartsWith("+"))
                return "+" + digits;
            if (digits.StartsWith("00"))
                return "+" + digits.Substring(2);
            return digits;
        }

        public static void ClearLocalCache()
        {
            // If only the file is missing, File.Delete does nothing.
            File.Delete(CacheFile);
        }

        private static PhoneListCache _loadCache()
        {
            if (!File.Exists(CacheFile))
                return null;
            return JsonConvert.DeserializeObject<PhoneListCache>(File.ReadAllText(CacheFile));
        }

        private static bool _hasNumber(Phone phone, string phoneNumber)
        {
            // An entry's own two numbers are checked first, then each Ansprechpartner's; a null
            // list counts as no match.
            return _isSameNumber(phone.PhoneNumberPrimary, phoneNumber) ||
                   _isSameNumber(phone.PhoneNumberSecondary, phoneNumber) ||
                   phone.AnsprechpartnerList?.Any(a => _isSameNumber(a.PhoneNumberPrimary, phoneNumber) || _isSameNumber(a.PhoneNumberSecondary, phoneNumber)) == true;
        }

        /// <summary>
        /// Compares without '+' and leading zeros, so "+4315231234" and "015231234" match: the
        /// national form is a suffix of the international one, if it has at least 7 digits.
        /// </summary>
        private static bool _isSameNumber(string phoneNumber, string searched)
        {
            // Both sides are cleaned again here, so raw or already cleaned numbers work alike:
            // "0043 1 5231234" ends up as "4315231234".
            var number = ClearPhoneNumber(phoneNumber)?.TrimStart('+').TrimStart('0');
            var search = ClearPhoneNumber(searched)?.TrimStart('+').TrimStart('0');
            // Numbers that are null, blank or made only of '+' and zeros never match.
            if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(search))
                return false;
            if (number == search)
                return true;
            return Math.Min(number.Length, search.Length) >= MIN_SUFFIX_MATCH_LENGTH && (number.EndsWith(search) || search.EndsWith(number));
        }
    }
}
