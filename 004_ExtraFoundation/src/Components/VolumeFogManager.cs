/*
 * Tracks open volume fogs in a lazily created singleton and keeps a depth texture on for one
 * camera while any fog is open. The first Open picks the camera and adds Depth to its depth
 * texture mode, remembering the old mode. The Close that empties the set restores that mode and
 * forgets the camera.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ExtraFoundation.Components
{
    public class VolumeFogManager
    {
        private static VolumeFogManager instance;

        public static VolumeFogManager Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new VolumeFogManager();
                }

                return instance;
            }
        }

        HashSet<VolumeFog> set = new HashSet<VolumeFog>();
        private DepthTextureMode mode = DepthTextureMode.Depth;
        private DepthTextureMode oldMode;
        private bool enable = true;
        private Camera curCamera;

        public void Open(VolumeFog fog)
        {
            // Only the first fog changes the camera.
            if(set.Count == 0 && enable)
            {
                SetCameraMode(mode);
            }

            // A fog opened twice is stored once, so one Close removes it.
            if(!set.Contains(fog))
            {
                set.Add(fog);
            }
        }

        public void Close(VolumeFog fog)
        {
            if(set.Contains(fog))
            {
                set.Remove(fog);
            }

            if(set.Count == 0)
            {
                ResetCameraMode();
            }
        }

        private void SetCameraMode(DepthTextureMode mode)
        {
            var cameras = Camera.allCameras;
            if(cameras == null || cameras.Length < 1)
                return;

            for (int i = 0; i < cameras.Length; i++)
            {
                // Camera.main wins wherever it appears, since the loop stops on it; otherwise the
                // camera with the highest depth is used.
                if(cameras[i] == Camera.main)
                {
                    curCamera = cameras[i];
                    break;
                }
                else if(curCamera == null || cameras[i].depth > curCamera.depth)
                {
                    curCamera = cameras[i];
                }
            }

            oldMode = curCamera.depthTextureMode;
            // OR keeps the existing flags; for example, DepthNormals becomes DepthNormals plus
            // Depth, and ResetCameraMode puts back DepthNormals.
            curCamera.depthTextureMode = oldMode | mode;
        }

        private void ResetCameraMode()
        {
            if(curCamera)
            {
                curCamera.depthTextureMode = oldMode;
                curCamera = null;
            }
        }
    }
}
