/*
 * Runs the launcher's asset-bundle update as a coroutine and drives an on-screen progress viewer
 * from it. Prepare finds the viewer under the launcher UI. If the loader is not bundle-based, or
 * no update address exists, it just fills the bar. Otherwise it builds a BundleUpdater, routes
 * each of the updater's events to a method that forwards it to the viewer, and yields every step
 * of the updater before a final fill. The viewer field is set in Prepare and read by every
 * handler.
 */
using System;
using System.Collections;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using UnityEngine;

public class BundleUpdaterSetup : IAppSetup
{
	#region Methods

	public IEnumerator Prepare()
	{
		// A null result means the active loader is not bundle-based; that case is handled after
		// the viewer lookup so the bar still completes.
		var loader = AssetManager.Loader as BundleLoader;

		var go = GameObject.Find("Launcher/UIRoot/BundleUpdater");
		if (go == null)
			yield return CoroutineState.Break;

		this.updateViewer = go.GetComponent<BundleUpdateViewer>();
		if (this.updateViewer == null)
			yield return CoroutineState.Break;

		if (null == loader)
		{
			yield return AnimateComplete();

			yield return CoroutineState.Break;
		}

		var javaMisc = new AndroidJavaClass("com.melvalio.misc.MiscHelp");
		if (null != javaMisc)
		{
			javaMisc.CallStatic("RemoveView");           
		}

		var priorPath = PlayerPrefs.GetString("updatePath");
        if (string.IsNullOrEmpty(this.remoteUrl) && string.IsNullOrEmpty(priorPath))
		{
			yield return AnimateComplete();
            OnCompleted();
		}
		else
		{
			// A stored updatePath wins over the serialized default: stored A and remoteUrl B gives
			// A, and B is used only when nothing is stored.
			var updaterPath = string.IsNullOrEmpty(priorPath) ? this.remoteUrl : priorPath;
			PlayerPrefs.SetString("lastUpdatePath", updaterPath);
            PlayerPrefs.Save();
            Debug.LogError("PWTest资源更新地址:" + updaterPath + "  上次更新地址: " + priorPath + " 默认更新地址： " + this.remoteUrl + " 提审状态地址: " + this.auditUrl);
            // The loader, address, concurrency and audit address go to the static Initialize
            // before the instance is created, since the constructor takes no arguments.
            BundleUpdater.Initialize(loader, updaterPath, this.concurrency, this.auditUrl);
			var updater = new BundleUpdater();
			updater.Failed += OnFailed;
			updater.Detected += OnDetected;
			updater.Progressing += OnProgressing;
            updater.UpdateInfoProgressing += UpdateInfoProgressing;
            updater.BeginDownLoadEvent += BeginDownLoadEvent;
			updater.Completed += OnCompleted;
			this.updateViewer.bundleUpdater = updater;
			this.updateViewer.OnPreparing(loader.Version);
			// The updater's coroutine is stepped by hand so each yielded value reaches this
			// coroutine's driver.
			var iter = updater.Update();
				
			while (iter.MoveNext())
			{
				yield return iter.Current;
			}

			yield return AnimateComplete();
		}
	}

	/// <summary>
	/// Fills the bar from its current value by 0.03333 per frame; from zero that is 31 frames, the
	/// last overshooting to about 1.033, so the explicit 1.0 afterwards pins it.
	/// </summary>
	IEnumerator AnimateComplete()
	{
		var percentage = this.updateViewer.GetProcessValue();

		while (percentage <= 1.0f)
		{
            percentage += 0.03333f;
			this.updateViewer.OnProgressing(percentage);
			yield return 0;
		}

		this.updateViewer.OnProgressing(1.0F);
	}

	void OnFailed(BundleUpdateError error, string message)
	{
		this.updateViewer.OnFailed(error, message);
	}

	void OnProgressing(int step, float percentage)
	{
		this.updateViewer.OnProgressing(percentage);
	}

    void UpdateInfoProgressing(float allSize, float downedSize)
    {
        this.updateViewer.UpdateInfoProgressing(allSize, downedSize);
    }

    void BeginDownLoadEvent()
    {
        this.updateViewer.BeginDownLoadEvent();
    }
	void OnDetected(int totalSize)
	{
		this.updateViewer.OnDetected(totalSize);
	}

	/// <summary>
	/// Also called directly when no update address exists.
	/// </summary>
	void OnCompleted()
	{
		this.updateViewer.OnProgressing(1.0F);
		this.updateViewer.OnCompleted();
	}

	IEnumerator IAppSetup.Initialize()
	{
		yield return CoroutineState.Break;
	}

	void IAppSetup.OnInitialized()
	{
	}

	void IAppSetup.OnShutdown()
	{
	}

    public void init()
    {
        
    }

	#endregion Methods

	#region Fields
	BundleUpdateViewer updateViewer;
	/// <summary>
	/// Default update address, used only when PlayerPrefs holds no updatePath.
	/// </summary>
	[SerializeField]
	string remoteUrl = string.Empty;
	[SerializeField]
	string auditUrl = string.Empty;
	/// <summary>
	/// Passed to BundleUpdater.Initialize as its concurrency; the inspector limits it to 1 through
	/// 20.
	/// </summary>
	[SerializeField][Range(1, 20)]
	int concurrency = 5;
	#endregion Fields
}
