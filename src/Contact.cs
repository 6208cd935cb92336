/*
 * Builds Contact entries, each one displayable phone number of a company or of one of its
 * Ansprechpartner, out of the Phone records held by PhoneListSync. The static finders walk
 * PhoneListSync's records and can first call downloadPhoneListAsync, whose result is never awaited
 * here. They match by number, name, city or postcode, or list every number, and they turn each hit
 * into a Contact. The protected constructor first formats the number through SetNumber and then
 * copies the company data through SetContact. The search results are deduplicated through the
 * value equality at the end of the class.
 */
using System;
using Android.Telephony;
using System.Text.RegularExpressions;
using WelriVo.Model;
using WelriVo;
using System.Linq;
using System.Collections.Generic;
using Android.Net;

namespace WelriVo
{
    [System.Diagnostics.DebuggerDisplay("id: {" + nameof(id) + "}, name: {" + nameof(name) + "}, ap: {" + nameof(ansprechpartnerName) + "}, #: {" + nameof(number) + "}", Name = "Contact")]
    public class Contact : Java.Lang.Object
    {
        /// <summary>
        /// Only HIDDEN and FULL are assigned in this class. The constructor sets FULL after a
        /// successful SetNumber, and SetNumber sets HIDDEN just before it throws.
        /// </summary>
        public enum Number
        {
            HIDDEN,
            JUST_PHONE,
            FULL
        }

        /// <summary>
        /// Stays -1 until SetContact copies phone.Id, so a Contact built from a Phone always
        /// carries the company id.
        /// </summary>
        public int id = -1;
        public Number type;

        public string number;
        public string name;
        public string? erpId;
        /// <summary>
        /// Holds an Ansprechpartner's name when the contact's number belongs to that person rather
        /// than to the company itself. It is null for plain company entries.
        /// </summary>
        public string? ansprechpartnerName;
        public string? address1;
        public string? address2;
        public string? address3;
        public string? notes;
        /// <summary>
        /// Holds the number that was searched for. Callers and helpers fill it after construction,
        /// so it can differ from the formatted number field.
        /// </summary>
        public string? phoneNumberSearchParameter;
        public double? longitude;
        public double? latitude;
        public double distance;
        private int? kundeId;

        /// <summary>
        /// True when SetContact found an Ansprechpartner with exactly this number, or when
        /// _createContact set a name explicitly.
        /// </summary>
        public bool IsAnsprechpartner { get => ansprechpartnerName != null; }

        /// <summary>
        /// Matches only what CreateEmptyContact produces: no number and the placeholder name "-".
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(number) && "-".Equals(name);


        /// <summary>
        /// Returns null unless the contact has both coordinates and a target is given. Otherwise it
        /// builds a GeoCoordinate from the stored values and measures the distance to the target.
        /// </summary>
        public double? Distance(GeoCoordinate coordinateTo)
        {
            if (longitude.HasValue && latitude.HasValue && coordinateTo != null)
                return (new GeoCoordinate(latitude.Value, longitude.Value)).GetDistanceTo(coordinateTo);
            else
                return null;
        }

        /// <summary>
        /// The customer id of the contact's company on the server, fetched once.
        /// </summary>
        public async System.Threading.Tasks.Task<int> GetKundeId()
        {
            return kundeId ??= await CustomerContact.GetKundeId(id);
        }

        /// <summary>
        /// Looks up a single number through PhoneListSync.FindPhone. The list download is triggered
        /// only when that number is found, and the Contact is built from the searched number
        /// itself.
        /// </summary>
        public static Contact? FindContact(string phoneNumber)
        {
            var phoneFound = PhoneListSync.FindPhone(phoneNumber);
            if (phoneFound != null)
            {
                PhoneListSync.downloadPhoneListAsync();
                return new Contact(phoneNumber, phoneFound) { phoneNumberSearchParameter = phoneNumber };
            }
            else
                return null;
        }

