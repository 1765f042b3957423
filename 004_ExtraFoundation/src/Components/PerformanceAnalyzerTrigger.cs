/*
 * Holding the mouse on this object's collider for three seconds toggles a PerformanceAnalyzer on
 * the object of the first CanvasScaler found: the analyzer is added if absent and destroyed if
 * present. OnMouseDown and OnMouseUp track the press. OnMouseOver, which Unity calls only while
 * the pointer is over the collider, accumulates unscaled time, so a paused time scale does not
 * stop the count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace ExtraFoundation.Components
{
    [AddComponentMenu("MelvaLio/Debugger/Performance Analyzer Trigger")]
    public class PerformanceAnalyzerTrigger : MonoBehaviour
    {
        private float elapseTime = 0f;

        private bool isPress = false;

        private void OnMouseDown()
        {
            elapseTime = 0f;
            isPress = true;
        }

        private void OnMouseUp()
        {
            isPress = false;
        }

        private void OnMouseOver()
        {
            if(!isPress)
            {
                return;
            }
            elapseTime += Time.unscaledDeltaTime;
            if(elapseTime >= 3f)
            {
                // Resetting the timer means that holding on toggles the analyzer again every
                // further three seconds.
                elapseTime = 0f;
                CanvasScaler[] canvasScalers = Resources.FindObjectsOfTypeAll<CanvasScaler>();
                if(canvasScalers.Length == 0)
                {
                    Log.Error("Can not found out CanvasScaler component.");
                    return;
                }
                CanvasScaler canvasScaler = canvasScalers[0];
                GameObject canvasGo = canvasScaler.gameObject;
                PerformanceAnalyzer performanceAnalyzer = canvasGo.GetComponent<PerformanceAnalyzer>();
                if(performanceAnalyzer == null)
                {
                    performanceAnalyzer = canvasGo.AddComponent<PerformanceAnalyzer>();
                }
                else
                {
                    UObjectHelper.Destroy(performanceAnalyzer);
                }
            }
            
        }
    }
}
