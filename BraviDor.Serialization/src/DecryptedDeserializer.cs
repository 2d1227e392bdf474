/*
 * Reads a signed, AES-encrypted, BinaryFormatter-serialized object of type T back from a file, as
 * raw bytes or as Base64 text. Both public methods open the file and hand a stream to the private
 * stream overload, which splits it into signature, initialization vector and ciphertext. The RSA
 * public key checks the signature against the IV, then the AES key decrypts the ciphertext, which
 * is deserialized. Failures end in default(T) and one of the virtual hooks, which subclasses can
 * override. Set the two length properties before decrypting, since the split depends on them.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace BraviDor.Serialization
{
    public class DecryptedDeserializer<T>
    {
        /// <summary>
        /// Write-only; a negative value is ignored and the previous length stays. It must equal the
        /// RSA signature size in bytes, e.g. 256 for a 2048-bit key.
        /// </summary>
        public int SignatureLength
        {
            set
            {
                if (value >= 0)
                {
                    _signatureLength = value;
                }
            }
        }

        /// <summary>
        /// Write-only; negative values are ignored. The default of 16 matches the AES block size
        /// the writer's IV uses.
        /// </summary>
        public int InitializationVectorLength
        {
            set
            {
                if (value >= 0)
                {
                    _initializationVectorLength = value;
                }
            }
        }

        private readonly string _publicKey = string.Empty;
        private readonly string _aesKey = string.Empty;

        private int _signatureLength = 256;
        private int _initializationVectorLength = 16;

        private DecryptedDeserializer()
        {
        }

        /// <summary>
        /// Protected so subclasses overriding the hooks can pass keys directly, skipping the null
        /// checks in CreateWithKeys.
        /// </summary>
        protected DecryptedDeserializer(string publicKey, string aesKey)
            : this()
        {
            _publicKey = publicKey;
            _aesKey = aesKey;
        }

        /// <summary>
        /// Builds only the base class. An empty key is rejected with ArgumentNullException, just
        /// like a null one.
        /// </summary>
        public static DecryptedDeserializer<T> CreateWithKeys(string publicKey, string aesKey)
        {
            if (string.IsNullOrEmpty(publicKey))
            {
                throw new ArgumentNullException(nameof(publicKey), "Public key is null, please set it to a meaningful non-empty value.");
            }

            if (string.IsNullOrEmpty(aesKey))
            {
                throw new ArgumentNullException(nameof(aesKey), "Aes key is null, please set it to a meaningful non-empty value.");
            }

            return new DecryptedDeserializer<T>(publicKey, aesKey);
        }

        /// <summary>
        /// Decrypts and deserializes object.
        /// </summary>
        /// <param name="path">full path of the file</param>
        /// <returns>Object or null if error occured</returns>
        public T DecryptAndDeserialize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path), "Path cannot be empty.");
            }

            // Stays default(T) when a CryptographicException is caught below. Errors opening the
            // file are not caught and reach the caller.
            T value = default(T);

            try
            {
                // The whole file is the payload; a missing file throws FileNotFoundException.
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    value = DecryptAndDeserialize(fileStream);
                }
            }
            catch (CryptographicException)
            {
                this.OnCryptographicOperationError();
            }

            return value;
        }

        /// <summary>
        /// Decrypts and deserializes object from Base64 encoded file.
        /// </summary>
        /// <param name="path">full path of the file</param>
        /// <returns>Object or null if error occured</returns>
        public T DecryptAndDeserializeFromBase64File(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path), "Path cannot be empty.");
            }

            T value = default(T);

            try
            {
                // The file holds Base64 text, as the encrypted serializer writes it. It is decoded
                // into memory before splitting, and malformed Base64 raises a FormatException that
                // is not caught here.
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new StreamReader(fileStream))
                using (var memoryStream = new MemoryStream(Convert.FromBase64String(reader.ReadToEnd())))
                {
                    value = DecryptAndDeserialize(memoryStream);
                }
            }
            catch (CryptographicException)
            {
                this.OnCryptographicOperationError();
            }
            return value;
        }

        private T DecryptAndDeserialize(Stream stream)
        {
            T value = default(T);

            using (BinaryReader reader = new BinaryReader(stream))
            {
                var signature = reader.ReadBytes(_signatureLength);
                var vector = reader.ReadBytes(_initializationVectorLength);
                // The rest of the stream is ciphertext: a 300-byte payload with defaults gives 300
                // - 256 - 16 = 28 bytes. Anything shorter than 272 bytes yields an empty array
                // instead of a negative count.
                var bytesToDecrypt = reader.ReadBytes(Math.Max(0, (int)stream.Length - _signatureLength - _initializationVectorLength));

                // The signature covers the IV bytes, so a mismatched public key or a shifted
                // layout lands in the else branch and returns default(T).
                if (VerifySignedHash(vector, signature))
                {
                    var decryptedData = DecryptBytes(bytesToDecrypt, vector);
                    value = DeserializeObject(decryptedData);

                    return value;
                }
                else
                {
                    this.OnFailedVerificationOfSignedHash();
                }
            }

            return value;
        }

        /// <summary>
        /// Returns false both on a bad signature and when the key XML or verification throws a
        /// CryptographicException. The hash algorithm must be SHA-1, as on the signing side.
        /// </summary>
        private bool VerifySignedHash(byte[] signedData, byte[] signature)
        {
            try
            {
                using (RSACryptoServiceProvider csp = new RSACryptoServiceProvider())
                {
                    csp.FromXmlString(_publicKey);

                    using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
                    {
                        return csp.VerifyData(signedData, sha, signature);
                    }
                }
            }
            catch (CryptographicException)
            {
            }

            return false;
        }

        private byte[] DecryptBytes(byte[] bytesToDecrypt, byte[] vector)
        {
            // The AES key string is Base64 and must decode to a valid AES key length, or assigning
            // Key throws.
            AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider()
            {
                Key = Convert.FromBase64String(_aesKey),
                IV = vector
            };

            using (aesProvider)
            {
                // A padding or key error surfaces as a CryptographicException during the reads. It
                // is caught by the public methods, which then call OnCryptographicOperationError.
                ICryptoTransform transform = aesProvider.CreateDecryptor(aesProvider.Key, aesProvider.IV);
                using (MemoryStream decryptStream = new MemoryStream(bytesToDecrypt))
                using (CryptoStream cryptStream = new CryptoStream(decryptStream, transform, CryptoStreamMode.Read))
                {
                    int blockSize = 16;
                    int startIndex = 0;

                    // Plaintext is written back over the ciphertext array in chunks of up to 16
                    // bytes until a read returns 0. Padding makes the plaintext shorter, e.g. 32
                    // ciphertext bytes holding 20 plaintext bytes end with startIndex 20.
                    while (startIndex < bytesToDecrypt.Length)
                    {
                        int leftToRead = bytesToDecrypt.Length - startIndex;
                        int chunkSize = leftToRead < blockSize ? leftToRead : blockSize;

                        int resultChunk = cryptStream.Read(bytesToDecrypt, startIndex, chunkSize);

                        startIndex += resultChunk;

                        if (resultChunk == 0)
                        {
                            break;
                        }
                    }

                    // Trims the padding tail so only plaintext bytes reach the formatter.
                    Array.Resize(ref bytesToDecrypt, startIndex);
                    return bytesToDecrypt;
                }
            }
        }

        private T DeserializeObject(byte[] data)
        {
            try
            {
                using (var memoryStream = new MemoryStream(data))
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // Subclasses can set binder, surrogates or other formatter options here before
                    // deserialization. The cast to T throws InvalidCastException if the stored
                    // type differs.
                    this.CustomizeBinaryFormatter(binaryFormatter);
                    return (T)binaryFormatter.Deserialize(memoryStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Called once per deserialization on a fresh formatter; the default changes nothing.
        /// </summary>
        protected virtual void CustomizeBinaryFormatter(BinaryFormatter formatter)
        { 
        }

        /// <summary>
        /// Called when the signature check fails; the caller still receives default(T).
        /// </summary>
        protected virtual void OnFailedVerificationOfSignedHash()
        { 
        }

        /// <summary>
        /// Called when decryption or file-level crypto work throws a CryptographicException. The
        /// public method then returns default(T).
        /// </summary>
        protected virtual void OnCryptographicOperationError()
        {
        }
    }
}
