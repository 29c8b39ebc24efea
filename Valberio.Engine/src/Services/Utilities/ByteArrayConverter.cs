using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valberio.Engine.Services.Utilities
{
  // when serializing the signature file, the byte[] will written as base64 string per default. This happens because the serializer recoginzes the array as primitive
  // value. By implementing this converter the array serialization can be changed.
  internal class ByteArrayConverter : JsonConverter<byte[]>
  {
    public override byte[] Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
      // Reads as short so numbers from 0 to 255 parse. Values outside that range are truncated by
      // the byte cast, so 256 reads as 0.
      short[] deserialized = JsonSerializer.Deserialize<short[]>(ref reader);

      if (deserialized is null)
      {
        // A JSON null becomes an empty array, not null.
        return Array.Empty<byte>();
      }

      byte[] result = new byte[deserialized.Length];
      for (int i = 0; i < deserialized.Length; i++)
      {
        result[i] = (byte)deserialized[i];
      }

      return result;
    }

    public override void Write(
        Utf8JsonWriter writer,
        byte[] value,
        JsonSerializerOptions options)
    {
      writer.WriteStartArray();
      foreach (byte val in value)
      {
        writer.WriteNumberValue(val);
      }

      writer.WriteEndArray();
    }
  }
}
