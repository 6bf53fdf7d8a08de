// Stand-in for Android's resource system: the app's Resource class (by reflection), its layout XML, colours and manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace AndroidStandIn
{
    /// <summary>
    /// Finds the app's resources as a device would: ids from the app's generated Resource class
    /// (found by reflection in the launched activity's assembly), files under Resources/ and
    /// Properties/ either embedded in that assembly (LogicalName "Resources/layout/x.xml") or
    /// copied next to it.
    /// </summary>
    static class AppResources
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, int> Framework = new Dictionary<string, int>
        {
            ["color/white"] = Android.Resource.Color.White,
            ["color/black"] = Android.Resource.Color.Black,
            ["color/transparent"] = Android.Resource.Color.Transparent,
            ["id/search_button"] = 16909300,
            ["id/search_mag_icon"] = 16909301,
        };

        static Assembly cachedFor;
        static Dictionary<string, int> ids = new Dictionary<string, int>();
        static XElement manifest;

        static void Load()
        {
            var asm = Host.AppAssembly;
            if (asm == cachedFor)
                return;
            cachedFor = asm;
            ids = new Dictionary<string, int>();
            Type[] types;
            try { types = asm?.GetTypes() ?? new Type[0]; }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var resource = types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Layout") != null)
                        ?? types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            foreach (var kind in resource?.GetNestedTypes() ?? new Type[0])
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    ids[kind.Name.ToLowerInvariant() + "/" + f.Name] = (int)f.GetValue(null);
            var text = ReadText("Properties/AndroidManifest.xml") ?? ReadText("AndroidManifest.xml");
            manifest = text == null ? null : XDocument.Parse(text).Root;
        }

        public static string PackageName { get { Load(); return (string)manifest?.Attribute("package") ?? Host.AppAssembly?.GetName().Name.ToLowerInvariant(); } }
        public static string VersionName { get { Load(); return (string)manifest?.Attribute(AndroidNs + "versionName") ?? "1.0"; } }
        public static int VersionCode { get { Load(); return int.TryParse((string)manifest?.Attribute(AndroidNs + "versionCode"), out var v) ? v : 1; } }

        public static int Id(string name) => Lookup("id", name);

        public static int Lookup(string kind, string name)
        {
            Load();
            return ids.TryGetValue(kind + "/" + name, out var v) ? v : 0;
        }

        static string NameOf(string kind, int id)
        {
            Load();
            return ids.FirstOrDefault(p => p.Value == id && p.Key.StartsWith(kind + "/")).Key?.Substring(kind.Length + 1);
        }

        public static int GetIdentifier(string name, string defType, string defPackage)
        {
            string package = defPackage, type = defType;
            var colon = name.IndexOf(':');
            if (colon >= 0) { package = name.Substring(0, colon); name = name.Substring(colon + 1); }
            var slash = name.IndexOf('/');
            if (slash >= 0) { type = name.Substring(0, slash); name = name.Substring(slash + 1); }
            if (package == "android")
                return Framework.TryGetValue(type + "/" + name, out var v) ? v : 0;
            return Lookup(type, name);
        }

        /// <summary>A file of the app's project, by its path there (e.g. Resources/layout/x.xml).</summary>
        public static string ReadText(string path)
        {
            var asm = Host.AppAssembly;
            if (asm == null)
                return null;
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/').Equals(path, StringComparison.OrdinalIgnoreCase));
            if (name != null)
                using (var reader = new StreamReader(asm.GetManifestResourceStream(name)))
                    return reader.ReadToEnd();
            var file = Path.Combine(Path.GetDirectoryName(asm.Location) ?? "", path);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static Android.Graphics.Color GetColor(int id)
        {
            if (id == Android.Resource.Color.Black) return Android.Graphics.Color.Black;
            if (id == Android.Resource.Color.White) return Android.Graphics.Color.White;
            if (id == Android.Resource.Color.Transparent) return Android.Graphics.Color.Transparent;
            var name = NameOf("color", id);
            var value = name == null ? null : XDocument.Parse(ReadText("Resources/values/colors.xml") ?? "<resources/>")
                .Root.Elements("color").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim();
            if (value == null)
                throw new KeyNotFoundException("Resource colour 0x" + id.ToString("x") + " not found");
            var hex = value.TrimStart('#');
            if (hex.Length <= 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            return new Android.Graphics.Color(unchecked((int)Convert.ToUInt32(hex, 16)));
        }

        public static View Inflate(Context context, int layoutId)
        {
            var name = NameOf("layout", layoutId) ?? throw new KeyNotFoundException("Resource layout 0x" + layoutId.ToString("x") + " not found in the app's Resource class");
            var text = ReadText("Resources/layout/" + name + ".xml")
                ?? throw new FileNotFoundException("Resources/layout/" + name + ".xml is neither embedded in " + Host.AppAssembly?.GetName().Name + " nor beside it");
            return Build(context, XDocument.Parse(text).Root);
        }

        static View Build(Context context, XElement element)
        {
            var asm = typeof(View).Assembly;
            var type = asm.GetType("Android.Widget." + element.Name.LocalName) ?? asm.GetType("Android.Views." + element.Name.LocalName)
                       ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = id.StartsWith("@android:") ? GetIdentifier(id.Substring(1), null, null) : Id(id.Substring(id.IndexOf('/') + 1));
            if (view is Android.Widget.TextView text)
                text.Text = (string)element.Attribute(AndroidNs + "text");
            var src = (string)element.Attribute(AndroidNs + "src");
            if (view is Android.Widget.ImageView image && src != null && src.StartsWith("@drawable/"))
                image.SetImageResource(Lookup("drawable", src.Substring(10)));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(context, child));
            return view;
        }
    }
}
