/*
 * Turns objects into byte arrays with BinaryFormatter and back, with or without GZip compression.
 * CompressNSerialize output must be read with DecompressNDeserialize, and Serialize output with
 * Deserialize.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  public static class BinarySerializer {
    /*******************************************************************/
    /// <summary>
    /// Komprimieren und Serialisieren von Objecten
    /// </summary>
    public static byte[] CompressNSerialize(Object obj) {
      Byte[] ret = null;

      using (MemoryStream ms = new MemoryStream()) {
        // leaveOpen is true, so ms can still be read after the GZip stream is disposed. Disposing
        // the stream writes the final compressed block, which is why ToArray comes after the inner
        // using.
        using (GZipStream zipstream = new GZipStream(ms, CompressionMode.Compress, true)) {
          BinaryFormatter serializer = new BinaryFormatter();
          serializer.Serialize(zipstream, obj);
        }

        ret = ms.ToArray();
      }

      return ret;
    }
    /*******************************************************************/
    /// <summary>
    /// Decompress und Deserialize von Stream
    /// </summary>
    public static Object DecompressNDeserialize(Byte[] buffer) {
      Object ret = null;

      using (MemoryStream ms = new MemoryStream()) {
        // Copies the buffer and rewinds to position 0 so decompression reads from the start. A
        // null buffer fails at buffer.Length.
        ms.Write(buffer, 0, buffer.Length);
        ms.Position = 0;

        using (GZipStream dzipstream = new GZipStream(ms, CompressionMode.Decompress, true)) {
          dzipstream.Flush();

          BinaryFormatter deserializer = new BinaryFormatter();

          ret = deserializer.Deserialize(dzipstream);
        }
      }

      return ret;
    }
    /*******************************************************************/
    /// <summary>
    /// Binary serializer 
    /// </summary>
    public static byte[] Serialize(Object obj) {
      byte[] buffer = null;

      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter binWriter = new BinaryWriter(ms)) {
        BinaryFormatter serializer = new BinaryFormatter();
        serializer.Serialize(binWriter.BaseStream, obj);
        // ToArray still works after the writer closes the stream, because a MemoryStream keeps its
        // contents.
        binWriter.Close();
        buffer = ms.ToArray();
      }
      return buffer;
    }
    /*******************************************************************/
    /// <summary>
    /// Deserialize
    /// </summary>
    public static Object Deserialize(byte[] buffer) {
      Object obj = null;

      using (MemoryStream ms = new MemoryStream(buffer)) {
        BinaryFormatter deserializer = new BinaryFormatter();

        obj = deserializer.Deserialize(ms);

        ms.Close();
      }

      return obj;
    }
  }
}
