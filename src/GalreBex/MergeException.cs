/*
 * Builds a merge failure report as an exception. ToString prints the error list, then the current
 * and new XML with two placeholder tokens replaced by plain words, then the base exception text.
 * The XML properties are set after construction. The list constructor flattens nested instances by
 * taking their error lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalreBex
{
    class MergeException : Exception
    {
        private string _ErrorList;
        private string _CurrentXML;
        private string _NewXML;

        public string ErrorList { 
            get
            {
                if (!String.IsNullOrEmpty(_ErrorList))
                {
                    return _ErrorList;
                }

                // A null or empty error list, such as from an exception whose Message is empty,
                // reads as this text.
                return "No Error Details...";
            }
        }

        public string CurrentXML {
            // A value never set reads as empty. The placeholder tokens are replaced so they read as
            // plain words in the report.
            get => "<---- CurrentXml ---->\n" + _CurrentXML?.Replace("{P}", "PADDING").Replace("{backgroundImagePath}", "BACKGROUNDIMAGEPATH") + "\n\n";
            set => _CurrentXML = value;
        }
        public string NewXML {
            get => "<---- NewXml ---->\n" + _NewXML?.Replace("{P}", "PADDING").Replace("{backgroundImagePath}", "BACKGROUNDIMAGEPATH") + "\n\n";
            set => _NewXML = value;
        }

        public MergeException(string message)
        {
            _ErrorList = message;            
        }
        public MergeException(Exception ex)
        {
            _ErrorList = ex.Message;
        }
        /// <summary>
        /// The base message stays empty because the details live in ErrorList. The inner exception
        /// is kept as InnerException.
        /// </summary>
        public MergeException(string message, Exception ex): base("", ex)
        {
            _ErrorList = message + "\n\t -> InnerError: " + ex.Message;
        }

        /// <summary>
        /// Example: a MergeException whose list is "A" and another exception with message "B" give
        /// "A\nB".
        /// </summary>
        public MergeException(List<Exception> inners):
            this(String.Join("\n", inners.Select(e => e is MergeException ? ((MergeException)e).ErrorList : e.Message)))
        {
        }
        public override string ToString()
        {
            // CurrentXML and NewXML print empty when they were not set.
            return "<---- Merge Errors ---->\n" + ErrorList + "\n\n" + CurrentXML + "\n\n" + NewXML + "\n\n" + base.ToString();
        }
    }
}
