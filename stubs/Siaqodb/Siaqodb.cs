// Stand-in for Siaqodb (not served by any registry here): the embedded object database itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sqo.Attributes;

namespace Sqo
{
    /// <summary>
    /// An object database in a folder: a folder for each stored type, holding the type's name and
    /// fields (type.json) and a JSON file for each of its objects, named by its OID, which the
    /// object keeps in its writable int OID property. Storing an object that has an OID updates
    /// it, one without inserts it. The maximum size is taken as given; the maximum number of
    /// types is enforced.
    /// </summary>
    public sealed class Siaqodb : IDisposable
    {
        private static readonly JsonSerializer Files = JsonSerializer.Create(new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        });

        private static readonly JsonSerializer Objects = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldContractResolver(),
            DateParseHandling = DateParseHandling.None,
            TypeNameHandling = TypeNameHandling.Auto
        });

        private const string TypeFile = "type.json";

        private readonly int _maxTypes;
        private readonly string _path;
        private readonly object _sync = new object();
        private readonly Dictionary<string, MetaType> _types = new Dictionary<string, MetaType>();
        private bool _closed;

        /// <summary>
        /// Opens the database in the folder, creating the folder when it does not exist.
        /// </summary>
        public Siaqodb(string path, long maxSize, int maxTypes)
        {
            _path = path;
            _maxTypes = maxTypes;
            Guard(() =>
            {
                Directory.CreateDirectory(path);
                foreach (var folder in Directory.GetDirectories(path).Where(x => File.Exists(Path.Combine(x, TypeFile))))
                {
                    var type = Read<MetaType>(Path.Combine(folder, TypeFile));
                    foreach (var file in Directory.GetFiles(folder, "*.json").Where(x => Path.GetFileName(x) != TypeFile))
                    {
                        type.Objects[int.Parse(Path.GetFileNameWithoutExtension(file))] = Read<JObject>(file);
                    }

                    _types[type.Name] = type;
                }
            });
        }

        /// <summary>
        /// Inserts or updates the object.
        /// </summary>
        public void StoreObject(object obj)
        {
            lock (_sync)
            {
                CheckOpen();
                var type = obj.GetType();
                var meta = GetOrAddType(type);
                var oid = GetOid(obj);
                var record = Guard(() => JObject.FromObject(obj, Objects));
                var fields = FieldContractResolver.StoredFields(type).ToList();
                foreach (var field in fields.Where(FieldContractResolver.IsMarked<UniqueConstraintAttribute>))
                {
                    if (meta.Objects.Any(x => x.Key != oid && JToken.DeepEquals(x.Value[field.Name], record[field.Name])))
                    {
                        throw new SiaqodbException($"{type.Name}.{field.Name} must be unique: '{record[field.Name]}' is stored already.");
                    }
                }

                if (oid == 0)
                {
                    oid = meta.LastOid + 1;
                }

                meta.LastOid = Math.Max(meta.LastOid, oid);
                meta.Objects[oid] = record;
                meta.Fields = fields.ToDictionary(x => x.Name, x => x.FieldType.ToString());
                Save(meta, TypeFile, meta);
                Save(meta, $"{oid}.json", record);
                SetOid(obj, oid);
            }
        }

        /// <summary>
        /// Deletes the stored object; throws when it is not stored.
        /// </summary>
        public void Delete(object obj)
        {
            lock (_sync)
            {
                CheckOpen();
                var oid = GetOid(obj);
                if (!_types.TryGetValue(NameOf(obj.GetType()), out var meta) || !meta.Objects.Remove(oid))
                {
                    throw new SiaqodbException($"{obj.GetType().Name} '{obj}' is not stored.");
                }

                Guard(() => File.Delete(Path.Combine(FolderOf(meta.Name), $"{oid}.json")));
            }
        }

        /// <summary>
        /// Loads every stored object of T's type or of types derived from it, each as its own type.
        /// </summary>
        public IList<T> LoadAll<T>()
        {
            lock (_sync)
            {
                CheckOpen();
                var result = new List<T>();
                foreach (var meta in _types.Values)
                {
                    var type = Type.GetType(meta.Name);
                    if (type is null || !typeof(T).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    foreach (var stored in meta.Objects)
                    {
                        var obj = Guard(() => stored.Value.ToObject(type, Objects));
                        SetOid(obj, stored.Key);
                        result.Add((T) obj);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Loads the stored objects of T that meet the condition.
        /// </summary>
        public IList<T> Query<T>(Func<T, bool> condition)
        {
            return LoadAll<T>().Where(condition).ToList();
        }

        /// <summary>
        /// Deletes a type with all its objects.
        /// </summary>
        public void DropType(Type type)
        {
            lock (_sync)
            {
                CheckOpen();
                var name = NameOf(type);
                if (_types.Remove(name))
                {
                    Guard(() => Directory.Delete(FolderOf(name), true));
                }
            }
        }

        /// <summary>
        /// The stored types with their fields.
        /// </summary>
        public IList<MetaType> GetAllMetaTypes()
        {
            lock (_sync)
            {
                CheckOpen();
                return _types.Values.ToList();
            }
        }

        /// <summary>
        /// Closes the database; it refuses every call afterwards.
        /// </summary>
        public void Close()
        {
            lock (_sync)
            {
                _closed = true;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private static string NameOf(Type type)
        {
            return $"{type.FullName}, {type.Assembly.GetName().Name}";
        }

        private static PropertyInfo OidProperty(Type type)
        {
            var property = type.GetProperty("OID", typeof(int));
            return property?.CanWrite == true ? property : null;
        }

        private static T Guard<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                throw new SiaqodbException(e.Message, e);
            }
        }

        private static void Guard(Action action)
        {
            Guard(() =>
            {
                action();
                return 0;
            });
        }

        private void CheckOpen()
        {
            if (_closed)
            {
                throw new SiaqodbException($"The database in '{_path}' is closed.");
            }
        }

        private static T Read<T>(string file)
        {
            using (var reader = new JsonTextReader(File.OpenText(file)))
            {
                return Files.Deserialize<T>(reader);
            }
        }

        private string FolderOf(string typeName)
        {
            return Path.Combine(_path, Path.GetInvalidFileNameChars().Aggregate(typeName, (name, c) => name.Replace(c, '_')));
        }

        private MetaType GetOrAddType(Type type)
        {
            var name = NameOf(type);
            if (!_types.TryGetValue(name, out var meta))
            {
                if (_types.Count >= _maxTypes)
                {
                    throw new SiaqodbException($"The database holds its maximum of {_maxTypes} types; {type.Name} cannot be added.");
                }

                _types.Add(name, meta = new MetaType { Name = name });
            }

            return meta;
        }

        private static int GetOid(object obj)
        {
            return (int?) OidProperty(obj.GetType())?.GetValue(obj) ?? 0;
        }

        private static void SetOid(object obj, int oid)
        {
            OidProperty(obj.GetType())?.SetValue(obj, oid);
        }

        private void Save(MetaType meta, string fileName, object content)
        {
            Guard(() =>
            {
                var folder = Directory.CreateDirectory(FolderOf(meta.Name)).FullName;
                using (var writer = File.CreateText(Path.Combine(folder, fileName)))
                {
                    Files.Serialize(writer, content);
                }
            });
        }
    }
}
