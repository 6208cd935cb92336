/*
 * Record of one phone-list entry: address, optional coordinates, two numbers, notes and a list of
 * Ansprechpartner. PhoneListSync cleans its numbers on download and sets
 * PhoneNumberSearchParameter on the copies a search returns.
 */
using System.Collections.Generic;

namespace WelriVo.Model
{
    public class Phone
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ErpId { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string InternationVehicleRegistrationCode { get; set; }
        public string Notes { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public string PhoneNumberPrimary { get; set; }
        public string PhoneNumberSecondary { get; set; }
        public string PhoneNumberSearchParameter { get; set; }
        public List<Ansprechpartner> AnsprechpartnerList { get; set; } = new List<Ansprechpartner>();

        public Phone InitEmptyPhone()
        {
            // Resets only Id, Name and the list in place and returns the same object; every other
            // field keeps its value.
            Id = -1;
            Name = string.Empty;
            AnsprechpartnerList = new List<Ansprechpartner>();
            return this;
        }
    }
}
