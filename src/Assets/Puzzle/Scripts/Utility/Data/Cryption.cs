/*
 * Packs arbitrary bytes into a self-contained encrypted packet and unpacks it again. Encrypt makes
 * a fresh random key and IV on each call and runs the data through EncryptBytes. It then writes
 * the key, IV and ciphertext, each with an Int32 length prefix. Decrypt reads that layout back in
 * the same order and hands the ciphertext to DecryptBytes. Both helpers return null or empty input
 * unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility.Data
{
    public class Cryption {
        public Cryption() { }
        
        public static byte[] Encrypt(byte[] data) {
            byte[] key, iv, encrypted, finalData;
            
            // RijndaelManaged defaults to a 256-bit key, a 128-bit block, CBC mode and PKCS7
            // padding. So a 10-byte input gives 16 bytes of ciphertext and a 76-byte packet:
            // 4+32+4+16+4+16.
            using (var myRijndael = new RijndaelManaged()) {
                myRijndael.GenerateKey();
                myRijndael.GenerateIV();

                key = myRijndael.Key;
                iv = myRijndael.IV;

                // Empty data comes back empty, which yields a packet with a zero cipher length.
                // Null data comes back null, and reading its Length below throws.
                encrypted = EncryptBytes(myRijndael, data);
            }
            using (var memoryStream = new MemoryStream()) {
                using (var binaryWriter = new BinaryWriter(memoryStream)) {
                    binaryWriter.Write(key.Length);
                    binaryWriter.Write(key);
                    binaryWriter.Write(iv.Length);
                    binaryWriter.Write(iv);
                    binaryWriter.Write(encrypted.Length);
                    binaryWriter.Write(encrypted);
                    // Close flushes the writer, and MemoryStream.ToArray still works after its
                    // stream is closed.
                    binaryWriter.Close();

                    finalData = memoryStream.ToArray();
                }
            }
            
            return finalData;
        }

        /// <summary>
        /// Expects the layout produced by Encrypt. A packet cut short throws: reading a length
        /// past the end does, and so does a ciphertext block shorter than its stored length.
        /// </summary>
        public static byte[] Decrypt(byte[] packedData) {
            byte[] data;
            using (var reader = new BinaryReader(new MemoryStream(packedData))) {
                int keyLen = reader.ReadInt32();
                byte[] key = reader.ReadBytes(keyLen);
                int ivLen = reader.ReadInt32();
                byte[] iv = reader.ReadBytes(ivLen);
                int cipherLen = reader.ReadInt32();
                byte[] cipher = reader.ReadBytes(cipherLen);
                // ReadBytes returns a shorter array instead of throwing at the end of the stream,
                // so this check is what rejects a truncated ciphertext.
                if (cipher.Length < cipherLen) {
                    throw new EndOfStreamException();
                }

                using (var myRijndael = new RijndaelManaged()) {
                    myRijndael.Key = key;
                    myRijndael.IV = iv;

                    data = DecryptBytes(myRijndael, cipher);
                }
            }

            return data;
        }

        static byte[] EncryptBytes(SymmetricAlgorithm alg, byte[] bytes) {
            if (bytes == null || bytes.Length <= 0) {
                return bytes;
            }
            if (alg == null) {
                throw new ArgumentNullException("alg");
            }
            using (var stream = new MemoryStream()) {
                using (var encryptor = alg.CreateEncryptor()) {
                    using (var cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write)) {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // FlushFinalBlock writes the padded last block; without it, that block
                        // would be missing from the array read on the next line.
                        cryptoStream.FlushFinalBlock();

                        return stream.ToArray();
                    }
                }
            }
        }
        
        static byte[] DecryptBytes(SymmetricAlgorithm alg, byte[] bytes) {
            if (bytes == null || bytes.Length <= 0) {
                return bytes;
            }
            if (alg == null) {
                throw new ArgumentNullException("alg");
            }
            using (var stream = new MemoryStream()) {
                using (var decryptor = alg.CreateDecryptor()) {
                    using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Write)) {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // Decryption checks and strips the padding here, so a damaged ciphertext
                        // or a wrong key can throw CryptographicException.
                        cryptoStream.FlushFinalBlock();

                        return stream.ToArray();
                    }
                }
            }
        }
    }
}
