// Stand-in for the e-portfolio server the app syncs with: reading and writing the JSON the app sends
// and expects (Newtonsoft's names as written, enums as integers), and the users' generated pictures.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public partial class EportfolioServer
    {
        private static int I(JsonNode node)
        {
            if (node is JsonValue value && value.TryGetValue(out int number))
            {
                return number;
            }
            return int.TryParse(node?.ToString(), out number) ? number : 0;
        }

        private static string S(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        private static bool B(JsonNode node)
        {
            return node is JsonValue value && value.TryGetValue(out bool flag) && flag;
        }

        /// <summary>
        /// A date the app sent: with "Z" or an offset as written, without one as UTC.
        /// </summary>
        private static DateTime? D(JsonNode node)
        {
            return DateTimeOffset.TryParse(S(node), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date)
                ? date.UtcDateTime : null;
        }

        private static IEnumerable<JsonNode> Items(JsonNode list)
        {
            return list as JsonArray ?? Enumerable.Empty<JsonNode>();
        }

        private static JsonArray List(IEnumerable<JsonNode> items)
        {
            return new JsonArray(items.Select(i => i?.DeepClone()).ToArray());
        }

        private static JsonArray ListOf(JsonObject owner, string name)
        {
            if (owner[name] is not JsonArray list)
            {
                owner[name] = list = new JsonArray();
            }
            return list;
        }

        /// <summary>
        /// Clears every *MobileID: those are the device's own row keys and mean nothing to another
        /// device, which matches downloaded rows by ID when MobileID is 0.
        /// </summary>
        private static JsonNode Device(JsonNode node)
        {
            if (node is JsonObject record)
            {
                foreach (var name in record.Select(p => p.Key).ToList())
                {
                    if (name.EndsWith("MobileID"))
                    {
                        record[name] = 0;
                    }
                    else
                    {
                        Device(record[name]);
                    }
                }
            }
            foreach (var item in Items(node))
            {
                Device(item);
            }
            return node;
        }

        private static async Task<JsonNode> Body(HttpContext c)
        {
            var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) ?? new JsonObject();
        }

        private static IResult Json(JsonNode node)
        {
            return Results.Content(node.ToJsonString(), "application/json");
        }

        /// <summary>
        /// The list, or 204 when it is empty, as the app reads these downloads.
        /// </summary>
        private static IResult JsonOrEmpty(IEnumerable<JsonNode> items)
        {
            var list = List(items);
            return list.Count == 0 ? Results.NoContent() : Json(list);
        }

        /// <summary>
        /// The server's error body, {"Code","Message"}, with its result code (WebApiResults).
        /// </summary>
        private static IResult Error(int status, int code, string message)
        {
            return Results.Content(new JsonObject { ["Code"] = code, ["Message"] = message }.ToJsonString(), "application/json",
                Encoding.UTF8, status);
        }

        /// <summary>
        /// A 16x16 PNG in one colour worked out from the user's ID.
        /// </summary>
        private static byte[] Mugshot(int userId)
        {
            const int size = 16;
            var pixels = new byte[size * (1 + size * 3)];
            for (var i = 0; i < pixels.Length; i++)
            {
                var channel = i % (1 + size * 3);
                pixels[i] = channel == 0 ? (byte)0 : (byte)(userId * new[] { 53, 97, 151 }[(channel - 1) % 3]);
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(pixels);
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, size);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), size);
            header[8] = 8;
            header[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(body);
            var crc = 0xFFFFFFFFu;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }
}
