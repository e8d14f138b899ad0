using System;
using System.Text;

namespace Tribes
{
    /// <summary>
    /// The line format of HallOfFame.txt: each character is mixed with a running key, and the
    /// bytes are written as Base64 so that a line stays one line in any text encoding.
    /// DeCodeString turns a line back into what EnCodeString was given.
    /// </summary>
    public class StringEncryption
    {
        private const string Key = "Tribes";

        public string EnCodeString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)(Key[i % Key.Length] + i);
            return Convert.ToBase64String(bytes);
        }

        public string DeCodeString(string text)
        {
            byte[] bytes = Convert.FromBase64String(text);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)(Key[i % Key.Length] + i);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
