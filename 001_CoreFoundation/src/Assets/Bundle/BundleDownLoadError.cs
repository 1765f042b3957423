namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// Bundle down load error.
	/// </summary>
	public enum BundleDownLoadError
	{
		/// <summary>
		/// The implicit values run from 0 in declaration order; def is 0 and is the default.
		/// </summary>
		def,
		isNotLoading,
		download,
		saveBundle,
		loadError,
		headError,
		succeed,
		none,
		downmain,
		decryption,
		save,
		abort,
		OutOfTime,
		// The names the download manager screen tests for a failed write, a failed download and
		// success.
		WriteFailed = saveBundle,
		DownLoadFailed = download,
		OK = succeed
	}
}