        /// <summary>
        /// Returns one company Contact per Phone that FindPhones yields for the list, skipping null
        /// results. With findAnsprechpartner set, it also adds at most one Ansprechpartner entry
        /// per company.
        /// </summary>
        public static List<Contact> FindContacts(List<string> phoneNumbers, bool syncPhoneList = false, bool findAnsprechpartner = false)
        {
            if (syncPhoneList)
                PhoneListSync.downloadPhoneListAsync();
            var contacts = new List<Contact>(phoneNumbers.Count);
            var phones = PhoneListSync.FindPhones(phoneNumbers);
            foreach (var phone in phones)
            {
                if (phone != null)
                {
                    var contact = new Contact(phone.PhoneNumberSearchParameter, phone);
                    contact.phoneNumberSearchParameter = phone.PhoneNumberSearchParameter;
                    contacts.Add(contact);

                    if (findAnsprechpartner)
                    {
                        // The break stops at the first Ansprechpartner whose primary or secondary
                        // number contains the search parameter, so later matches of the same
                        // company are not added.
                        foreach (var ansprechPartner in phone.AnsprechpartnerList)
                        {

                            if ((ansprechPartner.PhoneNumberPrimary?.Contains(phone.PhoneNumberSearchParameter) == true) ||
                                (ansprechPartner.PhoneNumberSecondary?.Contains(phone.PhoneNumberSearchParameter) == true))
                            {
                                // Prefers the primary number when it contains the search parameter
                                // and otherwise uses the secondary one, which the condition above
                                // guarantees matches.
                                var phoneNumberFound = ansprechPartner.PhoneNumberPrimary?.Contains(phone.PhoneNumberSearchParameter) == true ? ansprechPartner.PhoneNumberPrimary : ansprechPartner.PhoneNumberSecondary;
                                var contactAnsprechp = new Contact(phoneNumberFound, phone);
                                contactAnsprechp.phoneNumberSearchParameter = phone.PhoneNumberSearchParameter;
                                contacts.Add(contactAnsprechp);
                                break;
                            }

                        }

                    }
                }
            }

            return contacts;

        }

        /// <summary>
        /// SetNumber may throw for text that long.Parse rejects. In that case type is left HIDDEN,
        /// construction aborts and SetContact never runs. An empty number skips formatting, so
        /// number stays null.
        /// </summary>
        protected Contact(string phoneNumber, Phone phone)
        {
            if (!string.IsNullOrEmpty(phoneNumber))
                SetNumber(phoneNumber);

            SetContact(phoneNumber, phone);
            type = Number.FULL;
        }

