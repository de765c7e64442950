/*
 * Holds one log entry, fixed once built, and turns it into form-encoded name and value pairs for
 * an HTTP post. Only the date and severity are converted here; the other text fields pass through
 * as they are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;

namespace DataNirvana.DomainModel
{
    /// <summary>
    /// One entry of the error and usage log; the text fields arrive already Base64 encoded.
    /// </summary>
    public class AppError
    {
        public AppError(string guid, DateTime date, int severity, string className, string methodName, string description, string exception, string os)
        {
            Guid = guid;
            Date = date;
            Severity = severity;
            ClassName = className;
            MethodName = methodName;
            Description = description;
            Exception = exception;
            OS = os;
        }

        public string Guid { get; }
        public DateTime Date { get; }
        public int Severity { get; }
        public string ClassName { get; }
        public string MethodName { get; }
        public string Description { get; }
        public string Exception { get; }
        public string OS { get; }

        /// <summary>
        /// The date uses the round-trip "o" format and the severity the invariant culture, so the
        /// server gets the same digits and order whatever the device's language; a French device,
        /// for instance, sends the same text as an English one.
        /// </summary>
        public static FormUrlEncodedContent BuildParamsForURL(AppError error)
        {
            return new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "Guid", error.Guid },
                { "Date", error.Date.ToString("o", CultureInfo.InvariantCulture) },
                { "Severity", error.Severity.ToString(CultureInfo.InvariantCulture) },
                { "ClassName", error.ClassName },
                { "MethodName", error.MethodName },
                { "Description", error.Description },
                { "Exception", error.Exception },
                { "OS", error.OS }
            });
        }
    }
}
