using System.Security.Cryptography;
using System.Text;

public static class PeggleUtil
{
	/// <summary>The MD5 of the input followed by the salt, as lower-case hex.</summary>
	public static string Md5Sum(string input, string salt)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input + salt));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
