namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// Bundle encryptor interface.
	/// </summary>
	public interface IBundleEncryptor
	{
		/// <summary>
		/// Encrypt the specified bytes.
		/// </summary>
		/// <param name="bytes">Bytes.</param>
		byte[] Encrypt(byte[] bytes);
	}
}
