/*
 * Static JSON helpers built on Json.NET that share one serializer configuration: camel-case
 * property names, indented output and omitted nulls. The stream, string and file methods all
 * delegate to a small core. Serialize writes through a StreamWriter, Deserialize reads through a
 * StreamReader, and Populate fills an existing object instead of creating one. ToJson and
 * CloneThroughJson round-trip values through these methods.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Linq;

namespace Aldatro.Common.IO.Json
{
    public class JsonHelper
    {
        /// <summary>
        /// Created once in the static constructor and shared by every serializer;
        /// compiler-generated members are not serialized.
        /// </summary>
        private static readonly DefaultContractResolver contractResolver;

        static JsonHelper()
        {
            contractResolver = new CamelCasePropertyNamesContractResolver() { SerializeCompilerGeneratedMembers = false };
        }

        public static void Serialize(object value, Stream stream)
        {
            var serializer = CreateSerializer();
            // The writer is flushed, not disposed, so the caller's stream stays open and can be
            // rewound or read afterwards.
            var writer = new StreamWriter(stream);

            serializer.Serialize(writer, value);
            writer.Flush();
        }

        public static Stream Serialize(object value)
        {
            var stream = new MemoryStream();

            Serialize(value, stream);

            // Rewound so the caller reads the JSON from the start.
            stream.Position = 0;

            return stream;
        }

        public static object Deserialize(Stream stream, Type valueType)
        {
            var serializer = CreateSerializer();
            var reader = new StreamReader(stream);

            return serializer.Deserialize(reader, valueType);
        }

        public static void Populate(string json, object targetObject)
        {
            var serializer = CreateSerializer();

            // Populate sets only properties present in the JSON; because nulls are ignored, a null
            // in the text also leaves the current value unchanged.
            serializer.Populate(new JsonTextReader(new StringReader(json)), targetObject);
        }

        public static void Populate(Stream stream, object targetObject)
        {
            var serializer = CreateSerializer();

            serializer.Populate(new StreamReader(stream), targetObject);
        }

        public static TValue Deserialize<TValue>(Stream stream)
        {
            return (TValue)Deserialize(stream, typeof(TValue));
        }

        public static object Deserialize(string text, Type valueType)
        {
            var stream = new MemoryStream();
            // AutoFlush pushes the text into the memory stream on Write, before the position is
            // reset for reading.
            var writer = new StreamWriter(stream) { AutoFlush = true };

            writer.Write(text);

            stream.Position = 0;

            return Deserialize(stream, valueType);
        }

        public static TValue Deserialize<TValue>(string text)
        {
            return (TValue)Deserialize(text, typeof(TValue));
        }

        public static void Deserialize<TValue>(out TValue value, Stream stream)
        {
            value = Deserialize<TValue>(stream);
        }

        public static string ToJson(object value)
        {
            using (var reader = new StreamReader(Serialize(value)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Lower-cases the first character of every dot-separated part of a member path after the first part.
        /// </summary>
        /// <param name="memberName"></param>
        /// <returns></returns>
        public static string ToCamelCase(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                return memberName;
            }

            // The first part stays as it is and every later part has its first letter lowered, so
            // Parent.Child.Name becomes Parent.child.name; a name without dots is returned
            // unchanged.
            return memberName.Split(new[] { '.' }).Aggregate((r, c) => $"{r}.{char.ToLower(c[0])}{c.Substring(1)}");
        }

        /// <summary>
        /// Saves an object as a json file to the given path
        /// </summary>
        /// <param name="sourceObject"></param>
        /// <param name="filePath"></param>
        public static void Save(object sourceObject, string filePath, bool createDirectoryIfMissing = true)
        {
            if (createDirectoryIfMissing)
            {
                var fileInfo = new FileInfo(filePath);

                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }
            }

            // OpenWrite does not truncate an existing file, so SetLength(0) removes old content
            // that a shorter new JSON would otherwise leave at the end.
            using (var stream = File.OpenWrite(filePath))
            {
                stream.SetLength(0);

                Serialize(sourceObject, stream);
            }
        }

        public static object Load(string filePath, Type targetType)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return Deserialize(stream, targetType);
            }
        }

        public static void LoadInto(string filePath, object targetObject)
        {
            using (var stream = File.OpenRead(filePath))
            {
                Populate(stream, targetObject);
            }
        }

        public static TObject Load<TObject>(string filePath)
        {
            return (TObject)Load(filePath, typeof(TObject));
        }

        public static TObject CloneThroughJson<TObject>(TObject obj)
        {
            // Deep copy made by serializing to JSON text and reading it back; only members the
            // serializer writes survive, and members that were null come back with whatever the
            // constructor gives them.
            return Deserialize<TObject>(ToJson(obj));
        }

        private static JsonSerializer CreateSerializer()
        {
            // A new serializer for each call, so no serializer state is shared between calls.
            return new JsonSerializer()
            {
                Formatting = Formatting.Indented,
                ContractResolver = contractResolver,
                NullValueHandling = NullValueHandling.Ignore
            };
        }
    }
}
