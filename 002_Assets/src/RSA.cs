/*
 * Key pairs come from .NET's RSA and are carried as DEObjectData byte fields named after the
 * RSAParameters members. EncryptToTransferrableData serialises data, OAEP-SHA1-encrypts it in
 * chunks with the remote public key, and joins the ciphertexts under "rsa".
 * DecryptFromTransferrableData splits that back into key-sized blocks with the private key and
 * rebuilds the DEObjectData.
 */
using System.IO;
using System.Security.Cryptography;

// RSA key pairs kept as DEObjectData, and DEObjectData encrypted block by block into a "transferrable" node.
public static class RSA
{
	public static void GenerateKeyPair (int bits, out DEObjectData publicKeyData, out RSAParameters privateKey)
	{
		using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create (bits)) {
			// Exported with true so the private fields are included; the public fields come with
			// them, which lets CreatePublicKeyData be built from privateKey.
			privateKey = rsa.ExportParameters (true);
		}
		publicKeyData = CreatePublicKeyData (privateKey);
	}

	public static DEObjectData CreatePublicKeyData (RSAParameters key)
	{
		DEObjectData data = new DEObjectData ();
		data.SetBytes ("Modulus", key.Modulus);
		data.SetBytes ("Exponent", key.Exponent);
		return data;
	}

	public static DEObjectData CreatePrivateKeyData (RSAParameters key)
	{
		// The private form is a superset of the public one, so it also contains Modulus and
		// Exponent.
		DEObjectData data = CreatePublicKeyData (key);
		data.SetBytes ("D", key.D);
		data.SetBytes ("P", key.P);
		data.SetBytes ("Q", key.Q);
		data.SetBytes ("DP", key.DP);
		data.SetBytes ("DQ", key.DQ);
		data.SetBytes ("InverseQ", key.InverseQ);
		return data;
	}

	public static RSAParameters Restore (DEObjectData data)
	{
		// Reads all eight fields that CreatePrivateKeyData writes.
		RSAParameters key = new RSAParameters ();
		key.Modulus = data.GetBytes ("Modulus");
		key.Exponent = data.GetBytes ("Exponent");
		key.D = data.GetBytes ("D");
		key.P = data.GetBytes ("P");
		key.Q = data.GetBytes ("Q");
		key.DP = data.GetBytes ("DP");
		key.DQ = data.GetBytes ("DQ");
		key.InverseQ = data.GetBytes ("InverseQ");
		return key;
	}

	public static DEObjectData EncryptToTransferrableData (DEObjectData data, DEObjectData remotePublicKeyData)
	{
		byte[] plain = data.ToBytes ();
		MemoryStream cipher = new MemoryStream ();
		using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create ()) {
			rsa.ImportParameters (Restore (remotePublicKeyData));
			// OAEP with SHA-1 leaves room for 42 bytes less than the key size in each block.
			int blockSize = rsa.KeySize / 8 - 42;
			// For a 2048-bit key, blockSize is 256 - 42 = 214, so 500 plain bytes go in chunks of
			// 214, 214 and 72.
			for (int pos = 0; pos < plain.Length; pos += blockSize) {
				byte[] block = new byte[System.Math.Min (blockSize, plain.Length - pos)];
				System.Buffer.BlockCopy (plain, pos, block, 0, block.Length);
				// Every ciphertext block is exactly the key size, so the 500-byte example above
				// gives 3 × 256 = 768 bytes.
				byte[] encrypted = rsa.Encrypt (block, RSAEncryptionPadding.OaepSHA1);
				cipher.Write (encrypted, 0, encrypted.Length);
			}
		}
		DEObjectData ret = new DEObjectData ();
		ret.SetBytes ("rsa", cipher.ToArray ());
		return ret;
	}

	public static DEObjectData DecryptFromTransferrableData (DEObjectData data, RSAParameters privateKey)
	{
		byte[] cipher = data.GetBytes ("rsa");
		MemoryStream plain = new MemoryStream ();
		using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create ()) {
			rsa.ImportParameters (privateKey);
			// Decryption relies on each encrypted block being exactly KeySize / 8 bytes, for
			// example 256 for a 2048-bit key.
			int blockSize = rsa.KeySize / 8;
			for (int pos = 0; pos < cipher.Length; pos += blockSize) {
				byte[] block = new byte[blockSize];
				System.Buffer.BlockCopy (cipher, pos, block, 0, blockSize);
				byte[] decrypted = rsa.Decrypt (block, RSAEncryptionPadding.OaepSHA1);
				// The decrypted chunks are appended in order, rebuilding the serialised bytes that
				// were encrypted.
				plain.Write (decrypted, 0, decrypted.Length);
			}
		}
		return DEObjectData.FromBytes (plain.ToArray ());
	}
}
