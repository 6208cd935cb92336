/*
 * Record of a to-do action with optional target date, customer number and name, product name, note
 * and a Phone entry as Address.
 */
using System;

namespace WelriVo.Model
{
    public class TodoItem
    {
        public int ActionId { get; set; }
        public DateTime? TargetDate { get; set; }
        public string ActionName { get; set; }
        public int CustomerNumber { get; set; }
        public string CustomerName { get; set; }
        public string ProductName { get; set; }
        public string Note { get; set; }
        public Phone Address { get; set; }
    }
}
