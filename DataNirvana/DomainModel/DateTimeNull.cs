using System;

namespace DataNirvana.DomainModel
{
    public static class DateTimeNull
    {
        /// <summary>
        /// Stands for "never", so anything timed from it is long overdue.
        /// </summary>
        public static readonly DateTime NullDate = DateTime.MinValue;
    }
}
