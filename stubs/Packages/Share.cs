// Stand-in for Xam.Plugin.Share (not served here): the OS share sheet and clipboard. What is
// shared is recorded and printed; the clipboard keeps its text.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static ShareImplementation Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation
    {
        public List<ShareMessage> Shared { get; } = new List<ShareMessage>();

        public string ClipboardText { get; private set; }

        public bool SupportsClipboard => true;

        /// <summary>
        /// No sheet is shown: the message is recorded and printed, and true is returned at once,
        /// whereas the plugin opens the OS share sheet.
        /// </summary>
        public Task<bool> Share(ShareMessage message)
        {
            Shared.Add(message);
            Console.WriteLine("[share sheet] " + message.Title + " | " + message.Text + " " + message.Url);
            return Task.FromResult(true);
        }

        public Task<bool> SetClipboardText(string text)
        {
            ClipboardText = text;
            Console.WriteLine("[clipboard] " + text);
            return Task.FromResult(true);
        }
    }
}
