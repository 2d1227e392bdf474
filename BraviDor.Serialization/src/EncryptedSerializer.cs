/*
 * Serializes an object with BinaryFormatter, encrypts it with AES under a fixed key and a fresh
 * IV, and signs the IV with an RSA private key. The result is laid out as signature, IV, then
 * ciphertext and Base64-encoded. It can be returned as a string or written to a file. This layout
 * is what the decrypting deserializer splits and checks, so the RSA key size and AES block size
 * must match its length settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace BraviDor.Serialization
{
    public class EncryptedSerializer
    {
        private string _privateKey;
        private string _aesKey;

        private EncryptedSerializer()
        {
        }

        private EncryptedSerializer(string privateKey, string aesKey)
        : this()
        {
            _privateKey = privateKey;
            _aesKey = aesKey;
        }

        /// <summary>
        /// Null or empty keys are rejected up front. The private key is RSA XML and the AES key is
        /// Base64, but both are parsed only on each encryption.
        /// </summary>
        public static EncryptedSerializer CreateWithKeys(string privateKey, string aesKey)
        {
            if (string.IsNullOrEmpty(privateKey))
            {
                throw new ArgumentNullException(nameof(privateKey), "Private key is null, please set it to a meaningful non-empty value.");
            }

            if (string.IsNullOrEmpty(aesKey))
            {
                throw new ArgumentNullException(nameof(aesKey), "Aes key is null, please set it to a meaningful non-empty value.");
            }

            return new EncryptedSerializer(privateKey, aesKey);
        }

        /// <summary>
        /// Encpryts and serializes the provided object.
        /// </summary>
        /// <param name="obj">Object to be encrypted and serialized</param>
        /// <param name="path">Path to the file where encrypted output will be written to</param>
        public void SerializeAndEcrypt(object obj, string path)
        {
            var serializedObject = this.SerializeAndEcrypt(obj);
            // Overwrites any existing file with the Base64 text.
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.Write(serializedObject);
            }
        }

        /// <summary>
        /// Encrypts the provided object.
        /// </summary>
        /// <param name="obj">Object that will be encrypted.</param>
        public string SerializeAndEcrypt(object obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                // The object's type must be marked serializable or BinaryFormatter throws here.
                formatter.Serialize(memoryStream, obj);
                memoryStream.Seek(0, SeekOrigin.Begin);
                Byte[] bytes = new Byte[memoryStream.Length];
                memoryStream.Read(bytes, 0, (int)memoryStream.Length);
                return Convert.ToBase64String(this.EncryptBytes(bytes, _privateKey));
            }
        }

        /// <summary>
        /// Output is signature bytes (the RSA modulus size, e.g. 256) followed by the 16-byte IV
        /// and the ciphertext.
        /// </summary>
        private byte[] EncryptBytes(byte[] bytesToEncrypt, string privateKey)
        {
            try
            {
                using var csp = new RSACryptoServiceProvider();
                csp.FromXmlString(privateKey);

                using AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider
                {
                    Key = Convert.FromBase64String(_aesKey)
                };

                // A new random IV per call means encrypting the same object twice gives different
                // output.
                aesProvider.GenerateIV();
                // Only the IV is signed, using SHA-1, which the reader's VerifySignedHash must
                // match.
                byte[] signature = csp.SignData(aesProvider.IV, new SHA1CryptoServiceProvider());

                byte[] encryptedBytes;

                using (MemoryStream encryptStream = new MemoryStream())
                {
                    // Disposing the CryptoStream writes the final padded block, so ToArray must
                    // come after this block closes.
                    using (ICryptoTransform encryptor = aesProvider.CreateEncryptor(aesProvider.Key, aesProvider.IV))
                    using (CryptoStream cryptStream = new CryptoStream(encryptStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptStream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
                    }

                    encryptedBytes = encryptStream.ToArray();
                }

                return signature.Concat(aesProvider.IV).Concat(encryptedBytes).ToArray();
            }
            catch (CryptographicException)
            {
                throw;
            }
        }
    }
}
