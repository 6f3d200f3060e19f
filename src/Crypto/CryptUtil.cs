using System;
using System.IO;
using System.Security.Cryptography;

namespace CLSCLientLibrary.Crypto
{
    /// <summary>
    /// AES helper using the instance's fixed key and IV for configuration values; the same key and
    /// IV must be used to encrypt and decrypt.
    /// </summary>
    public class CryptUtil
    {
        // Placeholder: supply the 256-bit key used to encrypt the configuration values.
        private byte[] Key = new byte[32];

        // Placeholder: supply the 128-bit IV used to encrypt the configuration values.
        private byte[] IV = new byte[16];
        
        public byte[] EncryptData(byte[] data)
        {
            return EncryptData(data, Key, IV);
        }

        public byte[] DecryptData(byte[] cipherText)
        {
            return DecryptData(cipherText, Key, IV);
        }

        /// <summary>
        /// Returns raw decrypted bytes; callers decode them as UTF-8.
        /// </summary>
        byte[] DecryptData(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");
            
            // Declare the buffer used to hold
            // the decrypted data.
            byte[] decryptedData = new byte[1];

            // Create an AES object
            // with the specified key and IV.
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.Key = Key;
                aes.IV = IV;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);

                // Create the streams used for decryption.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (MemoryStream ms = new MemoryStream(cipherText))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                        {
                            byte[] buffer = new byte[1024];
                            // Reads in 1024-byte chunks until the stream ends; padding is checked
                            // at the final read, and a mismatch throws CryptographicException.
                            int bytesRead = cs.Read(buffer, 0, buffer.Length);
                            while (bytesRead > 0)
                            {
                                memoryStream.Write(buffer, 0, bytesRead);
                                bytesRead = cs.Read(buffer, 0, buffer.Length);
                            }
                            // Copied while the streams are still open; the finished plaintext is
                            // in memoryStream once the read loop ends.
                            decryptedData = memoryStream.ToArray();
                        }
                    }
                }
            }

            return decryptedData;
        }

        private byte[] EncryptData(byte[] data, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (data == null || data.Length <= 0)
                throw new ArgumentNullException("data is null or empty");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");

            byte[] encrypted;
            
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.Key = Key;
                aes.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                // Create the streams used for encryption.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // With the default CBC and PKCS7 padding, the output is the input rounded up
                    // to a multiple of 16, e.g. 20 bytes become 32.
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Write the data received
                        // in the stream.
                        using (BinaryWriter binaryWriter = new BinaryWriter(cryptoStream))
                        {
                            binaryWriter.Write(data, 0, data.Length);
                        }

                        // Read after the writer is disposed, which flushes the final padded block;
                        // reading it before that would cut off the last block.
                        encrypted = memoryStream.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }
    }
}
