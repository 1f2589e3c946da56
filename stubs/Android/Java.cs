// Stand-in for the Java runtime types that Xamarin.Android exposes (Java.Lang, Java.IO, Java.Util):
// only the members the app calls. JavaSystem.Exit ends the app through Device.Quit.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public interface ICharSequence
    {
    }

    public class String : Object, ICharSequence
    {
        private readonly string Value;

        public String(string value)
        {
            Value = value;
        }

        public override string ToString() => Value;
    }

    public static class JavaSystem
    {
        public static void Exit(int status)
        {
            Android.App.Application.Quit(status);
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string Path { get; }

        public File(string path)
        {
            Path = path;
        }

        public File(File directory, string name)
        {
            Path = System.IO.Path.Combine(directory.Path, name);
        }
    }
}

namespace Java.Util
{
    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone { ID = TimeZoneInfo.Local.Id };

        public string ID { get; private set; }
    }
}
