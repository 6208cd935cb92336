/*
 * A described percentage, with an optional ValidUntil date.
 */
using System;

namespace WelriVo.Model
{
    public class Discount
    {
        public string Description { get; set; }
        public decimal Percent { get; set; }
        public DateTime? ValidUntil { get; set; }
    }
}
