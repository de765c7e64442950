using System;
using System.Text;

namespace DataNirvana.AppHelper
{
    public static class StringStuff
    {
        /// <summary>
        /// Encodes the text as Base64 of its UTF-8 bytes, so any characters survive a form post
        /// and an HTML page unchanged.
        /// </summary>
        public static StringBuilder StringToBase64Html(StringBuilder text)
        {
            return new StringBuilder(Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString())));
        }
    }
}
