/*
 * Writes a Level as a five-element MessagePack array holding theme, audio style, length, jumping
 * flag and tiles, and reads it back by position. The scalar fields go straight through the writer
 * and reader. The tile array goes to whatever formatter the options' resolver returns for
 * LevelTile[], so tile encoding is handled there. Serialize and Deserialize must keep the same
 * element order, because Deserialize matches fields by index and not by name.
 */
using MessagePack;

namespace MessagePack.Formatters
{
    public sealed class LevelFormatter : MessagePack.Formatters.IMessagePackFormatter<global::Level>
    {
        public void Serialize(ref MessagePack.MessagePackWriter writer, global::Level value, MessagePack.MessagePackSerializerOptions options)
        {
            // A null Level is written as nil, and Deserialize turns nil back into null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var tmpResolver = options.Resolver;
            
            // This count must equal the number of writes below, because the reader reads exactly
            // that many elements after the header.
            writer.WriteArrayHeader(5);

            writer.Write(value.theme); //Theme
            
            writer.Write(value.audioStyle); //Audio Style
            
            writer.Write(value.length); //Length
            
            writer.Write(value.jumping); //Jumping
            
            MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::LevelTile[]>(tmpResolver).Serialize(ref writer, value.tiles, options); //Tiles


            
        }

        public global::Level Deserialize(ref MessagePack.MessagePackReader reader, MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep raises reader.Depth against the options' security depth limit, and the
            // Depth-- before return lowers it again, so the two must stay paired.
            options.Security.DepthStep(ref reader);
            var tmpResolver = options.Resolver;
            var elementCount = reader.ReadArrayHeader();
            byte theme = default;
            byte audioStyle = default;
            short length = default;
            bool jumping = default;
            global::LevelTile[] tiles = default;

            // The loop runs to the count found in the stream, not to five. A three-element array
            // leaves jumping false and tiles null, and elements past the fifth are skipped.
            for (int i = 0; i < elementCount; i++)
            {
                switch (i)
                {
                    case 0:
                        theme = reader.ReadByte(); //Theme
                        break;
                    
                    case 1:
                        audioStyle = reader.ReadByte(); //AudioStyle
                        break;

                    case 2:
                        length = reader.ReadInt16(); //Length
                        break;

                    case 3:
                        jumping = reader.ReadBoolean(); //Jumping
                        break;

                    case 4:
                        tiles = MessagePack.FormatterResolverExtensions.GetFormatterWithVerify<global::LevelTile[]>(tmpResolver).Deserialize(ref reader, options); //Tiles
                        break;
                    

                    default:
                        reader.Skip();
                        break;
                }
            }

            var result = new global::Level();

            result.theme = theme;
            result.audioStyle = audioStyle;
            result.length = length;
            result.jumping = jumping;
            result.tiles = tiles;
            reader.Depth--;

            return result;
        }
    }
}