        /// <summary>
        /// Filters all companies by four optional criteria that must all hold, where a blank
        /// criterion is turned into null. _containsData treats null as "matches anything", so an
        /// all-blank search returns every company.
        /// </summary>
        public static List<Contact> FindContacts(string phoneNumber, string contactName, string zipCode, string city, bool syncPhoneList = false)
        {
            string? searchCriteriaTel = phoneNumber.Trim();
            string? searchCriteriaName = contactName.Trim();
            string? searchCriteriaZip = zipCode.Trim();
            string? searchCriteriaCity = city.Trim();

            searchCriteriaTel = string.IsNullOrWhiteSpace(searchCriteriaTel) ? null : searchCriteriaTel;
            searchCriteriaName = string.IsNullOrWhiteSpace(searchCriteriaName) ? null : searchCriteriaName;
            searchCriteriaZip = string.IsNullOrWhiteSpace(searchCriteriaZip) ? null : searchCriteriaZip;
            searchCriteriaCity = string.IsNullOrWhiteSpace(searchCriteriaCity) ? null : searchCriteriaCity;

            if (syncPhoneList)
                PhoneListSync.downloadPhoneListAsync();

            var contacts = new List<Contact>();
            foreach (var phone in PhoneListSync.getAllPhones())
            {
                if (phone is null)
                    continue;

                // Any exception while handling one Phone, including the "Hidden number" one from
                // the constructor, drops only that company and leaves the rest of the results
                // intact.
                try
                {
                    var isPhoneNameMatch = false;
                    var isPhoneNumberMatch = false;
                    var telNotSet = string.IsNullOrWhiteSpace(searchCriteriaTel);


                    // A company matches when its name, city and postcode contain the criteria and,
                    // if a number is given, its primary or secondary number does. Failing that, it
                    // matches when an Ansprechpartner's name and number match together with the
                    // company's city and postcode. Because the outer assignment takes the whole
                    // condition, isPhoneNameMatch is always true inside the block.
                    if (isPhoneNameMatch = _containsData(searchCriteriaName, phone.Name) &&
                       (isPhoneNameMatch = _containsData(searchCriteriaCity, phone.City)) &&
                       (isPhoneNameMatch = _containsData(searchCriteriaZip, phone.ZipCode)) &&
                       ((isPhoneNumberMatch = (telNotSet || _containsPhoneNumber(searchCriteriaTel, phone.PhoneNumberPrimary))) ||
                       (isPhoneNumberMatch = (telNotSet || _containsPhoneNumber(searchCriteriaTel, phone.PhoneNumberSecondary)))) ||
                       ((phone.AnsprechpartnerList?.Find(ansprechPartner =>
                           (_containsData(searchCriteriaName, ansprechPartner.Name)) &&
                           (isPhoneNameMatch = _containsData(searchCriteriaCity, phone.City)) &&
                           (isPhoneNameMatch = _containsData(searchCriteriaZip, phone.ZipCode)) &&
                       ((isPhoneNumberMatch = telNotSet || _containsPhoneNumber(searchCriteriaTel, ansprechPartner.PhoneNumberPrimary)) ||
                       (isPhoneNumberMatch = telNotSet || _containsPhoneNumber(searchCriteriaTel, ansprechPartner.PhoneNumberSecondary))))) != null))
                    {

                        // Without a number criterion, the company and all its people are listed.
                        // With one, isPhoneNumberMatch holds the last number test that ran, and
                        // the else branch adds only the numbers that contain the searched number.
                        if (!isPhoneNumberMatch || telNotSet)
                        {
                            var phonecontact = _createContact(phone.PhoneNumberPrimary, phone);
                            // SetContact tags the company number with an Ansprechpartner's name
                            // when that person shares it. Clearing the name keeps this entry shown
                            // as the company.
                            if (phonecontact.IsAnsprechpartner)
                                phonecontact.ansprechpartnerName = null;
                            contacts.Add(phonecontact);
                            if (!string.IsNullOrWhiteSpace(phone.PhoneNumberSecondary))
                            {
                                var phonecontact2 = _createContact(phone.PhoneNumberSecondary, phone);
                                if (phonecontact2.IsAnsprechpartner)
                                    phonecontact2.ansprechpartnerName = null;
                                contacts.Add(phonecontact2);
                            }

                            foreach (var ansprechPartner in phone.AnsprechpartnerList)
                            {
                                // isPhoneNameMatch is true here, so every Ansprechpartner of a
                                // matched company gets an entry for each of their numbers.
                                if (isPhoneNameMatch || _containsName(searchCriteriaName, ansprechPartner.Name))
                                {
                                    contacts.Add(_createContact(ansprechPartner.PhoneNumberPrimary, phone, ansprechPartner));
                                    if (!string.IsNullOrWhiteSpace(ansprechPartner.PhoneNumberSecondary))
                                        contacts.Add(_createContact(ansprechPartner.PhoneNumberSecondary, phone, ansprechPartner));
                                }
                            }


                        }
                        else
                        {

                            if (_containsPhoneNumber(searchCriteriaTel, phone.PhoneNumberPrimary))
                                contacts.Add(_createContact(phone.PhoneNumberPrimary, phone));
                            if (_containsPhoneNumber(searchCriteriaTel, phone.PhoneNumberSecondary))
                                contacts.Add(_createContact(phone.PhoneNumberSecondary, phone));


                            foreach (var ansprechPartner in phone.AnsprechpartnerList)
                            {
                                if (_containsPhoneNumber(searchCriteriaTel, ansprechPartner.PhoneNumberPrimary))
                                    contacts.Add(_createContact(ansprechPartner.PhoneNumberPrimary, phone, ansprechPartner));
                                if (_containsPhoneNumber(searchCriteriaTel, ansprechPartner.PhoneNumberSecondary))
                                    contacts.Add(_createContact(ansprechPartner.PhoneNumberSecondary, phone, ansprechPartner));
                            }

                        }
                    }

                }
                catch { }
            }

            // Distinct relies on the overridden Equals, so an entry created twice with the same
            // number and name appears once.
            return contacts.Distinct().ToList();
        }

