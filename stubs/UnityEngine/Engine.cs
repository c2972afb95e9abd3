// Stands in for the Unity engine, which is not rebuilt here: logging, files, the screen, textures
// and web requests, with only the members that the scripts call.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// A folder under the system's temp folder, made when asked for.
        /// </summary>
        public static string temporaryCachePath
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UnityTemporaryCache")).FullName; }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The first file "path.*" in a folder named Resources below the working folder, else null.
        /// </summary>
        public static Object Load(string path)
        {
            foreach (string folder in Directory.EnumerateDirectories(Directory.GetCurrentDirectory(), "Resources", SearchOption.AllDirectories))
            {
                foreach (string file in Directory.EnumerateFiles(folder, path + ".*"))
                {
                    return new TextAsset { name = path, bytes = File.ReadAllBytes(file) };
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public class Texture : Object
    {
    }

    /// <summary>
    /// A blank placeholder: no pixels are kept.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>
    /// An HTTP GET that runs in the background from the moment it is made.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool done;

        public bool isDone
        {
            get { return done; }
        }

        public string error { get; private set; }
        public string text { get; private set; }

        public WWW(string url)
        {
            Task.Run(async delegate
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        text = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            error = (int) response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done = true;
            });
        }
    }
}
