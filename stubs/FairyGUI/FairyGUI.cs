// Stand-in for FairyGUI (not FairyGUI's code): objects, components with controllers, the loader,
// packages read from an AssetBundle holding "<name>_fui.bytes" (a line per component: its name, then
// its controllers' names), fonts and the settings the project uses. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FairyGUI
{
    public class GObject
    {
        public string name;
        public bool isDisposed;

        public virtual void Dispose()
        {
            isDisposed = true;
        }

        protected void UpdateGear(int index)
        {
            // No gears in this stand-in.
        }
    }

    public class Controller
    {
        public string name;
        public int selectedIndex;
    }

    public class GComponent : GObject
    {
        public List<Controller> controllers = new List<Controller>();

        public Controller GetController(string name)
        {
            return controllers.Find(c => c.name == name);
        }
    }

    public class NTexture
    {
        public Texture nativeTexture;
        public string xxpath;

        public NTexture(Texture texture, string xxpath)
        {
            nativeTexture = texture;
            this.xxpath = xxpath;
        }
    }

    public class GLoader : GObject
    {
        protected string _url;
        public GComponent component;
        public NTexture texture;

        public virtual string url
        {
            get { return _url; }
            set
            {
                if (_url == value) return;
                ClearContent();
                _url = value;
                LoadContent();
                UpdateGear(7);
            }
        }

        // ui:// urls come from the added packages, anything else through LoadExternal.
        protected void LoadContent()
        {
            if (string.IsNullOrEmpty(_url)) return;
            if (_url.StartsWith("ui://"))
            {
                component = UIPackage.CreateObjectFromURL(_url);
                if (component == null) onExternalLoadFailed();
            }
            else
            {
                LoadExternal();
            }
        }

        protected virtual void LoadExternal()
        {
            // This stub always reports failure, while FairyGUI's default first tries to load the
            // url as a texture through Resources.Load.
            onExternalLoadFailed();
        }

        protected virtual void FreeExternal(NTexture texture)
        {
        }

        protected void onExternalLoadSuccess(NTexture texture)
        {
            this.texture = texture;
        }

        protected void onExternalLoadFailed()
        {
            Debug.Log("GLoader load failed: " + _url);
        }

        protected void ClearContent()
        {
            if (texture != null) FreeExternal(texture);
            texture = null;
            if (component != null) component.Dispose();
            component = null;
        }
    }

    public class GRoot : GComponent
    {
        public static GRoot inst = new GRoot();
        public static float contentScaleFactor = 1;

        public float width
        {
            // The width and height stay at Screen's values here, whereas in FairyGUI the root's
            // size is the screen's divided by the content scale factor.
            get { return Screen.width; }
        }

        public float height
        {
            get { return Screen.height; }
        }

        public void SetContentScaleFactor(float constantScaleFactor)
        {
            contentScaleFactor = constantScaleFactor;
        }
    }

    public static class UIConfig
    {
        public static string defaultFont = "";
        public static bool bringWindowToFrontOnClick = true;
    }

    public enum ObjectType
    {
        Component,
        Loader
    }

    public static class UIObjectFactory
    {
        static Type loaderType = typeof(GLoader);

        public static void SetLoaderExtension(Type type)
        {
            loaderType = type;
        }

        public static GObject NewObject(ObjectType type)
        {
            return type == ObjectType.Loader ? (GObject) Activator.CreateInstance(loaderType) : new GComponent();
        }
    }

    public class UIPackage
    {
        public static bool unloadBundleByFGUI = true;
        static readonly Dictionary<string, UIPackage> packages = new Dictionary<string, UIPackage>();
        public string name;
        AssetBundle bundle;
        readonly Dictionary<string, string[]> items = new Dictionary<string, string[]>();

        public static UIPackage AddPackage(AssetBundle bundle)
        {
            string desc = bundle.GetAllAssetNames().First(n => n.EndsWith("_fui.bytes"));
            TextAsset asset = bundle.LoadAsset<TextAsset>(desc);
            string name = asset.name.Substring(0, asset.name.Length - "_fui".Length);
            if (packages.ContainsKey(name)) return packages[name];
            var pkg = new UIPackage { name = name, bundle = bundle };
            foreach (var line in asset.text.Split('\n').Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 0))
            {
                pkg.items[line[0]] = line.Skip(1).ToArray();
            }
            packages[name] = pkg;
            return pkg;
        }

        public static UIPackage GetByName(string name)
        {
            return packages.TryGetValue(name, out var pkg) ? pkg : null;
        }

        public static void RemovePackage(string packageIdOrName)
        {
            // An unknown name returns quietly in this stub, whereas FairyGUI throws for a name or
            // id it does not know.
            if (!packages.TryGetValue(packageIdOrName, out var pkg)) return;
            packages.Remove(packageIdOrName);
            if (unloadBundleByFGUI) pkg.bundle.Unload(true);
        }

        // ui://package/component
        public static GComponent CreateObjectFromURL(string url)
        {
            string[] parts = url.Substring("ui://".Length).Split('/');
            var pkg = GetByName(parts[0]);
            if (pkg == null || parts.Length < 2 || !pkg.items.TryGetValue(parts[1], out var ctrls)) return null;
            var com = (GComponent) UIObjectFactory.NewObject(ObjectType.Component);
            com.name = parts[1];
            com.controllers = ctrls.Select(c => new Controller { name = c }).ToList();
            return com;
        }
    }

    public class DynamicFont
    {
        public string name;
        public Font nativeFont;

        public DynamicFont()
        {
        }

        public DynamicFont(string name, Font font)
        {
            this.name = name;
            nativeFont = font;
        }
    }

    public static class FontManager
    {
        public static Dictionary<string, DynamicFont> sFontFactory = new Dictionary<string, DynamicFont>();

        public static void RegisterFont(DynamicFont font, string alias)
        {
            sFontFactory[alias ?? font.name] = font;
        }
    }
}
