/*
 * Encrypts a string with DES into uppercase hex and turns such hex back into the string. Each call
 * builds its own provider and streams, so the class keeps no state between calls. Both sides must
 * get the same key string. Both must also run under the same default code page, since the
 * plaintext is converted with Encoding.Default going in and coming out.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
namespace selraria
{
	/// <summary>
	/// DES 的摘要说明
	/// </summary>
	public class DES
	{
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string DesEncrypt(string pToEncrypt, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.Default.GetBytes(pToEncrypt);    //把字符串放到byte数组中
            // The ASCII bytes of the key string serve as both key and IV, so the key must be
            // exactly 8 ASCII characters; DES throws on any other length, and here that exception
            // leaves the method.
            des.Key = ASCIIEncoding.ASCII.GetBytes(sKey); //建立加密对象的密钥和偏移量
            des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);  //原文使用ASCIIEncoding.ASCII方法的GetBytes方法
            MemoryStream ms = new MemoryStream();     //创建其支持存储区为内存的流
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            //使用内存流实例化一个加密流对象
            cs.Write(inputByteArray, 0, inputByteArray.Length);        //向加密流中写入字节
            // Writes the padded last block, so the output length is a multiple of 8 bytes; a
            // 5-byte input becomes 8 bytes, which is 16 hex characters.
            cs.FlushFinalBlock();         //将加密流中的数据写入内存流
            StringBuilder ret = new StringBuilder();       //建立StringBuild对象，CreateDecrypt使用的是流对象，必须把字符转换后才能返回
            foreach (byte b in ms.ToArray())       //通过ToArray()方法将数据转行成字节数组并循环访问
            {
                ret.AppendFormat("{0:X2}", b);      //360完全能解密,原因没有做16进制转换
            }
            ret.ToString();
            return ret.ToString();

        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public string DesDecrypt(string pToDecrypt, string sKey)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Reads two hex digits per byte and drops an odd trailing character. Bad hex, a
                // wrong key or bad padding all end in the catch, which returns an empty string.
                byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
                for (int x = 0; x < pToDecrypt.Length / 2; x++)
                {
                    int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
                    inputByteArray[x] = (byte)i;
                }
                des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                StringBuilder ret = new StringBuilder();
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
            catch
            {
                return ("");
            }
        }
	}
}
