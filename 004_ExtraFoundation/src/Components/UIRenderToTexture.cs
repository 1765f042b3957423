/*
 * Renders a model through a camera into a RenderTexture made in Awake and, if a RawImage is set,
 * shows that texture on it. SetGraphicTarget places the orthographic camera, rotates the model
 * root, and parents the new target under that root. It hides, but keeps, any earlier target.
 * ShutDown unhooks the texture from the image and the camera, then destroys it, and can also
 * destroy the current target. Awake must run first, because the camera, the image and ShutDown all
 * rely on the texture it creates.
 */
using UnityEngine;
using UnityEngine.UI;
using CoreFoundation.Helpers;

namespace ExtraFoundation
{
	namespace Components
	{
		public sealed class UIRenderToTexture : MonoBehaviour
		{
			[SerializeField] RawImage   m_RawImage = null;
			[SerializeField] Camera     m_Camera = null;
			[SerializeField] Transform  m_ModeRoot = null;
			[SerializeField] float      m_CameraZ = -2;
			[SerializeField] int        m_RTWidth = 512;
			[SerializeField] int        m_RTHeight = 512;

			GameObject m_GraphicTarget = null;
			RenderTexture m_RenderTexture = null;

			public RenderTexture RTexture
			{
				get { return m_RenderTexture; }
			}

			public void SetGraphicTarget(GameObject target, Vector2 cameraPos, float cameraSize, Vector3 modelEuler)
			{
				// The earlier target is only deactivated. It stays under the root, hidden, and is
				// not destroyed here.
				if(m_GraphicTarget != null)
				{
					m_GraphicTarget.SetActive(false);
				}

				Transform camTransform = m_Camera.gameObject.transform;
				// Only x and y come from the caller. Depth stays at m_CameraZ.
				camTransform.localPosition = new Vector3(cameraPos.x, cameraPos.y, m_CameraZ);

				m_Camera.orthographicSize = cameraSize;

				m_ModeRoot.localRotation = Quaternion.Euler(modelEuler);

				// The target is attached first, then normalized and given the root's layer.
				UObjectHelper.AttachChild(m_ModeRoot, target.transform);
				UObjectHelper.Normalize(target);
				UObjectHelper.SyncLayer(m_ModeRoot, target.transform);
				m_GraphicTarget = target;
			}

			public void ShutDown(bool destoryTarget)
			{
				if(destoryTarget)
				{
					if(m_GraphicTarget != null)
					{
						m_GraphicTarget.SetActive(false);
						UObjectHelper.DestroyImmediate(m_GraphicTarget);
					}
				}

				if(m_RawImage != null)
				{
					m_RawImage.texture = null;
				}

				// The camera is cleared before the texture is destroyed, so it is never left
				// pointing at a destroyed texture.
				m_Camera.targetTexture = null;
				UObjectHelper.DestroyImmediate(m_RenderTexture);
			}

			void Awake()
			{
				// Uses a 16-bit depth buffer at the serialized size, 512 by 512 by default.
				m_RenderTexture = new RenderTexture (m_RTWidth, m_RTHeight, 16);
				m_Camera.targetTexture = m_RenderTexture;
				if(m_RawImage != null)
				{
					m_RawImage.texture = m_RenderTexture;
				}
			}
		}
	}
}
