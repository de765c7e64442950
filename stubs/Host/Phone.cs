// Part of the phone stand-in: starts the app as the platform would, draws its screen as text
// and turns typed commands into taps, text, link taps and swipes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DataNirvana.AppHelper;
using GarveVia.Code;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarveVia.Host
{
    public class Phone
    {
        static MainLoop mainLoop;

        /// <summary>
        /// The process's main thread; an app started again in the same process keeps it.
        /// </summary>
        public MainLoop Loop => mainLoop;
        public App App { get; private set; }

        /// <summary>
        /// What the last drawn screen offered to act on, by number; web links are kept apart.
        /// </summary>
        readonly List<Element> targets = new List<Element>();
        readonly List<(WebView view, string url)> links = new List<(WebView, string)>();

        static readonly string[] HeaderIcons = { "menu", "back", "title (contents)", "bookmark", "share", "search", "home" };

        /// <summary>
        /// Sets up the platform on this thread, creates the app and starts it.
        /// </summary>
        public void Start(int screenWidth = 400, int screenHeight = 800)
        {
            mainLoop = mainLoop ?? new MainLoop();
            Loop.Enter();
            Device.PlatformServices = new PlatformServices(Loop);
            Device.Info = new PhoneDeviceInfo(new Size(screenWidth, screenHeight));
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<ILocalize, Localize>();
            App = new App();
            App.SendStart();
        }

        public void Wait(int quietMs = 400) => Loop.Pump(quietMs);

        public bool WaitUntil(Func<bool> condition, int limitMs = 15000) => Loop.PumpUntil(condition, limitMs);

        /// <summary>
        /// The screen as text: the title, the header icons, the page and the menu popup over it.
        /// Every element that can be acted on carries a number; web links are numbered apart.
        /// </summary>
        public string Screen()
        {
            targets.Clear();
            links.Clear();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("== " + AppHelper.PageTitle.Text + " ==");
            StackLayout icons = Layout.Default.Header?.Children.FirstOrDefault() as StackLayout;
            if (icons != null)
            {
                List<string> shown = new List<string>();
                for (int i = 0; i < icons.Children.Count && i < HeaderIcons.Length; i++)
                {
                    if (icons.Children[i].IsVisible) shown.Add(Number(icons.Children[i]) + HeaderIcons[i]);
                }
                sb.AppendLine(String.Join("  ", shown));
            }
            sb.AppendLine("--");
            Draw(Layout.Default.MainContent, sb, 0);
            if (AppHelper.MenuPopUp != null && AppHelper.MenuPopUp.IsVisible)
            {
                sb.AppendLine("-- popup --");
                Draw(AppHelper.MenuPopUp, sb, 0);
            }
            return sb.ToString();
        }

        string Number(Element e)
        {
            targets.Add(e);
            return "[" + targets.Count + "] ";
        }

        static bool HasGesture(Element e) => e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is SwipeGestureRecognizer);

        void Draw(Element e, StringBuilder sb, int depth)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            string pad = new string(' ', depth * 2);
            switch (e)
            {
                case Label label:
                    string text = label.FormattedText != null ? String.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (HasGesture(label)) sb.AppendLine(pad + Number(label) + text);
                    else if (!String.IsNullOrWhiteSpace(text)) sb.AppendLine(pad + text.Trim());
                    return;
                case Button button:
                    sb.AppendLine(pad + Number(button) + "(" + button.Text.Trim() + ")");
                    return;
                case Entry entry:
                    sb.AppendLine(pad + Number(entry) + "<" + entry.Placeholder + ": " + entry.Text + ">");
                    return;
                case Editor editor:
                    sb.AppendLine(pad + Number(editor) + "<" + editor.Placeholder + ": " + editor.Text + ">");
                    return;
                case Switch toggle:
                    sb.AppendLine(pad + Number(toggle) + (toggle.IsToggled ? "[on]" : "[off]"));
                    return;
                case WebView web:
                    sb.AppendLine(pad + Number(web) + "(web page)");
                    string page = WebText(web, pad + "  ");
                    if (page.Length > 0) sb.AppendLine(page);
                    return;
                case SKCanvasView canvas:
                    if (HasGesture(canvas)) sb.AppendLine(pad + Number(canvas) + "(icon " + (canvas.ClassId ?? "") + ")");
                    return;
                case BoxView _:
                    return;
            }
            int childDepth = depth;
            if (HasGesture(e))
            {
                sb.AppendLine(pad + Number(e) + ">");
                childDepth++;
            }
            foreach (Element child in ((IElementController)e).LogicalChildren)
            {
                Draw(child, sb, childDepth);
            }
        }

        /// <summary>
        /// The page's visible text, its links numbered as "link N".
        /// </summary>
        string WebText(WebView web, string pad)
        {
            string html = web.Source is HtmlWebViewSource h ? h.Html : web.Source is UrlWebViewSource u ? u.Url : "";
            html = Regex.Replace(html ?? "", @"<(script|style)[^>]*>.*?</\1>|<!DOCTYPE[^>]*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            StringBuilder text = new StringBuilder();
            int hidden = 0;
            Stack<bool> opened = new Stack<bool>();
            int pos = 0;
            foreach (Match tag in Regex.Matches(html, @"<(/?)(\w+)([^>]*)>"))
            {
                if (hidden == 0) text.Append(html.Substring(pos, tag.Index - pos));
                pos = tag.Index + tag.Length;
                string name = tag.Groups[2].Value.ToLowerInvariant();
                bool closing = tag.Groups[1].Value == "/";
                if (name == "div" || name == "p" || name == "li" || name == "br" || name == "tr" || name.StartsWith("h"))
                {
                    if (hidden == 0) text.Append('\n');
                }
                if (name == "div")
                {
                    if (closing) { if (opened.Count > 0 && opened.Pop()) hidden--; }
                    else
                    {
                        bool hides = Regex.IsMatch(tag.Groups[3].Value, @"display\s*:\s*none");
                        opened.Push(hides);
                        if (hides) hidden++;
                    }
                }
                if (name == "a" && !closing && hidden == 0)
                {
                    Match href = Regex.Match(tag.Groups[3].Value, "href\\s*=\\s*['\"]([^'\"]*)['\"]");
                    if (href.Success)
                    {
                        links.Add((web, WebUtility.HtmlDecode(href.Groups[1].Value)));
                        text.Append("[link " + links.Count + "] ");
                    }
                }
            }
            if (hidden == 0) text.Append(html.Substring(pos));
            IEnumerable<string> lines = WebUtility.HtmlDecode(text.ToString()).Split('\n')
                .Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0);
            return String.Join(Environment.NewLine, lines.Select(l => pad + l));
        }

        public int TargetCount => targets.Count;

        public Element Target(int number) => targets[number - 1];

        public void Tap(int number)
        {
            Loop.Enter();
            Element e = Target(number);
            switch (e)
            {
                // Only Clicked, with the button's command, is raised here; a device also raises
                // Pressed before it and Released after it.
                case Button button: ((IButtonController)button).SendClicked(); break;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
                case View view:
                    // Only the view's first TapGestureRecognizer fires here, and whatever its
                    // NumberOfTapsRequired is, one call counts as enough taps. On a device, each
                    // recognizer on the view fires once its own count of taps is met.
                    TapGestureRecognizer tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                    tap.SendTapped(view);
                    break;
            }
        }

        public void Type(int number, string text)
        {
            Loop.Enter();
            switch (Target(number))
            {
                // The whole text arrives in one assignment, so TextChanged fires once rather than
                // once for each key. Completed then always follows. On a device, an Entry raises
                // Completed only when the return key is pressed.
                case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                case Editor editor: editor.Text = text; editor.SendCompleted(); break;
            }
        }

        /// <summary>
        /// A tap on a link of the page: the web view asks the app whether to navigate.
        /// </summary>
        public void Link(int number)
        {
            // Only Navigating is raised here. A device's web view would load the page and then
            // raise Navigated when the handler leaves Cancel false; here nothing is loaded and the
            // view's Source stays as it was, whatever the handler decides.
            Loop.Enter();
            (WebView view, string url) = links[number - 1];
            ((IWebViewController)view).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, url));
        }

        /// <summary>
        /// Swipes across a view: "left" moves the finger to the left (forwards), "right" back.
        /// </summary>
        public void Swipe(string direction, int number)
        {
            Loop.Enter();
            bool left = direction == "left";
            Element e = Target(number);
            if (e is WebViewExtended)
            {
                WebViewExtended.HandlePanOrSwipe(left ? 1 : -1);
                return;
            }
            View view = (View)e;
            SwipeDirection wanted = left ? SwipeDirection.Left : SwipeDirection.Right;
            // Only recognizers whose Direction equals the wanted value exactly are fired. One set
            // to a combination of SwipeDirection flags, such as Left | Right, never fires here,
            // whereas a device fires it for either of those directions.
            foreach (SwipeGestureRecognizer swipe in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => s.Direction == wanted))
            {
                swipe.SendSwiped(view, wanted);
            }
        }
    }
}
