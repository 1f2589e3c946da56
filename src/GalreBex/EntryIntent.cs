/*
 * Holds an entry type, request text and sync flag; HasInstruction is true when Request is
 * non-empty.
 */
using System;

namespace GalreBex
{
    public class EntryIntent  
    {
        public EntryType Type { get; set; }
        public bool HasInstruction => !string.IsNullOrEmpty(Request);
        public bool NeedsSync
        {
            get;
            set;
        }
        public string Request { get; set; }
    }
}
