// Stand-in for UnityEngine.AssetBundle (not Unity's code): a bundle is a zip archive; an asset is found
// by its path or file name, with or without its extension, ignoring case.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        ZipArchive zip;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.Log("Unable to open archive file: " + path);
                return null;
            }
            // Opening a file that is already loaded gives a second bundle here, where Unity
            // refuses and returns null.
            var ab = LoadFromMemory(File.ReadAllBytes(path));
            if (ab != null) ab.name = Path.GetFileName(path);
            return ab;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var ab = new AssetBundle { zip = new ZipArchive(new MemoryStream(binary)) };
                loaded.Add(ab);
                return ab;
            }
            catch (InvalidDataException)
            {
                Debug.Log("Failed to decompress data for the AssetBundle");
                return null;
            }
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loaded.ToArray();
        }

        public string[] GetAllAssetNames()
        {
            return zip.Entries.Where(e => e.Name != "").Select(e => e.FullName.ToLower()).ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            var entry = zip?.Entries.FirstOrDefault(e => e.Name != "" && new[]
            {
                e.FullName, e.Name, Path.ChangeExtension(e.FullName, null), Path.GetFileNameWithoutExtension(e.Name)
            }.Any(n => string.Equals(n, name, System.StringComparison.OrdinalIgnoreCase)));
            if (entry == null) return null;
            var bytes = new MemoryStream();
            using (var s = entry.Open()) s.CopyTo(bytes);
            return (T) Make(typeof(T), Path.GetFileNameWithoutExtension(entry.Name), bytes.ToArray());
        }

        /// <summary>
        /// unloadAllLoadedObjects is ignored, so assets already returned keep their data, whereas
        /// Unity destroys them when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            zip = null;
        }
    }
}
