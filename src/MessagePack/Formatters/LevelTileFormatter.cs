/*
 * Encodes a LevelTile as a five-element MessagePack array of id, x, y, z and a string-to-byte
 * dictionary, and decodes it by position. The dictionary goes to whichever formatter the resolver
 * returns for Dictionary<string, byte>, which GeneratedResolver maps to DictionaryFormatter. The
 * write order in Serialize is the order Deserialize relies on.
 */
using System;
using MessagePack;

namespace MessagePack.Formatters
{
    public sealed class LevelTileFormatter : MessagePack.Formatters.IMessagePackFormatter<global::LevelTile>
    {
        public void Serialize(ref MessagePack.MessagePackWriter writer, global::LevelTile value, MessagePack.MessagePackSerializerOptions options)
        {
            var tmpResolver = options.Resolver;
            
            // Each write follows the field's type, and Deserialize reads the same types: x as a
            // signed byte and z as a 16-bit integer. Changing a field's type means changing both
            // sides.
            writer.WriteArrayHeader(5);

            writer.Write(value.id);//Id
            
            writer.Write(value.x);//X
            
            writer.Write(value.y);//Y
            
            writer.Write(value.z);//Z
            
            MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, byte>>(tmpResolver).Serialize(ref writer, value.data, options);//Data


            
        }

        public global::LevelTile Deserialize(ref MessagePack.MessagePackReader reader, MessagePack.MessagePackSerializerOptions options)
        {
            // Nil input throws here instead of producing a tile, so a nil can't appear inside a
            // tile array that is read back.
            if (reader.TryReadNil())
            {
                throw new System.InvalidOperationException("typecode is null, struct not supported");
            }

            // Depth is raised here and lowered just before return, so each tile and its nested
            // dictionary count toward the options' depth limit.
            options.Security.DepthStep(ref reader);
            var tmpResolver = options.Resolver;
            var elementCount = reader.ReadArrayHeader();
            byte id = default;
            sbyte x = default;
            byte y = default;
            short z = default;
            global::System.Collections.Generic.Dictionary<string, byte> data = default;

            // Missing trailing elements keep their defaults and extra ones are skipped. A
            // three-element array gives z = 0 and data = null.
            for (int i = 0; i < elementCount; i++)
            {
                switch (i)
                {
                    case 0:
                        id = reader.ReadByte(); //Id
                        break;
                    
                    case 1:
                        x = reader.ReadSByte(); //X
                        break;
                    
                    case 2:
                        y = reader.ReadByte(); //Y
                        break;
                    
                    case 3:
                        z = reader.ReadInt16();
                        break;

                    case 4:
                        data = MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, byte>>(tmpResolver).Deserialize(ref reader, options);
                        break;
                        
                    default:
                        reader.Skip();
                        break;
                }
            }

            // The decoded values are passed to the constructor and then assigned again to the same
            // fields, so both routes end with identical values.
            var result = new global::LevelTile(id, x, y, z, data);
            result.id = id;
            result.x = x;
            result.y = y;
            result.z = z;
            result.data = data;
            reader.Depth--;

            return result;
        }
    }
}
