/*
 * Draws a memory overlay showing Lua, managed-heap and total engine allocation, plus counts from
 * several object pools found by reflection. Update samples at most frequency times per second.
 * RefreshInfo stores the sizes in fields and builds the pool text, then ShowOutput formats the
 * size lines that OnGUI draws. The record button snapshots the current sizes into three parallel
 * lists. With compare on, each line adds the latest snapshot and the change since it, and once a
 * snapshot exists a GC button appears. A pool count stays -1 when its type cannot be found.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Reflection;
using UnityEngine;
using UnityEngine.Profiling;
using Profiler = UnityEngine.Profiling.Profiler;

using CoreFoundation;
using CoreFoundation.Helpers;

using LuaInterface;

public class MemonyProfiler : MonoBehaviour
{
    #region Memory querying

    /// <summary>
    /// Native entry points exported by the Mono runtime; the heap size is read through the engine's Profiler.
    /// </summary>
    [DllImportAttribute("mono.dll", EntryPoint = "mono_gc_get_used_size")]
    public static extern long mono_gc_get_used_size();

    [DllImportAttribute("mono.dll", EntryPoint = "mono_gc_get_heap_size")]
    public static extern long mono_gc_get_heap_size();

    #endregion

    /// <summary>
    /// Refreshes per second; Update waits for more than 1/frequency seconds, and 0 gives an
    /// infinite interval, so no refresh happens.
    /// </summary>
    [SerializeField]
    int frequency = 1;

    float lastTime;
    StringBuilder builder = new StringBuilder();

    /// <summary>
    /// When true and a snapshot exists, each size line also shows the last recorded value and the
    /// difference from it.
    /// </summary>
    bool compare = true;
    string recordBtn = "记录";
    string compareToggle = "比较";
    /// <summary>
    /// These three strings start as bare labels and are replaced by ShowOutput's formatted lines on
    /// the first refresh.
    /// </summary>
    string luaSize = "Lua :";
    string monoSize = "Mono : ";
    string unitySize = "Unity : ";
    /// <summary>
    /// Pool count text built by RefreshInfo and drawn in the top-left box.
    /// </summary>
    string cacheInfo = string.Empty;

    GUIStyle style;

    /// <summary>
    /// Parallel lists appended together by CreateRecord, so index i across all three is one
    /// snapshot; ShowOutput finds the last one through the Lua list's count.
    /// </summary>
    List<float> luaRecord = new List<float>();
    List<float> unityRecord = new List<float>();
    List<float> monoRecord = new List<float>();
    /// <summary>
    /// Latest samples: Lua in kilobytes, as the Lua GC count reports, while Mono and Unity are in
    /// bytes from the Profiler.
    /// </summary>
    float curMonoSize;
    float curUnitySize;
    float curLuaSize;

    void OnEnable()
    {
        this.lastTime = Time.time;
    }

    void Update()
    {
        // Example: with frequency 2 the threshold is 0.5 s, so a refresh happens on the first
        // frame more than half a second after the previous one.
        if (Time.time - this.lastTime > 1f / frequency)
        {
            RefreshInfo();
            ShowOutput();
            this.lastTime = Time.time;
        }
    }

    void OnGUI()
    {
        this.useGUILayout = false;

        // Built once on the first draw and reused.
        if (this.style == null)
        {
            this.style = new UnityEngine.GUIStyle();
            this.style.fontSize = 14;
            this.style.fontStyle = FontStyle.Bold;
        }

        float height = 18;
        float width = height * 7;

        // The panel widens from 130 to 220 pixels when compare shows the two extra columns.
        float left = 130;
        if (unityRecord.Count > 0 && compare)
            left = 220;

        // The panel sits at the bottom-right corner; its height is seven rows of 18, or 126
        // pixels, so y is Screen.height minus 126.
        float x = Screen.width - left;
        float y = Screen.height - width;

        Rect rect = new Rect(10, 10, 160, 110);
        GUI.Box(rect, GUIContent.none);
        style.normal.textColor = Color.yellow;
        GUI.Label(rect, this.cacheInfo, this.style);


        rect.x = x;
        rect.y = y;
        rect.width = left;
        rect.height = width;

        GUI.Box(rect, GUIContent.none);

        rect.height = height;
        rect.width = 50;

        if (GUI.Button(rect, recordBtn))
        {
            CreateRecord();
        }

        // Puts the toggle against the panel's right edge, at x plus left minus 50.
        rect.x += left - 50;
        rect.width = 50;

        compare = GUI.Toggle(rect, compare, compareToggle);

        // GUI.color tints the labels and is restored at the end so later GUI drawing is
        // unaffected.
        Color old = GUI.color;
        rect.width = width;
        rect.x = x;

        GUI.color = Color.cyan;
        style.normal.textColor = Color.blue;
        // Each row moves down 1.5 row heights, 27 pixels.
        rect.y += height * 1.5f;
        GUI.Label(rect, luaSize, this.style);
        GUI.color = Color.green;
        style.normal.textColor = Color.green;
        rect.y += height * 1.5f;
        GUI.Label(rect, monoSize, this.style);
        GUI.color = Color.yellow;
        style.normal.textColor = Color.yellow;
        rect.y += height * 1.5f;
        GUI.Label(rect, unitySize, this.style);

        // The GC button appears only when comparing with a snapshot present; it runs a full Lua
        // collection when a Lua state exists, a managed collection, and an unload of unreferenced
        // engine assets.
        if (compare && luaRecord.Count > 0)
        {
            rect.y += height * 1.5f;
            rect.x = rect.x + left - 60;
            rect.width = 60;
            rect.height = height;

            if (GUI.Button(rect, "GC"))
            {
                if (Lua.lua != null)
                    Lua.lua.LuaGC(LuaGCOptions.LUA_GCCOLLECT, 0);
                System.GC.Collect();
                Resources.UnloadUnusedAssets();
            }
        }

        GUI.color = old;
    }

    void CreateRecord()
    {
        luaRecord.Add(curLuaSize);
        unityRecord.Add(curUnitySize);
        monoRecord.Add(curMonoSize);
    }

    void RefreshInfo()
    {
        // The Lua size keeps its previous value when no Lua state exists.
        curMonoSize = Profiler.GetMonoHeapSize();
        if (Lua.lua != null)
        {
            curLuaSize = Lua.lua.LuaGC(LuaGCOptions.LUA_GCCOUNT, 0);
        }
        
        curUnitySize = Profiler.GetTotalAllocatedMemory();

        int csCount = -1;
        int templateAssetsCount = -1;
        int pooledAssetsCount = -1;
        int effectCacheCount = -1;
        int UICacheCount = -1;

        System.Type type;
        PropertyInfo prop;

        // Each pool is looked up by type name through reflection, so a missing type leaves its
        // count at -1 instead of failing.
        type = ReflectHelper.GetType("GameObjects.Objects.CSObjectPools");

        if (type != null)
        {
            prop = type.GetProperty("Instance");
            if (prop != null)
            {
                var instance = prop.GetValue(null, null);
                if (instance != null)
                {
                    // Count is read from the base type and called on the Instance object, not
                    // statically.
                    prop = type.BaseType.GetProperty("Count");
                    if (prop != null)
                        csCount = (int)prop.GetValue(instance, null);
                }
            }
        }

        type = ReflectHelper.GetType("GameObjects.Objects.PooledTemplateAssets");

        if (type != null)
        {
            prop = type.GetProperty("Count");
            // Read as a static property, so null is passed as the target.
            templateAssetsCount = (int)prop.GetValue(null, null);
        }

        type = ReflectHelper.GetType("GameObjects.Objects.PooledAssets");

        if (type != null)
        {
            prop = type.GetProperty("Count");
            pooledAssetsCount = (int)prop.GetValue(null, null);
        }

        type = ReflectHelper.GetType("CoreSystem.Controllers.EffectController");

        if (type != null)
        {
            // The effect spawner is a private static field, and its Count is read through the
            // AssetSpawner type.
            FieldInfo field = type.GetField("spawner", BindingFlags.Static | BindingFlags.NonPublic);

            var spawner = field.GetValue(null);

            if (spawner != null)
            {
                type = ReflectHelper.GetType("CoreSystem.Utilities.AssetSpawner");

                if (type != null)
                {
                    prop = type.GetProperty("Count");
                    effectCacheCount = (int)prop.GetValue(spawner, null);
                }
            }
        }

        type = ReflectHelper.GetType("GameObjects.UIPool.UIPool");

        if (type != null)
        {
            prop = type.GetProperty("UISpawner");

            if (prop != null)
            {
                var spawner = prop.GetValue(null, null);

                if (spawner != null)
                {
                    type = ReflectHelper.GetType("CoreSystem.Utilities.AssetSpawner");

                    if (type != null)
                    {
                        prop = type.GetProperty("Count");
                        UICacheCount = (int)prop.GetValue(spawner, null);
                    }
                }
            }
        }

		// The builder is shared with ShowOutput, so it is cleared before each text is built.
		builder.Clear();

		builder.AppendFormat("CSObject: {0}\n", csCount);
		builder.AppendFormat("TemplateAssets: {0}\n", templateAssetsCount);
		builder.AppendFormat("PooledAssets: {0}\n", pooledAssetsCount);
		builder.AppendFormat("Effect Cache: {0}\n", effectCacheCount);
		builder.AppendFormat("UI Cache: {0}\n", UICacheCount);
		builder.AppendFormat("DLLDebugState: {0}\n", Launcher.debugState);

		cacheInfo = this.builder.ToString();
    }

    void ShowOutput()
    {
        builder.Clear();
        // Lua is divided once by 1024 because it is in kilobytes, so 51200 shows as 50 M; the
        // label is padded left-aligned to 7 characters and the number right-aligned to 8.
        builder.AppendFormat("{0,-7}{1,8} M", "Lua :", Math.Round(curLuaSize / 1024, 2));
        int recordCount = this.luaRecord.Count;
        if (compare && recordCount > 0)
        {
            // Compares only with the latest snapshot: 60 now and 50 recorded adds columns 50 and
            // 10.
            float old = this.luaRecord[recordCount - 1];
            builder.AppendFormat("{0,8}", Math.Round(old / 1024, 2));
            builder.AppendFormat("{0,8}", Math.Round((curLuaSize - old) / 1024, 2));

        }

        luaSize = builder.ToString();

        builder.Clear();
        // Byte counts are divided by 1024*1024 to give megabytes.
        builder.AppendFormat("{0,-7}{1,8} M", "Mono :", Math.Round(this.curMonoSize / (1024 * 1024), 2));
        if (compare && recordCount > 0)
        {
            float old = this.monoRecord[recordCount - 1];
            builder.AppendFormat("{0,8}", Math.Round(old / (1024 * 1024), 2));
            builder.AppendFormat("{0,8}", Math.Round((this.curMonoSize - old) / (1024 * 1024), 2));
        }

        monoSize = builder.ToString();

        builder.Clear();
        builder.AppendFormat("{0,-7}{1,8} M", "Unity :", Math.Round(this.curUnitySize / (1024 * 1024), 2));
        if (compare && recordCount > 0)
        {
            float old = this.unityRecord[recordCount - 1];
            builder.AppendFormat("{0,8}", Math.Round(old / (1024 * 1024), 2));
            builder.AppendFormat("{0,8}", Math.Round((this.curUnitySize - old) / (1024 * 1024), 2));
        }

        // Appends the Lua node count from the translator's object back-map to the Unity line; with
        // no translator the method returns before unitySize is set, so that line keeps its
        // previous text.
        var translator = ObjectTranslator.Get(IntPtr.Zero);

        if (null == translator)
            return;

        var count = translator.objectsBackMap.Count;
        if (compare && recordCount > 0)
            builder.AppendFormat("\nLua Node : {0}", count);
        else
            builder.AppendFormat("\nLua Node : {0}", count);

        unitySize = builder.ToString();
    }
}
