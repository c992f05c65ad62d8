// Stand-in for xLua (not xLua's code): LuaEnv, LuaTable and LuaFunction over MoonSharp. require asks the
// loaders in turn; print goes to Debug.Log; the builtins (rapidjson, lpeg, protobuf) are native C in
// xLua, so a require of one raises a Lua error that says so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MoonSharp.Interpreter;

namespace XLua
{
    public delegate int LuaCSFunction(IntPtr L);

    public class LuaEnv
    {
        public delegate byte[] CustomLoader(ref string filepath);

        readonly Script script = new Script(CoreModules.Preset_Complete);
        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        readonly HashSet<string> buildins = new HashSet<string>();
        readonly Dictionary<string, DynValue> modules = new Dictionary<string, DynValue>();
        public LuaTable Global;

        static LuaEnv()
        {
            // MoonSharp takes the UnityEngine stand-in for Unity and would look for Unity's script loader.
            typeof(Script).Assembly.GetType("MoonSharp.Interpreter.Platforms.PlatformAutoDetector")
                .GetField("m_AutoDetectionsDone", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
        }

        public LuaEnv()
        {
            script.Options.DebugPrint = s => UnityEngine.Debug.Log(s);
            script.Globals["require"] = (Func<string, DynValue>) Require;
            Global = new LuaTable { script = script, table = script.Globals };
        }

        DynValue Require(string name)
        {
            if (modules.ContainsKey(name)) return modules[name];
            if (buildins.Contains(name)) throw new ScriptRuntimeException("module '" + name + "' is native C in xLua, not in this stand-in");
            foreach (var loader in loaders)
            {
                string path = name;
                byte[] bytes = loader(ref path);
                if (bytes == null) continue;
                DynValue ret = script.DoString(Encoding.UTF8.GetString(bytes), null, path);
                return modules[name] = ret.IsNil() ? DynValue.True : ret;
            }
            throw new ScriptRuntimeException("module '" + name + "' not found");
        }

        public void AddLoader(CustomLoader loader)
        {
            loaders.Add(loader);
        }

        /// <summary>
        /// initer is never called, unlike xLua, which runs it the first time the module is
        /// required.
        /// </summary>
        public void AddBuildin(string name, LuaCSFunction initer)
        {
            buildins.Add(name);
        }

        public object[] DoString(byte[] chunk, string chunkName = "chunk", LuaTable env = null)
        {
            return LuaFunction.ToObjects(script.DoString(Encoding.UTF8.GetString(chunk), env?.table, chunkName));
        }
    }

    public class LuaTable
    {
        internal Script script;
        internal Table table;

        public T Get<T>(string key) where T : class
        {
            DynValue v = table.Get(key);
            if (typeof(T) == typeof(LuaFunction)) return v.Type == DataType.Function ? new LuaFunction { script = script, function = v } as T : null;
            return v.ToObject<T>();
        }
    }

    public class LuaFunction
    {
        internal Script script;
        internal DynValue function;

        public object[] Call(params object[] args)
        {
            return ToObjects(script.Call(function, args));
        }

        internal static object[] ToObjects(DynValue ret)
        {
            if (ret.Type == DataType.Tuple) return ret.Tuple.Select(v => v.ToObject()).ToArray();
            return ret.IsVoid() ? new object[0] : new[] { ret.ToObject() };
        }
    }
}

namespace XLua.LuaDLL
{
    // xLua's native builtins: C code that this stand-in does not have.
    public static class Lua
    {
        public static int LoadRapidJson(IntPtr L)
        {
            throw new NotSupportedException("rapidjson is native C in xLua");
        }

        public static int LoadLpeg(IntPtr L)
        {
            throw new NotSupportedException("lpeg is native C in xLua");
        }

        public static int LoadLuaProfobuf(IntPtr L)
        {
            throw new NotSupportedException("protobuf is native C in xLua");
        }
    }
}
