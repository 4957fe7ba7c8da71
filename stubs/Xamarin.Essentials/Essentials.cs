// Stand-in for the platform half of Xamarin.Essentials, whose netstandard build only throws:
// the same types and signatures for the members the app calls. FileSystem is a real folder,
// Clipboard holds the host's text, Browser and Share print what they would open or share.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The app's data folder; the host sets it.
        /// </summary>
        public static string Raiz = Path.Combine(Path.GetTempPath(), "essentials");

        public static string AppDataDirectory => Raiz;

        public static string CacheDirectory => Path.Combine(Raiz, "cache");
    }

    public static class Clipboard
    {
        static string texto;

        public static bool HasText => !string.IsNullOrEmpty(texto);

        public static Task<string> GetTextAsync() => Task.FromResult(texto);

        public static Task SetTextAsync(string text)
        {
            texto = text;
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public enum BrowserTitleMode
    {
        Default,
        Show,
        Hide
    }

    public class BrowserLaunchOptions
    {
        public Color? PreferredToolbarColor { get; set; }
        public Color? PreferredControlColor { get; set; }
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        /// <summary>
        /// Both overloads drop the launch mode and options and pass on only the uri, whereas
        /// Xamarin.Essentials uses them to pick the browser and set its colors.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Abrir(uri);

        public static Task OpenAsync(string uri, BrowserLaunchOptions options) => Abrir(uri);

        static Task Abrir(string uri)
        {
            Console.WriteLine("[navegador] " + uri);
            return Task.CompletedTask;
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// The request's Title is never read here, while Xamarin.Essentials shows it as the title
        /// of the share dialog.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine("[compartilhar texto] " + request.Text);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine("[compartilhar arquivo] " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
