// Stand-in for Mono.Android: android.os, android.content, android.runtime and the other small
// namespaces the app's Android head uses. The device is an ordinary, unrooted phone.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// The build strings of the device; this phone reports none.
    /// </summary>
    public static class Build
    {
        public static string Fingerprint { get; } = "";
        public static string Model { get; } = "";
        public static string Product { get; } = "";
        public static string Manufacturer { get; } = "";
        public static string Brand { get; } = "";
        public static string Device { get; } = "";
        public static string Tags { get; } = "";
    }

    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>
        /// Killing the app's own process ends it, as on a device.
        /// </summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                Environment.Exit(1);
            }
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent
    {
        public Android.Net.Uri Data { get; set; }
    }

    public class ContentResolver
    {
        public virtual Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Resource ids are fixed in this build, so there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The device log, written to standard error.
    /// </summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        private static int Write(string priority, string tag, string msg)
        {
            Console.Error.WriteLine($"{priority}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color Argb(int a, int r, int g, int b) => new Color { A = (byte)a, R = (byte)r, G = (byte)g, B = (byte)b };
    }
}

namespace Android.Views
{
    public class Window
    {
        public Android.Graphics.Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Net
{
    public class Uri
    {
        public string Path { get; set; }
    }
}

namespace Java.Lang
{
    public static class JavaSystem
    {
        /// <summary>
        /// The system properties of the device; this phone sets none of the proxy properties.
        /// </summary>
        private static readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        public static string GetProperty(string name) => Properties.TryGetValue(name, out var value) ? value : null;
    }
}
