using System.Text;

// RC4 stream cipher keyed by a shared secret. Each message is ciphered from a fresh key schedule,
// so a resent request deciphers the same way, and carries the Jenkins hash of its plain bytes.
public class RC4
{
	const string secretChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

	byte[] key;

	public RC4 (string secret)
	{
		key = Encoding.UTF8.GetBytes (secret);
	}

	public static string CreateSecret (int length)
	{
		StringBuilder secret = new StringBuilder (length);
		for (int i = 0; i < length; i++) {
			secret.Append (secretChars [System.Security.Cryptography.RandomNumberGenerator.GetInt32 (secretChars.Length)]);
		}
		return secret.ToString ();
	}

	public DEObjectData EncodeWithChecksum (DEObjectData data)
	{
		byte[] plain = data.ToBytes ();
		DEObjectData ret = new DEObjectData ();
		ret.SetBytes ("data", Cipher (plain));
		ret.SetInt ("checksum", DEJenkinsHash.ComputeHash (plain));
		return ret;
	}

	public DEObjectData DecodeWithChecksum (DEObjectData data)
	{
		byte[] cipher = data.GetBytes ("data");
		if (cipher == null || !data.ContainsKey ("checksum")) {
			return null;
		}
		byte[] plain = Cipher (cipher);
		if (DEJenkinsHash.ComputeHash (plain) != data.GetInt ("checksum")) {
			return null;
		}
		return DEObjectData.FromBytes (plain);
	}

	byte[] Cipher (byte[] input)
	{
		byte[] s = new byte[256];
		for (int i = 0; i < 256; i++) {
			s [i] = (byte)i;
		}
		for (int i = 0, j = 0; i < 256; i++) {
			j = (j + s [i] + key [i % key.Length]) & 255;
			byte t = s [i];
			s [i] = s [j];
			s [j] = t;
		}

		byte[] output = new byte[input.Length];
		for (int n = 0, i = 0, j = 0; n < input.Length; n++) {
			i = (i + 1) & 255;
			j = (j + s [i]) & 255;
			byte t = s [i];
			s [i] = s [j];
			s [j] = t;
			output [n] = (byte)(input [n] ^ s [(s [i] + s [j]) & 255]);
		}
		return output;
	}
}
