// Stand-in for the Unity engine: the application, the platform it runs on, the device and the
// screen. This is a Linux program with no window: OpenURL and CaptureScreenshot print what they
// would do. Quit does what Unity's does: it writes PlayerPrefs, then ends the program.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        OSXWebPlayer,
        WindowsWebPlayer,
        FlashPlayer,
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            PlayerPrefs.Save();
            Environment.Exit(0);
        }

        public static void CaptureScreenshot(string filename)
        {
            Console.WriteLine("Application.CaptureScreenshot: " + filename + " (nothing is drawn)");
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return Environment.MachineName + " (" + Environment.OSVersion + ")"; }
        }
    }

    public enum ScreenOrientation
    {
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        static Screen()
        {
            width = 480;
            height = 320;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
