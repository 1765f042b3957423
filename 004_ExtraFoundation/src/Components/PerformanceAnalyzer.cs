/*
 * An in-game debug console: OnGUI draws a command field, an OK button and a scrolling log. Each
 * submitted line goes through ParseCommandToMethod and ParseCommand, which toggle statistics,
 * cameras, objects or render types. OnEnable builds a child canvas with an invisible
 * raycast-catching image over the console area, and OnDisable removes it by name. Results and
 * errors are appended to commandLog through Log. The two shader maps and activeMap persist between
 * commands, so each command toggles what the previous one did.
 */
using System;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Helpers;
using CoreFoundation.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [AddComponentMenu("MelvaLio/Debugger/Performance Analyzer")]
    public class PerformanceAnalyzer : MonoBehaviour
    {
        private string inputCommand = string.Empty;

        private string commandLog = string.Empty;

        private bool enterPressed = false;

        /// <summary>
        /// For each RenderType value, this holds the visibility last applied by the active
        /// argument; a missing key counts as false.
        /// </summary>
        private Dictionary<string, bool> activeMap = new Dictionary<string, bool>();

        /// <summary>
        /// Materials whose shader was swapped by the opaque command, each mapped to the shader it
        /// had before, so the next call can restore them.
        /// </summary>
        private Dictionary<Material, Shader> opaqueShaderMap = new Dictionary<Material, Shader>();

        private Dictionary<Material, Shader> transparentShaderMap = new Dictionary<Material, Shader>();

        private const string panelName = "PerformanceAnalyzer";

        private void OnEnable()
        {
            useGUILayout = true;
            // Builds a full-size overlay under this object. Anchors 0..1 with a zero sizeDelta
            // make the panel match its parent, and an override-sorting Canvas with a
            // GraphicRaycaster lets it take pointer events on its own.
            GameObject panelGo = new GameObject(panelName);
            panelGo.layer = gameObject.layer;
            UObjectHelper.AttachChild(transform, panelGo.transform);
            RectTransform panelRect = panelGo.AddComponent<RectTransform>();
            panelRect.pivot = new Vector2(0.5f, 0.5f);
            panelRect.sizeDelta = Vector2.zero;
            panelRect.anchoredPosition = Vector2.zero;
            panelRect.anchorMin = Vector2.zero;
            panelRect.anchorMax = Vector2.one;
            Canvas panelCanvas = panelGo.AddComponent<Canvas>();
            panelCanvas.overrideSorting = true;
            GraphicRaycaster panelGraphic = panelGo.AddComponent<GraphicRaycaster>();
            panelGraphic.blockingObjects = GraphicRaycaster.BlockingObjects.TwoD;
            GameObject rectMaskGo = new GameObject("RaycastMask");
            rectMaskGo.layer = gameObject.layer;
            UObjectHelper.AttachChild(panelGo.transform, rectMaskGo.transform);
            RectTransform rectMaskRect = rectMaskGo.AddComponent<RectTransform>();
            // A pivot y of 0.5 with anchoredPosition y -100 and height 200 places the rectangle
            // from the top edge down to 200 pixels, 420 wide from the left, roughly where the
            // IMGUI console is drawn.
            rectMaskRect.pivot = new Vector2(0, 0.5f);
            rectMaskRect.sizeDelta = new Vector2(420, 200);
            rectMaskRect.anchoredPosition = new Vector2(0, -100);
            rectMaskRect.anchorMin = new Vector2(0, 1);
            rectMaskRect.anchorMax = new Vector2(0, 1);
            Image rectMaskImage = rectMaskGo.AddComponent<Image>();
            // The image is fully transparent but still a raycast target, so UI clicks on the
            // console area hit it instead of the UI below.
            rectMaskImage.color = new Color(1, 1, 1, 0f);
            rectMaskImage.raycastTarget = true;
        }

        protected virtual void OnDisable()
        {
            // Finds the panel by the name OnEnable gave it, so disabling and re-enabling does not
            // stack panels.
            Transform panelTrans = transform.FindChild(panelName);
            if(panelTrans != null)
            {
                UObjectHelper.Destroy(panelTrans.gameObject);
            }
        }

        private void OnGUI()
        {
            // Reset on every OnGUI event. It is set only for a Return KeyDown while the named text
            // field has focus, which lets Enter submit like the OK button.
            enterPressed = false;
            string textFieldName = "MyTextField";
            if(GUI.GetNameOfFocusedControl() == textFieldName)
            {
                Event e = Event.current;
                if(e.type == EventType.KeyDown && e.keyCode == KeyCode.Return)
                {
                    enterPressed = true;
                }
            }
            float width = Screen.width;
            float height = Screen.height;
            GUI.SetNextControlName(textFieldName);
            // Positions scale with the screen: at 1000 pixels high the field sits at y 20 with
            // height 50, the button at y 90 with height 80, and the log below at y 190.
            Rect rectInput = new Rect(10, height * 0.02f, width * 0.2f, height * 0.05f);
            inputCommand = GUI.TextField(rectInput, inputCommand);
            Rect rectOk = new Rect(10, rectInput.y * 2 + rectInput.height, width * 0.2f, height * 0.08f);
            if(enterPressed || GUI.Button(rectOk, "OK"))
            {
                if(!string.IsNullOrEmpty(inputCommand))
                {
                    string msg = inputCommand;
                    // A leading '@' is stripped before parsing; since msg then differs from
                    // inputCommand, the typed text stays in the field to be sent again.
                    if(inputCommand[0] == '@')
                    {
                        msg = msg.Substring(1);
                    }
                    ParseCommand(msg);
                    if(msg == inputCommand) // 非指令清除输入
                    {
                        inputCommand = string.Empty;
                    }
                }
            }
            if(!string.IsNullOrEmpty(commandLog))
            {
                Rect commandLogRect = new Rect(10, rectOk.y + rectOk.height + rectInput.y, width * 0.4f, height * 0.3f);
                GUILayout.BeginArea(commandLogRect, GUI.skin.box);
                // The returned scroll position is not stored, so every frame starts at
                // float.MaxValue, which keeps the newest lines in view.
                GUILayout.BeginScrollView(new Vector2(0, float.MaxValue));
                GUILayout.Label(commandLog);
                GUILayout.EndScrollView();
                GUILayout.EndArea();
            }
        }

        private void ParseCommand(string commandContent)
        {
            // A line without parentheses yields an empty array and is reported as a format error.
            // For a call such as gc(deep), commands[0] is the name and commands[1] the trimmed
            // argument text.
            string[] commands = ParseCommandToMethod(commandContent);
            if(commands.Length < 2)
            {
                commandLog += "The command format error: " + commandContent + "\n";
                return;
            }
            string methodName = commands[0].ToLower();
            string command = commands[1];
            switch(methodName)
            {
                case "exit":
                case "quit":
                case "shutdown":
                    // Removing this component also runs OnDisable, which destroys the overlay
                    // panel.
                    UObjectHelper.Destroy(this);
                    return;
                case "fps":
                    // Toggles the PerformanceStatistics component on the Launcher object; if that
                    // component is absent, nothing happens and nothing is logged.
                    PerformanceStatistics statistics = Launcher.Instance.GetComponent<PerformanceStatistics>();
                    if(statistics != null)
                    {
                        statistics.enabled = !statistics.enabled;
                    }
                    return;
                case "cls":
                    commandLog = string.Empty;
                    return;
                case "gc":
                    // Any argument containing 'deep', such as gc(deep), requests the deep refresh;
                    // gc() requests the normal one.
                    if(command.Contains("deep"))
                    {
                        AssetManager.RefreshAsync(true);
                    }
                    else
                    {
                        AssetManager.RefreshAsync(false);
                    }
                    return;
                case "ui":
                    GameObject launcherGo = Launcher.Instance.gameObject;
                    Transform uiCamera = UObjectHelper.FindInChildren(launcherGo.transform, "UICamera");
                    if(uiCamera != null)
                    {
                        UObjectHelper.SetActive(uiCamera, !uiCamera.gameObject.activeSelf);
                    }
                    else
                    {
                        Log("Can not found ui main camera.");
                    }
                    return;
                case "wireframe":
                    CameraManager mainCameraWrapper = CameraManager.Main;
                    if(mainCameraWrapper != null)
                    {
                        mainCameraWrapper.WireFrame = !mainCameraWrapper.WireFrame;
                    }
                    else
                    {
                        Log("Can not found main camera.");
                    }
                    return;
                case "active":
                    Transform target = GetByPath(command);
                    if(target == null)
                    {
                        Log("Can not found the path object: " + command);
                        return;
                    }
                    UObjectHelper.SetActive(target, !target.gameObject.activeSelf);
                    return;
                case "opaque":
                    // opaque(shader) gives materials tagged RenderType Opaque the unlit blend
                    // shader, and transparent(shader) gives Transparent ones the unlit opaque
                    // shader; repeating the command restores the originals.
                    Shader tranparentShader = Shaders.Find("MelvaLio/Unlit/Blend");
                    OpaqueAndTransparent(command, opaqueShaderMap, tranparentShader, "Opaque");
                    return;
                case "transparent":
                    Shader opaqueShader = Shaders.Find("MelvaLio/Unlit/Opaque");
                    OpaqueAndTransparent(command, transparentShaderMap, opaqueShader, "Transparent");
                    return;
            }
            Log("Unrecognized command: " + commandContent);
        }

        /// <summary>
        /// Applies a shader or visibility toggle to every renderer whose first shared material has
        /// a RenderType tag equal to typeKey. FindObjectsOfTypeAll also returns inactive objects,
        /// which is what lets a hidden group be shown again.
        /// </summary>
        private void OpaqueAndTransparent(string command, Dictionary<Material, Shader> shaderMap, Shader replaceShader, string typeKey)
        {
            Renderer[] renderers = Resources.FindObjectsOfTypeAll<Renderer>();
            if(command == "shader")
            {
                // A non-empty map means the swap is in effect. This branch then restores each
                // recorded shader, skips materials destroyed since, and clears the map for the
                // next swap.
                if(shaderMap.Count > 0)
                {
                    var iter = shaderMap.GetEnumerator();
                    while(iter.MoveNext())
                    {
                        Material m = iter.Current.Key;
                        if(m == null)
                        {
                            continue;
                        }
                        m.shader = iter.Current.Value;
                    }
                    shaderMap.Clear();
                }
                else
                {
                    for(int i = 0; i < renderers.Length; i++)
                    {
                        Renderer renderer = renderers[i];
                        if(renderer == null)
                        {
                            continue;
                        }
                        Material mat = renderer.sharedMaterial;
                        if(mat == null)
                        {
                            continue;
                        }
                        string type = mat.GetTag("RenderType", true);
                        if(type == typeKey)
                        {
                            // A material shared by several renderers is recorded only once, so the
                            // map keeps its original shader rather than the replacement.
                            if(shaderMap.ContainsKey(mat))
                            {
                                continue;
                            }
                            shaderMap.Add(mat, mat.shader);
                            mat.shader = replaceShader;
                        }
                    }
                }
            }
            else if(command == "active")
            {
                bool active = false;
                // The stored value is flipped before use. The first call reads false and applies
                // true, so objects are hidden only from the second call on, and the calls
                // alternate after that.
                if(!activeMap.TryGetValue(typeKey, out active))
                {
                    activeMap.Add(typeKey, true);
                }
                active = !active;
                activeMap[typeKey] = active;
                for(int i = 0; i < renderers.Length; i++)
                {
                    Renderer renderer = renderers[i];
                    if(renderer == null)
                    {
                        continue;
                    }
                    Material mat = renderer.sharedMaterial;
                    if(mat == null)
                    {
                        continue;
                    }
                    string type = mat.GetTag("RenderType", true);
                    if(type == typeKey)
                    {
                        UObjectHelper.SetActive(renderer.gameObject, active);
                    }
                }
            }
            else
            {
                Log("param list: replace/restore/show/hide");
            }
        }

        /// <summary>
        /// Resolves a slash-separated path such as Canvas/Panel/Button. The first segment is
        /// matched against the root objects of every loaded scene, and FindChild walks the rest.
        /// Names are compared with StringHelper.IEquals; the first full match wins, and null means
        /// no match.
        /// </summary>
        private Transform GetByPath(string path)
        {
            string[] pathItems = path.Split('/');
            string beginTransName = path;
            if(pathItems.Length > 0)
            {
                beginTransName = pathItems[0];
            }
            int sceneCount = UnityEngine.SceneManagement.SceneManager.sceneCount;
            for(int i = 0 ; i < sceneCount; i++)
            {
                UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                List<GameObject> rootGos = new List<GameObject>();
                scene.GetRootGameObjects(rootGos);
                for(int j = 0 ; j < rootGos.Count; j++)
                {
                    GameObject rootGo= rootGos[j];
                    if(rootGo == null)
                    {
                        continue;
                    }
                    if(!StringHelper.IEquals(rootGo.name, beginTransName))
                    {
                        continue;
                    }
                    Transform find = FindChild(rootGo.transform, pathItems, 1);
                    if(find != null)
                    {
                        return find;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search: every child whose name matches items[index] is tried in turn, so a
        /// dead end under one same-named child falls back to its siblings. Running out of segments
        /// returns the current transform, so a one-segment path returns the root itself.
        /// </summary>
        private Transform FindChild(Transform parent, string[] items, int index)
        {
            if(index >= items.Length)
            {
                return parent;
            }
            for(int i = 0; i < parent.childCount; i++)
            {
                Transform tempTrans = parent.GetChild(i);
                if(!StringHelper.IEquals(tempTrans.name, items[index]))
                {
                    continue;
                }
                Transform findTrans = FindChild(tempTrans, items, index + 1);
                if(findTrans != null)
                {
                    return findTrans;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits text like active(Root/Child) at the first '(' and the last ')'. The result is
        /// ["active", "Root/Child", "Root/Child"], where the tail is the argument split on commas;
        /// fps() gives ["fps", "", ""].
        /// </summary>
        private string[] ParseCommandToMethod(string command)
        {
            List<string> list = new List<string>();
            int beginBecket = command.IndexOf('(');
            int endBecket = command.LastIndexOf(')');
            if(beginBecket < 0 || endBecket < 0)
            {
                return list.ToArray();
            }
            int beginSpace = command.IndexOf(' ');
            // When a space comes before '(', the text before the space and the text after it are
            // added first.
            if( beginSpace > 0 && beginSpace < beginBecket)
            {
                string head = command.Substring(0, beginSpace);
                list.Add(head);
                command = command.Substring(beginSpace + 1);
                list.Add(command);
                beginBecket -= head.Length;
                endBecket -= head.Length;
            }
            string methodName = command.Substring(0, beginBecket);
            list.Add(methodName);
            string content = command.Substring(beginBecket + 1, endBecket - beginBecket - 1);
            content = content.Trim();
            list.Add(content);
            list.AddRange(content.Split(','));
            return list.ToArray();
        }

        private void Log(string content)
        {
            commandLog += content + "\n";
        }
    }
}