        /// <summary>
        /// Matches one free-text criterion against the company name, city, postcode and numbers,
        /// then against each Ansprechpartner. An empty criterion matches every company, because
        /// string.Contains with an empty value returns true.
        /// </summary>
        public static List<Contact> FindContacts(string phoneNumberOrName, bool syncPhoneList = false)
        {
            string? searchCriteria = phoneNumberOrName.Trim();

            if (syncPhoneList)
                PhoneListSync.downloadPhoneListAsync();

            var contacts = new List<Contact>();
            foreach (var phone in PhoneListSync.getAllPhones())
            {
                if (phone is null)
                    continue;

                try
                {
                    Ansprechpartner? foundAnsprechpartner = null;
                    var isPhoneNumberMatch = false;
                    var isPhoneNameMatch = false;


                    if (isPhoneNameMatch = _containsName(searchCriteria, phone.Name) ||
                       (isPhoneNameMatch = _containsName(searchCriteria, phone.City)) ||
                       (isPhoneNameMatch = _containsName(searchCriteria, phone.ZipCode)) ||
                       ((isPhoneNumberMatch = _containsPhoneNumber(searchCriteria, phone.PhoneNumberPrimary)) ||
                       (isPhoneNumberMatch = _containsPhoneNumber(searchCriteria, phone.PhoneNumberSecondary)) ||
                       ((phone.AnsprechpartnerList != null && ((foundAnsprechpartner = phone.AnsprechpartnerList.Find(ansprechPartner =>
                        (_containsName(searchCriteria, ansprechPartner.Name)) ||
                        (isPhoneNameMatch = _containsName(searchCriteria, phone.City)) ||
                        (isPhoneNameMatch = _containsName(searchCriteria, phone.ZipCode)) ||
                        ((isPhoneNumberMatch = _containsPhoneNumber(searchCriteria, ansprechPartner.PhoneNumberPrimary)) ||
                        (isPhoneNumberMatch = _containsPhoneNumber(searchCriteria, ansprechPartner.PhoneNumberSecondary))))) != null)))))
                    {
                        // When the hit was not a number, every company and Ansprechpartner number
                        // is listed. Unlike the four-criteria search, company entries keep any
                        // Ansprechpartner name that SetContact attached.
                        if (!isPhoneNumberMatch)
                        {
                            contacts.Add(_createContact(phone.PhoneNumberPrimary, phone));
                            if (!string.IsNullOrWhiteSpace(phone.PhoneNumberSecondary))
                            {
                                contacts.Add(_createContact(phone.PhoneNumberSecondary, phone));
                            }

                            foreach (var ansprechPartner in phone.AnsprechpartnerList)
                            {
                                if (isPhoneNameMatch || _containsName(searchCriteria, ansprechPartner.Name))
                                {
                                    contacts.Add(_createContact(ansprechPartner.PhoneNumberPrimary, phone, ansprechPartner));
                                    if (!string.IsNullOrWhiteSpace(ansprechPartner.PhoneNumberSecondary))
                                        contacts.Add(_createContact(ansprechPartner.PhoneNumberSecondary, phone, ansprechPartner));
                                }
                            }
                        }
                        else
                        {
                            // For a number hit, only numbers containing the search text are added.
                            // The company's and its people's numbers are each checked on their
                            // own.
                            if (_containsPhoneNumber(searchCriteria, phone.PhoneNumberPrimary))
                                contacts.Add(_createContact(phone.PhoneNumberPrimary, phone));
                            if (_containsPhoneNumber(searchCriteria, phone.PhoneNumberSecondary))
                                contacts.Add(_createContact(phone.PhoneNumberSecondary, phone));

                            foreach (var ansprechPartner in phone.AnsprechpartnerList)
                            {
                                if (_containsPhoneNumber(searchCriteria, ansprechPartner.PhoneNumberPrimary))
                                    contacts.Add(_createContact(ansprechPartner.PhoneNumberPrimary, phone, ansprechPartner));
                                if (_containsPhoneNumber(searchCriteria, ansprechPartner.PhoneNumberSecondary))
                                    contacts.Add(_createContact(ansprechPartner.PhoneNumberSecondary, phone, ansprechPartner));
                            }
                        }
                    }

                }
                catch { }
            }

            return contacts.Distinct().ToList();
        }


