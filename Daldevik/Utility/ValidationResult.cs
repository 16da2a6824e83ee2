/*
 * Accumulates validation outcomes: an overall severity that only escalates, messages grouped by
 * the severity they were filed under, and attached data objects. Results can be merged into one
 * another, and messages are read back joined by CRLF, either for one severity or for all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevik.Utility
{
    /// <summary>
    /// As a struct, a copy shares the message dictionary and data list with its source but carries
    /// its own severity, so AddMessage on a copy changes the shared messages but not the original's
    /// severity; default(ValidationResult) has both collections null.
    /// </summary>
    public struct ValidationResult
    {
        Dictionary<Severity, List<string>> errorMessages;
        Severity allGood;
        List<object> DataContext;
        public ValidationResult(): this(Severity.AllGood) { }

        public ValidationResult(Severity allgood)
        {
            this.errorMessages = new Dictionary<Severity, List<string>>();
            this.DataContext = new List<object>();
            this.allGood = allgood;
        }

        public void AddMessage(ValidationResult res)
        {
            // The other result contributes its overall severity and all its messages joined into
            // one entry, so the merged text is filed under that single severity.
            AddMessage(res.GetSeverity(), res.GetMessage(Severity.UI_ScilentInfo));
            this.DataContext.AddRange(res.DataContext);
        }

        public void AddMessage(Severity _allGood, string message)
        {
            // AllGood replaces Neutral whatever their enum order; otherwise the severity with the
            // larger underlying value is kept, so the overall severity never drops.
            if (_allGood == Severity.AllGood && allGood == Severity.Neutral)  
            {
                allGood = Severity.AllGood;
            }
            else
            {
                allGood = allGood >= _allGood ? allGood : _allGood;
            }
            
            // An empty message still affects severity but stores no text.
            if (!String.IsNullOrEmpty(message))
            {
                if (errorMessages.ContainsKey(_allGood))
                {
                    errorMessages[_allGood].Add(message);
                }
                else
                {
                    errorMessages.Add(_allGood, new List<string>() { message });
                }
            }
        }
        public Severity GetSeverity()
        {
            return allGood;
        }
        public String GetMessage(Severity severity)
        {
            IEnumerable<string> msg = null;
            if (severity != Severity.UI_ScilentInfo)
            {
                // Only messages filed under exactly this severity; duplicates appear once.
                msg = errorMessages.Where(o => o.Key == severity).SelectMany(o => o.Value).Distinct();
            }
            else
            {
                // UI_ScilentInfo acts as a wildcard and returns messages of every severity.
                msg = errorMessages.SelectMany(o => o.Value).Distinct();
            }
            return String.Join( "\r\n", msg);
        }
        public String GetMessageWithoutCaption()
        {
            return String.Join("\r\n", errorMessages.SelectMany(o => o.Value).Distinct());
        }
        public void Debug()
        {
        }

        public List<object> GetData()
        {
            // Returns the live list, so changes made by the caller show in this result.
            return this.DataContext;
        }

        public void SetData(object value)
        {
            this.DataContext.Add(value);
        }

        public void ClearData()
        {
            this.DataContext.Clear();
        }
    }
}
