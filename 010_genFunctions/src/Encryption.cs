using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace genFunctions
{
    public class encryption
    {
        public string GenKey_SaveInContainer(int dwKeySize, string ContainerName)
        {
            // Create a new instance of CspParameters.  Pass
            // 13 to specify a DSA container or 1 to specify
            // an RSA container.  The default is 1.
            CspParameters cspParams = new CspParameters();
            
            // Specify the container name using the passed variable.
            cspParams.KeyContainerName = ContainerName;
            
            //Create a new instance of RSACryptoServiceProvider to generate
            //a new key pair.  Pass the CspParameters class to persist the 
            //key in the container.
            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(dwKeySize, cspParams);
            // The returned XML includes the private key parameters.
            return rsaKey.ToXmlString(true);

        }
        public string GetKeyFromContainer(string ContainerName)
        {
            //Create a new instance of CspParameters pass
            // 13 to specify a DSA container or 1 to specify
            // an RSA container.  The default is 1.
            CspParameters cspParams = new CspParameters();
            // Specify the container name using the passed variable.
            cspParams.KeyContainerName = ContainerName;
            // Create a new instance of RSACryptoServiceProvider passing
            // the CspParameters class use the CspParameters object to 
            // open the key container.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);

            // Return the key pair as an XML string.
            return rsa.ToXmlString(true);
        }
        public string GetPublicKeyFromContainer(string ContainerName)
        {
            //Create a new instance of CspParameters pass
            // 13 to specify a DSA container or 1 to specify
            // an RSA container.  The default is 1.
            CspParameters cspParams = new CspParameters();
            
            // Specify the container name using the passed variable.
            cspParams.KeyContainerName = ContainerName;
            
            // Create a new instance of RSACryptoServiceProvider passing
            // the CspParameters class use the CspParameters object to 
            // open the key container.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);

            // Return the public key as an XML string.
            return rsa.ToXmlString(false);
        }

        /// <summary>
        /// The parsed key is not written to the container, because the CspParameters are never
        /// passed to a provider.
        /// </summary>
        public void storeTextKeyInContainer(string ContainerName, int dwKeySize, string xmlString)
        {
            RSACryptoServiceProvider myStore = new RSACryptoServiceProvider(dwKeySize);
        
            myStore.FromXmlString(xmlString);

            CspParameters myCp = new CspParameters();
            myCp.KeyContainerName = ContainerName;

        }
        public void DeleteKeyFromContainer(string ContainerName)
        {
            // Create a new instance of CspParameters.  Pass
            // 13 to specify a DSA container or 1 to specify
            // an RSA container.  The default is 1.
            CspParameters cspParams = new CspParameters();

            // Specify the container name using the passed variable.
            cspParams.KeyContainerName = ContainerName;

            //Create a new instance of RSACryptoServiceProvider to open
            //the key container.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);

            
            //Delete the key entry in the container.
            rsa.PersistKeyInCsp = false;

            //Call Clear to release resources and delete the key from the container.
            rsa.Clear();



        }

        public string EncryptString(string inputString, int dwKeySize, string xmlString)
        {
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
            rsaCryptoServiceProvider.FromXmlString(xmlString);
            // The block limit is key bytes minus 42 for OAEP with SHA1 padding; e.g. 1024 bits
            // gives 128 - 42 = 86 bytes of plain text per block.
            int keySize = dwKeySize / 8;
            // UTF32 uses four bytes per character, so each 86-byte block holds at most 21
            // characters and a partial one.
            byte[] bytes = Encoding.UTF32.GetBytes(inputString);
            // The hash function in use by the .NET RSACryptoServiceProvider here is SHA1
            int maxLength = keySize - 42;
            int dataLength = bytes.Length;
            // The loop runs iterations + 1 times; when the length is an exact multiple, the last
            // block is empty and is still encrypted.
            int iterations = dataLength / maxLength;
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i <= iterations; i++)
            {
                byte[] tempBytes = new byte[(dataLength - maxLength * i > maxLength) ? maxLength : dataLength - maxLength * i];
                Buffer.BlockCopy(bytes, maxLength * i, tempBytes, 0, tempBytes.Length);
                byte[] encryptedBytes = rsaCryptoServiceProvider.Encrypt(tempBytes, true);
                // Be aware the RSACryptoServiceProvider reverses the order of encrypted bytes after encryption and before decryption.
                // If you do not require compatibility with Microsoft Cryptographic API (CAPI) and/or other vendors.
                // Comment out the next line and the corresponding one in the DecryptString function.
                Array.Reverse(encryptedBytes);
                // Why convert to base 64?
                // Because it is the largest power-of-two base printable using only ASCII characters
                stringBuilder.Append(Convert.ToBase64String(encryptedBytes));
            }
            return stringBuilder.ToString();
        }
        public string DecryptString(string inputString, int dwKeySize, string xmlString)
        {
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(dwKeySize);
            rsaCryptoServiceProvider.FromXmlString(xmlString);
            // Each block becomes keySize/8 cipher bytes, whose base64 length is rounded up to a
            // multiple of four, e.g. 128 bytes gives 172 characters.
            int base64BlockSize = ((dwKeySize / 8) % 3 != 0) ? (((dwKeySize / 8) / 3) * 4) + 4 : ((dwKeySize / 8) / 3) * 4;
            // Trailing characters shorter than one block are ignored.
            int iterations = inputString.Length / base64BlockSize;
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < iterations; i++)
            {
                byte[] encryptedBytes = Convert.FromBase64String(inputString.Substring(base64BlockSize * i, base64BlockSize));
                // Be aware the RSACryptoServiceProvider reverses the order of encrypted bytes before encryption and after decryption.
                // If you do not require compatibility with Microsoft Cryptographic API (CAPI) and/or other vendors.
                // Comment out the next line and the corresponding one in the EncryptString function.
                Array.Reverse(encryptedBytes);
                arrayList.AddRange(rsaCryptoServiceProvider.Decrypt(encryptedBytes, true));
            }
            // The decrypted blocks are joined before decoding, so characters split across blocks
            // are rebuilt.
            return Encoding.UTF32.GetString(arrayList.ToArray(Type.GetType("System.Byte")) as byte[]);
        }
        public string GetMd5Hash(string input)
        {
            // Create a new instance of the MD5 object.
            MD5 md5Hasher = MD5.Create();
            // Convert the input string to a byte array and
            // compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();
            // Loop through each byte of the hashed data and
            // format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // The hash is 16 bytes, giving 32 lowercase hex characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();

        }
    }
}
