/*
 * Visits of one Date with a Note; a Java.Lang.Object, like Visit.
 */
using System;
using System.Collections.Generic;

namespace WelriVo.Model
{
    public class VisitList : Java.Lang.Object
    {
        public DateTime Date { get; set; }
        public string Note { get; set; }
        public List<Visit> Visits { get; set; } = new List<Visit>();
    }
}