        /// <summary>
        /// Builds a Contact for the matched number and copies the Phone's search parameter, not the
        /// matched number. A given Ansprechpartner's name overrides whatever SetContact found by
        /// exact number.
        /// </summary>
        private static Contact _createContact(string phoneNumberMatch, Phone phone, Ansprechpartner? ansprechpartnerFound = null)
        {
            //gefundene Telefonnummer kann primär oder sekundär sein
            var contact = new Contact(phoneNumberMatch, phone);
            contact.phoneNumberSearchParameter = phone.PhoneNumberSearchParameter;
            if (ansprechpartnerFound != null)
            {
                contact.ansprechpartnerName = ansprechpartnerFound.Name;
            }
            return contact;
        }

        public static Contact CreateEmptyContact()
        {
            // The object initializer runs after the constructor, so "-" replaces the name
            // SetContact copied. An empty number skips SetNumber, which together with "-" makes
            // IsEmpty true.
            return new Contact(string.Empty, new Phone().InitEmptyPhone()) { name = "-" };
        }



        /// <summary>
        /// A blank criterion counts as a match, while null data with a real criterion does not. The
        /// comparison is a case-insensitive substring test.
        /// </summary>
        private static bool _containsData(string searchCriteria, string data)
        {
            if (string.IsNullOrWhiteSpace(searchCriteria))
                return true;
            if (data == null)
                return false;

            return data.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Unlike _containsData, a null criterion never matches here.
        /// </summary>
        private static bool _containsName(string searchCriteria, string name)
        {
            if (name is null || searchCriteria == null) return false;

            return name.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Removes whitespace and a leading '+' from both sides, and then a leading '0' from the
        /// search text. For example, searching "0664 123" becomes "664123", which is found inside
        /// "+43 664 1234567" once that has become "436641234567".
        /// </summary>
        private static bool _containsPhoneNumber(string searchCriteria, string phoneNumber)
        {
            if (phoneNumber is null || searchCriteria == null) return false;

            searchCriteria = Regex.Replace(searchCriteria, @"\s+", "");
            phoneNumber = Regex.Replace(phoneNumber, @"\s+", "");

            if (phoneNumber.StartsWith('+')) phoneNumber = phoneNumber[1..];
            if (searchCriteria.StartsWith('+')) searchCriteria = searchCriteria[1..];
            if (searchCriteria.StartsWith('0')) searchCriteria = searchCriteria[1..];

            return phoneNumber.Contains(searchCriteria, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Formats the number for region "AT" and falls back to the raw text when FormatNumber
        /// returns null. If long.Parse throws or yields a negative value, phoneValue stays below
        /// zero and the finally block replaces any parse exception with "Hidden number".
        /// </summary>
        private void SetNumber(string phoneNumber)
        {
            // Try to set the number
            long phoneValue = -1;
            try
            {
                phoneValue = long.Parse(Regex.Replace(phoneNumber, @"\s+", ""));
                number = PhoneNumberUtils.FormatNumber(phoneNumber, "AT");
                if (number == null)
                    number = phoneNumber;
            }
            finally
            {
                if (phoneValue < 0)
                {
                    // This is a hidden number
                    type = Number.HIDDEN;
                    throw new Exception("Hidden number");
                }
            }
        }


        /// <summary>
        /// Lists every company number and one entry per Ansprechpartner, then sorts by company name
        /// and then by Ansprechpartner name. Null names order first, so each company's own entries
        /// come before its people.
        /// </summary>
        public static List<Contact> GetAllContacts(bool syncPhoneList = false)
        {
            var contacts = new List<Contact>();
            HashSet<string> DistinctPhoneNumbers = new();
            // The phone list is fetched before the optional sync is started.
            var allPhones = PhoneListSync.getAllPhones();

            if (syncPhoneList)
                PhoneListSync.downloadPhoneListAsync();

            foreach (var phone in allPhones)
            {
                if (phone != null)
                {
                    foreach (var ansprechpartner in phone.AnsprechpartnerList)
                    {
                        DistinctPhoneNumbers.Add(ansprechpartner.PhoneNumberPrimary);
                        if (!String.IsNullOrWhiteSpace(ansprechpartner.PhoneNumberSecondary))
                            DistinctPhoneNumbers.Add(ansprechpartner.PhoneNumberSecondary);
                        // create picks the Ansprechpartner's primary number, or the secondary one
                        // if the primary is blank. SetContact then attaches the name by exact
                        // number match.
                        var ansprechpartnerContact = create(ansprechpartner, phone);
                        if (ansprechpartnerContact != null)
                            contacts.Add(ansprechpartnerContact);

                    }

                    if (!String.IsNullOrWhiteSpace(phone.PhoneNumberPrimary))
                    {
                        var contact = new Contact(phone.PhoneNumberPrimary, phone) { phoneNumberSearchParameter = phone.PhoneNumberPrimary };
                        // If the company number also belongs to an Ansprechpartner already listed
                        // under that name, the name is cleared so the entry appears as the company
                        // instead of duplicating the person.
                        if (contact.IsAnsprechpartner && contacts.Where(c => c.ansprechpartnerName == contact.ansprechpartnerName).Any())
                        {
                            contact.ansprechpartnerName = null;
                        }
                        contacts.Add(contact);
                    }
                    if (!String.IsNullOrWhiteSpace(phone.PhoneNumberSecondary))
                    {
                        var contact = new Contact(phone.PhoneNumberSecondary, phone) { phoneNumberSearchParameter = phone.PhoneNumberSecondary };
                        if (contact.IsAnsprechpartner && contacts.Where(c => c.ansprechpartnerName == contact.ansprechpartnerName).Any())
                        {
                            contact.ansprechpartnerName = null;
                        }
                        contacts.Add(contact);
                    }
                }
            }
            DistinctPhoneNumbers.Clear();



            return contacts.OrderBy(contact => contact.name).ThenBy(contact => contact.ansprechpartnerName).ToList();

        }

        /// <summary>
        /// Returns null when the Ansprechpartner has neither number, and the caller then skips
        /// them.
        /// </summary>
        private static Contact? create(Ansprechpartner ansprechPartner, Phone phone)
        {
            if (!String.IsNullOrWhiteSpace(ansprechPartner.PhoneNumberPrimary))
                return new Contact(ansprechPartner.PhoneNumberPrimary, phone);
            if (!String.IsNullOrWhiteSpace(ansprechPartner.PhoneNumberSecondary))
                return new Contact(ansprechPartner.PhoneNumberSecondary, phone);
            else return null;
        }

        /// <summary>
        /// Set contact variables with the information we need
        /// </summary>
        private void SetContact(string phoneNumber, Phone phone)
        {
            // ansprechpartnerName is reset and then taken from the first Ansprechpartner whose
            // primary or secondary number equals phoneNumber exactly, with no whitespace or prefix
            // normalisation.
            id = phone.Id;
            name = phone.Name;
            erpId = phone.ErpId;
            ansprechpartnerName = null;
            if (phone.AnsprechpartnerList != null)
            {
                foreach (var ansprechPartner in phone.AnsprechpartnerList)
                {
                    if (ansprechPartner.PhoneNumberPrimary == phoneNumber || ansprechPartner.PhoneNumberSecondary == phoneNumber)
                    {
                        ansprechpartnerName = ansprechPartner.Name;
                        break;
                    }
                }
            }
            address1 = phone.Street;
            // Null parts concatenate as empty, so a missing postcode gives " City". address3
            // likewise always contains the parentheses.
            address2 = phone.ZipCode + " " + phone.City;
            address3 = phone.Country + " (" + phone.InternationVehicleRegistrationCode + ")";
            notes = phone.Notes;
            longitude = phone.Longitude;
            latitude = phone.Latitude;
        }

        #region Equality
        /// <summary>
        /// Compares the id, number, names and address lines but not the notes, coordinates or
        /// search parameter. Two entries differing only in those therefore collapse under Distinct.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is Contact contact &&
                   id == contact.id &&
                   number == contact.number &&
                   name == contact.name &&
                   erpId == contact.erpId &&
                   ansprechpartnerName == contact.ansprechpartnerName &&
                   address1 == contact.address1 &&
                   address2 == contact.address2 &&
                   address3 == contact.address3;
        }

        /// <summary>
        /// Hashes exactly the fields Equals compares. Changing any of them while the Contact sits
        /// in a hashed collection would leave it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(id, number, name, erpId, ansprechpartnerName, address1, address2, address3);
        }

        public static bool operator ==(Contact? left, Contact? right)
        {
            // The default comparer handles null on either side before calling the Equals override,
            // so two null references compare equal.
            return EqualityComparer<Contact>.Default.Equals(left, right);
        }

        public static bool operator !=(Contact? left, Contact? right)
        {
            return !(left == right);
        }
        #endregion
    }
}
