using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GarveVia.Host;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarveVia.Tests
{
    /// <summary>
    /// One run of the real app on the phone stand-in, against a content server on a free local
    /// port, with its storage in a temporary folder. The app's state is static, so every test
    /// shares this one session and starts by going home.
    /// </summary>
    public class AppSession : IDisposable
    {
        public static readonly int Port;
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "garvevia-tests-" + Guid.NewGuid().ToString("N"));
        public static string Storage => Path.Combine(Root, "storage");
        public static string AppFolder => Path.Combine(Storage, "GarveVia");
        public static string Content => Path.Combine(Root, "content");
        public static string Store => Path.Combine(Root, "store");

        static AppSession()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        /// <summary>
        /// The URLs and the storage are settings read once, when the app's classes load, so they
        /// are set before any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Settings()
        {
            Environment.SetEnvironmentVariable("GARVEVIA_SERVER_URL", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("GARVEVIA_STORAGE", Storage);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-GB");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
        }

        public ContentServer.Server Server { get; private set; }
        public Phone Phone { get; private set; }
        public string FirstScreen { get; }

        public AppSession()
        {
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "content"), Content);
            StartServer();
            FirstScreen = Start();
        }

        /// <summary>
        /// Starts the app as the phone does and returns its first screen after the splash.
        /// </summary>
        public string Start()
        {
            Phone = new Phone();
            Phone.Start();
            Phone.WaitUntil(() => !(Layout.Default.MainContent.Content is Layout.Staging), 30000);
            Phone.Wait();
            return Screen();
        }

        public void StartServer()
        {
            Server = new ContentServer.Server(Port, Content, Store);
            Server.Start();
        }

        public void StopServer() => Server.Stop();

        static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public string Screen() => Phone.Screen();

        public string Title => AppHelper.PageTitle.Text;

        public bool PopupVisible => AppHelper.MenuPopUp.IsVisible;

        public void Wait() => Phone.Wait();

        /// <summary>
        /// The element and all that it holds, in order.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        public bool WaitFor(string text, int limitMs = 15000) => Phone.WaitUntil(() => Screen().Contains(text), limitMs);

        /// <summary>
        /// The number of the innermost thing on the screen whose text holds the given text.
        /// </summary>
        public int Find(string text)
        {
            string screen = Screen();
            for (int n = Phone.TargetCount; n >= 1; n--)
            {
                if (TextOf(Phone.Target(n)).Contains(text)) return n;
            }
            throw new Xunit.Sdk.XunitException("Nothing to act on shows '" + text + "' in:\n" + screen);
        }

        static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text ?? "";
                case Button b: return b.Text ?? "";
                case Entry entry: return "input " + entry.Placeholder + " " + entry.Text;
                case Editor editor: return "input " + editor.Placeholder + " " + editor.Text;
                case SkiaSharp.Views.Forms.SKCanvasView c: return c.ClassId ?? "";
                case Switch s: return "switch " + TextOf(((Layout<View>)s.Parent).Children[0]);
            }
            return string.Concat(((IElementController)e).LogicalChildren.Select(TextOf));
        }

        public void Tap(string text)
        {
            Phone.Tap(Find(text));
            Wait();
        }

        public void TapIcon(string icon)
        {
            Match m = Regex.Match(Screen(), @"\[(\d+)\] " + Regex.Escape(icon));
            Assert.True(m.Success, "no " + icon + " icon in:\n" + Screen());
            Phone.Tap(int.Parse(m.Groups[1].Value));
            Wait();
        }

        public void Type(string placeholder, string text)
        {
            Phone.Type(Find(placeholder), text);
            Wait();
        }

        /// <summary>
        /// Taps the web page's link whose text starts with the given text, as a finger would.
        /// </summary>
        public void Link(string text)
        {
            string screen = Screen();
            Match m = Regex.Match(screen, @"\[link (\d+)\] " + Regex.Escape(text));
            Assert.True(m.Success, "no link '" + text + "' in:\n" + screen);
            Phone.Link(int.Parse(m.Groups[1].Value));
            Wait();
        }

        /// <summary>
        /// Sets the Settings page's switch of the given setting, through the Settings page.
        /// </summary>
        public void SetSwitch(string setting, bool on)
        {
            Menu("Settings");
            Switch toggle = (Switch)Phone.Target(Find("switch " + setting));
            if (toggle.IsToggled != on) Phone.Tap(Find("switch " + setting));
            Wait();
        }

        /// <summary>
        /// The HTML of the web page on the screen.
        /// </summary>
        public string PageHtml()
        {
            Screen();
            for (int n = 1; n <= Phone.TargetCount; n++)
            {
                if (Phone.Target(n) is WebView web) return ((HtmlWebViewSource)web.Source).Html;
            }
            return "";
        }

        /// <summary>
        /// Uploads wait until ten quiet seconds have passed since the last upload or error save
        /// and a few pages have been opened; the list pages then upload.
        /// </summary>
        public void UploadInTheBackground()
        {
            GoHome();
            Phone.WaitUntil(() => DateTime.Now.Subtract(Code.ManageContent.LastUpload).TotalSeconds > 11, 30000);
            Menu("News");
            Menu("Training");
            Menu("Resources");
        }

        /// <summary>
        /// Waits for the app's task while the main loop runs, as the platform would.
        /// </summary>
        public T Run<T>(System.Threading.Tasks.Task<T> task)
        {
            Assert.True(Phone.WaitUntil(() => task.IsCompleted, 30000));
            return task.Result;
        }

        public void DeleteAllContent()
        {
            Menu("Settings");
            Tap("Delete");
            Tap("OK");
            Phone.WaitUntil(() => !Layout.Settings.DeleteAllInProgress);
        }

        public void Menu(string entry)
        {
            if (Screen().Contains("] back")) TapIcon("back");
            if (!PopupVisible) TapIcon("menu");
            Tap(entry);
        }

        public void GoHome()
        {
            if (PopupVisible) AppHelper.MenuPopUp.Hide();
            if (Screen().Contains("] back")) TapIcon("back");
            if (Screen().Contains("] home")) TapIcon("home");
        }

        /// <summary>
        /// Downloads a document from its list row unless it is on the device already.
        /// </summary>
        public void Download(string title)
        {
            GoHome();
            Menu("Standards");
            Tap(title);
            if (PopupVisible && Screen().Contains("(OK)"))
            {
                Tap("OK");
                Assert.True(Phone.WaitUntil(() => Title == title && !PopupVisible, 20000), Screen());
            }
            Wait();
        }

        public void Dispose()
        {
            Server.Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A server on a local port that answers each form post with what the given function makes of
    /// its body, as the website's upload pages answer "1" or not.
    /// </summary>
    public sealed class Answerer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public Answerer(int port, Func<string, System.Threading.Tasks.Task<string>> answer)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Serve(answer);
        }

        async void Serve(Func<string, System.Threading.Tasks.Task<string>> answer)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] body = System.Text.Encoding.UTF8.GetBytes(await answer(form));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppSession>
    {
    }
}
