using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class HashHelper
    {
        /// <summary>
        /// Suggested buffer size in bytes. The methods use whatever buffer length is passed in.
        /// </summary>
        public const int _FILE_BUFFER_SIZE = 64000;
        /// <summary>
        /// Konvertiert die Hashbytes in ausgedruckte HEX-Werte (Edi Remittance Informations spezifisch)
        /// </summary>
        public static string Hash2String(byte[] hash)
        {
            StringBuilder builder = new StringBuilder(hash.Length);
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        #region Functions with already opened file stream for output

        /// <summary>
        /// Kopiert die Datei aus dem angegebenen Quellpfad sourcePath in den Datenstrom output und ermittelt
        /// dabei mit dem angegebenen Hashalgorithmus die Hashsumme.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="output"></param>
        /// <param name="hashAlgorithm"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static KeyValuePair<long, string> CopyHashed(string sourcePath, Stream output, HashAlgorithm hashAlgorithm, byte[] buffer)
        {
            using (var fileStream = File.OpenRead(sourcePath))
            {
                return CopyHashed(fileStream, fileStream.Length, output, hashAlgorithm, buffer);
            }
        }

        /// <summary>
        /// Kopiert den Inhalt einer Datei mit angegebener Länge length aus dem Datenstrom input und
        /// in den angegebenen Zielpfad targetPath. Ermittelt dabei mit dem angegebenen Hashalgorithmus die Hashsumme.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <param name="targetPath"></param>
        /// <param name="hashAlgorithm"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static KeyValuePair<long, string> CopyHashed(Stream input, long length, string targetPath, HashAlgorithm hashAlgorithm, byte[] buffer)
        {
            using (var fileStream = File.Create(targetPath))
            {
                return CopyHashed(input, length, fileStream, hashAlgorithm, buffer);
            }
        }
        #endregion

        /// <summary>
        /// Kopiert den Inhalt einer Datei mit angegebener Länge length aus dem Datenstrom input in den Stream output.
        /// Ermittelt dabei mit dem angegebenen Hashalgorithmus die Hashsumme.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <param name="output"></param>
        /// <param name="hashAlgorithm"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static KeyValuePair<long, string> CopyHashed(Stream input, long length, Stream output, HashAlgorithm hashAlgorithm, byte[] buffer)
        {
            // Resets the algorithm, so one instance can be reused across calls, though not
            // concurrently.
            hashAlgorithm.Initialize();
            long sourcePointer = 0;
            // Loops until length bytes have been read. An input that ends early throws.
            while (sourcePointer < length)
            {
                // For example, length 150000 with a 64000 buffer reads 64000, 64000 and then 22000
                // bytes.
                var toBeRead = (int)Math.Min(buffer.Length, length - sourcePointer);
                int read = input.Read(buffer, 0, toBeRead);
                if (read == 0)
                    throw new EndOfStreamException();
                // The hash is fed the same bytes that are written, so it matches the copied
                // content.
                hashAlgorithm.TransformBlock(buffer, 0, read, buffer, 0);
                output.Write(buffer, 0, read);
                sourcePointer += read;
            }
            // An empty final block completes the hash after the stream data has been processed.
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
            // The key is the number of bytes copied and the value is the hex digest from
            // Hash2String.
            return new KeyValuePair<long, string>(sourcePointer, Hash2String(hashAlgorithm.Hash));
        }

        #region Plain copy functions

        /// <summary>
        /// Kopiert den Inhalt einer Datei aus dem angegebenen Quellpfad sourcePath in den angegebenen Zielpfad targetPath.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="buffer"></param>
        public static void Copy(string sourcePath, string targetPath, byte[] buffer)
        {
            using (var fileStream = File.OpenRead(sourcePath))
            {
                Copy(fileStream, fileStream.Length, targetPath, buffer);
            }
        }

        /// <summary>
        /// Kopiert den Inhalt einer Datei aus dem angegebenen Quellpfad sourcePath in den Datenstrom output.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="output"></param>
        /// <param name="buffer"></param>
        public static void Copy(string sourcePath, Stream output, byte[] buffer)
        {
            using (var fileStream = File.OpenRead(sourcePath))
            {
                Copy(fileStream, fileStream.Length, output, buffer);
            }
        }

        /// <summary>
        /// Kopiert den Inhalt einer Datei mit angegebener Länge length aus dem Datenstrom input und in den
        /// angegebenen Zielpfad targetPath.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <param name="targetPath"></param>
        /// <param name="buffer"></param>
        public static void Copy(Stream input, long length, string targetPath, byte[] buffer)
        {
            using (var fileStream = File.Create(targetPath))
            {
                Copy(input, length, fileStream, buffer);
            }
        }

        /// <summary>
        /// Kopiert den Inhalt einer Datei mit angegebener Länge length aus dem Datenstrom input in den Stream output.
        /// Der Buffer zur Zwischenspeicherung wird an den Handler vorher übergeben und bleibt bis zum Ende erhalten.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <param name="output"></param>
        /// <param name="buffer"></param>
        public static void Copy(Stream input, long length, Stream output, byte[] buffer)
        {
            long sourcePointer = 0;
            // Same loop as CopyHashed without hashing. It also throws if the input ends before
            // length.
            while (sourcePointer < length)
            {
                var toBeRead = (int)Math.Min(buffer.Length, length - sourcePointer);
                int read = input.Read(buffer, 0, toBeRead);
                if (read == 0)
                    throw new EndOfStreamException();
                output.Write(buffer, 0, read);
                sourcePointer += read;
            }
        }

        #endregion
    }
}
