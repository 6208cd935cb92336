/*
 * Data record holding a customer id, an address id, two optional DateTime values, an optional
 * VertreterId, a Besuchsgrund text and optional coordinates.
 */
using System;

namespace WelriVo.Model
{
    public class CustomerContact
    {
        public int Id { get; set; }
        public int KundeId { get; set; }
        public DateTime? Datum { get; set; }
        public DateTime? DatumZeitBis { get; set; }
        public int? VertreterId { get; set; }
        public int AdressId { get; set; }
        public string Besuchsgrund { get; set; }
        public double? Longitute { get; set; }
        public double? Latitude { get; set; }
    }
}
