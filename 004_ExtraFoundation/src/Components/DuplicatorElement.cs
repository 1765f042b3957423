using UnityEngine;
using System;
using System.Collections.Generic;
using CoreFoundation.Helpers;

namespace ExtraFoundation.Components
{
	/// <summary>
	/// Will clone the a GameObject a set number of times on start.
	/// </summary>
	[AddComponentMenu("MelvaLio/Extra/DuplicatorElement")]
	[ExecuteInEditMode]
	public sealed class DuplicatorElement : MonoBehaviour
	{
		[SerializeField]
		private bool awakeExecute = true;
		/// <summary>
		/// The object which will be cloned.
		/// </summary>
		[SerializeField]
		private GameObject templateObject = null;
		/// <summary>
		/// A naming format for the cloned object.
		/// </summary>
		[SerializeField]
		private string templateName = string.Empty;
		[SerializeField]
		private bool useTemplate = true;
		[SerializeField]
		private int cloneCount = 1;
		/// <summary>
		/// The parent transform the cloned objects will be place under.
		/// </summary>
		[SerializeField]
		private Transform parentTrans;
		[SerializeField]
		private bool hideInitial = false;

		/// <summary>
		/// A list of all the cloned objects.
		/// </summary>
		[SerializeField]
		private List<GameObject> cloneObjects = new List<GameObject>();

		/// <summary>
		/// Gets all cloned objects.
		/// </summary>
		public GameObject[] GetCloneObjects()
		{
			Perform();

			if (cloneObjects.Count == 0 && !UseTemplate)
			{
				return null;
			}
			else if (UseTemplate)
			{
				// Slot 0 holds the template and the clones follow from slot 1, so the array is one
				// longer than the list.
				GameObject[] cloneObjects = new GameObject[this.cloneObjects.Count + 1];
				cloneObjects[0] = templateObject;
				this.cloneObjects.CopyTo(cloneObjects, 1);
				return cloneObjects;
			}
			else
			{
				return this.cloneObjects.ToArray();
			}
		}

		/// <summary>
		/// Gets the first cloned object.
		/// </summary>
		/// <returns>The clone object.</returns>
		public GameObject GetCloneObject()
		{
			Perform();

			if ( cloneObjects.Count == 0 && !UseTemplate )
			{
				return null;
			}
			else if ( UseTemplate && cloneObjects.Count == 0 )
			{
				return templateObject;
			}
			else
			{
				return cloneObjects[0];
			}
		}

		public GameObject GetTemplateObject()
		{
			return templateObject;
		}

		/// <summary>
		/// Gets the naming template.
		/// </summary>
		public string TemplateName {
			get {
				return templateName;
			}
		}

		/// <summary>
		/// Clone the object.
		/// </summary>
		void Perform ()
		{
			if ( templateObject == null ) { return; }


			// When the template counts as one copy, one fewer clone is made; a cloneCount of 1
			// then makes no clones and only the template is shown.
			int cloneCount = this.cloneCount;
			if ( UseTemplate )
			{
				templateObject.SetActive( !hideInitial );
				cloneCount = Mathf.Max( cloneCount - 1, 0 );
			}


			if (parentTrans == null)
			{
				parentTrans = gameObject.transform; //This is here to allow arrangement within the prefab
			}

			//Create a new instance of the object
			for (int i = 0; i < cloneCount; i++ )
			{
				// Is this clone already been prepared or generated
				if ( i < cloneObjects.Count && cloneObjects[i] != null ) { continue; }

				GameObject cloneObject = UObjectHelper.Clone(templateObject, parentTrans) as GameObject;
				cloneObject.transform.localScale = Vector3.one;
				cloneObject.transform.localRotation = Quaternion.identity;
				cloneObject.transform.localPosition = Vector3.zero;
				RectTransform cloneRect = cloneObject.transform as RectTransform;
				if ( cloneRect != null )
				{
					cloneRect.anchoredPosition = Vector2.zero;
				}
				if ( string.IsNullOrEmpty( templateName ) )
				{
					// Clone names are numbered from 0, counting only clones and not the template.
					cloneObject.name = string.Format("Element_{0}", i);
				}
				else
				{
					// templateName is used as a composite format string with the index as {0}; a
					// malformed format makes string.Format throw.
					cloneObject.name = string.Format(templateName, i);
				}
				// DontSave keeps clones out of the saved scene, so they are rebuilt by Perform
				// rather than loaded.
				cloneObject.hideFlags = HideFlags.DontSave;
				cloneObject.SetActive( !hideInitial );
				if ( i < cloneObjects.Count )
				{
					cloneObjects[i] = cloneObject;
				}
				else
				{
					cloneObjects.Add( cloneObject );
				}
			}


			// Destroy any cloned objects remaining
			for (int i = cloneCount; i < cloneObjects.Count; i++ )
			{
				UObjectHelper.DestroyImmediate(cloneObjects[i]);
				// Removing shifts the next item into slot i, so i is stepped back to check that
				// slot again.
				cloneObjects.RemoveAt(i);
				i--;
			}


			lastObj = templateObject;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ExtraFoundation.Components.DuplicatorElement"/> use template.
		/// </summary>
		/// <value><c>true</c> if use a template; otherwise, <c>false</c>.</value>
		private bool UseTemplate
		{
			get
			{
				// A prefab asset has no scene name, so an asset template is never counted as a
				// copy and is never activated or returned here.
				if ( !useTemplate || templateObject == null || string.IsNullOrEmpty( templateObject.scene.name ) )
				{
					return false;
				}

				return true;
			}
		}

		void Awake ()
		{
			if ( awakeExecute ) { Perform(); }
		}

		GameObject lastObj;
		void Update ()
		{
			// In the editor the clones are rebuilt whenever the template differs from the one last
			// used; OnValidate clears lastObj to force this after an inspector edit.
			if ( !Application.isPlaying && lastObj != templateObject )
			{
				for (int i = 0; i < cloneObjects.Count; i++ )
				{
					UObjectHelper.DestroyImmediate(cloneObjects[i]);
				}
				Perform();
			}

			if ( Application.isPlaying )
			{
				// In play mode this check is not needed, so the component turns itself off after
				// the first frame.
				enabled = false;
			}
		}

		void OnValidate ()
		{
			lastObj = null;
		}
	}
}
