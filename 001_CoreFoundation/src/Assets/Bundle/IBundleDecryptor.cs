namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// Bundle decryptor.
	/// </summary>
	public interface IBundleDecryptor
	{
        /// <summary>
        /// Decrypt the specified bytes.
        /// </summary>
		/// <param name="bytes">Bytes.</param>
		byte[] Decrypt(byte[] bytes);
	}
}
